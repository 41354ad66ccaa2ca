using System.Globalization;
using System.Resources;

namespace Mivolix.Action.OpenFolder
{
    /// <summary>
    /// The message of OpenFolderActionImpl's errors, read from ErrorMessages.resx.
    /// </summary>
    internal static class ErrorMessages
    {
        private static ResourceManager resourceManager;

        /// <summary>The files could not be saved to the folder.</summary>
        public static string DisplayError()
        {
            if (resourceManager == null)
            {
                resourceManager = new ResourceManager("Mivolix.Action.OpenFolder.ErrorMessages", typeof(ErrorMessages).Assembly);
            }
            return resourceManager.GetString("DisplayError", CultureInfo.CurrentUICulture);
        }
    }
}
