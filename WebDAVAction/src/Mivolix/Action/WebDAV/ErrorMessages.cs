using System.Globalization;
using System.Resources;

namespace Mivolix.Action.WebDAV
{
    /// <summary>
    /// The messages of WebDavActionImpl's errors, read from ErrorMessages.resx; a detail text goes
    /// between MessgeHead and MessageTail.
    /// </summary>
    internal static class ErrorMessages
    {
        public const string MessgeHead = " (";

        public const string MessageTail = ")";

        private static ResourceManager resourceManager;

        private static string GetString(string name)
        {
            if (resourceManager == null)
            {
                resourceManager = new ResourceManager("Mivolix.Action.WebDAV.ErrorMessages", typeof(ErrorMessages).Assembly);
            }
            return resourceManager.GetString(name, CultureInfo.CurrentUICulture);
        }

        public static string ConnectionFailed()
        {
            return GetString("ConnectionFailed");
        }

        public static string FileAlreadyExists()
        {
            return GetString("FileAlreadyExists");
        }
    }
}
