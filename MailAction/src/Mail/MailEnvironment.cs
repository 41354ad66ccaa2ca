/*
 * Supplies the path of the mail account settings file in the user's roaming application data
 * folder, creating the MIVOLIX\EposActions\MailAction folders on every read so that the file can
 * be written there.
 */
using System;
using System.IO;

namespace Mivolix.Mail
{
    public static class MailEnvironment
    {
        #region AccountFile
        public static String AccountFile
        {
            get
            {
                //ユーザのアプリケーションデータフォルダ\\MIVOLIX\\EposActions\\MailAction\\MailActionSettings.xml
                var f = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                var appDataMivolix = $"{f}{Path.DirectorySeparatorChar}MIVOLIX";
                // CreateDirectory does nothing when the folder already exists, so repeating it on
                // every read is harmless.
                Directory.CreateDirectory(appDataMivolix);
                var appDataMivolixActions = $"{appDataMivolix}{Path.DirectorySeparatorChar}EposActions";
                Directory.CreateDirectory(appDataMivolixActions);
                var appDataMivolixActionsMailAction = $"{appDataMivolixActions}{Path.DirectorySeparatorChar}MailAction";
                Directory.CreateDirectory(appDataMivolixActionsMailAction);
                return $"{appDataMivolixActionsMailAction}{Path.DirectorySeparatorChar}MailActionSettings.xml";
            }
        }
        #endregion
    }
}
