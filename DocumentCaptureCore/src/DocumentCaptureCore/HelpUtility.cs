using System.Diagnostics;
using System.Globalization;
using System.IO;
using DocumentCapture;

namespace DocumentCaptureCore
{
    /// <summary>
    /// Opens the help of the program at a topic.
    /// </summary>
    public static class HelpUtility
    {
        /// <summary>
        /// The help file that ships beside the program.
        /// </summary>
        public static string HelpFile => Path.Combine(SpecialPath.ExecutingAssemblyDirectory, "DocumentCapture.chm");

        /// <summary>
        /// Opens the help file at the topic. Nothing happens when the help file is missing.
        /// </summary>
        /// <param name="owner">The window the help belongs to (a WinForms control, a WPF window or null)</param>
        /// <param name="topicId">The topic number</param>
        public static void ShowHelp(object owner, int topicId)
        {
            if (!File.Exists(HelpFile))
            {
                return;
            }
            System.Windows.Forms.Help.ShowHelp(owner as System.Windows.Forms.Control, HelpFile,
                System.Windows.Forms.HelpNavigator.TopicId, topicId.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Topic numbers of the windows that name their help page.
        /// </summary>
        public enum WinAppId
        {
            DCP_CONFIGURATION = 3000,
        }

        public static void ShowHelpOnBrowser(WinAppId topic) => ShowHelpOnBrowser((int)topic);

        /// <summary>
        /// Opens the HTML page of the topic from the Help folder beside the program in the browser.
        /// Nothing happens when the page is missing.
        /// </summary>
        /// <param name="topicId">The topic number</param>
        public static void ShowHelpOnBrowser(int topicId)
        {
            string page = Path.Combine(SpecialPath.ExecutingAssemblyDirectory, "Help",
                topicId.ToString(CultureInfo.InvariantCulture) + ".htm");
            if (File.Exists(page))
            {
                Process.Start(page);
            }
        }
    }
}
