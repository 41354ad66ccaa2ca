using System.Globalization;
using System.Resources;

namespace SharePointActionUI
{
    /// <summary>
    /// The connection-test texts of SharePointDetailSettingForm, read from ResourceStrings.resx:
    /// 1 the failure message, 2 the success message, 3 the dialog title.
    /// </summary>
    internal static class ResourceStrings
    {
        private static ResourceManager resourceManager;

        private static ResourceManager GetResourceManager()
        {
            if (resourceManager == null)
            {
                resourceManager = new ResourceManager("SharePointActionUI.ResourceStrings", typeof(ResourceStrings).Assembly);
            }
            return resourceManager;
        }

        internal static string GetLocalizedString1()
        {
            return GetResourceManager().GetString("Message_ConnectionTest_Fail", CultureInfo.CurrentUICulture);
        }

        internal static string GetLocalizedString2()
        {
            return GetResourceManager().GetString("Message_ConnectionTest_Success", CultureInfo.CurrentUICulture);
        }

        internal static string GetLocalizedString3()
        {
            return GetResourceManager().GetString("Message_ConnectionTest_Title", CultureInfo.CurrentUICulture);
        }
    }
}
