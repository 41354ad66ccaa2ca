/*
 * Sends one e-mail message built from a subject, body, recipient list and attachment list, and
 * stores the action's settings as XML. DoAction fills in the account setting from the saved
 * account file when none is set, and asks the user to confirm when attachments exceed the size
 * limit. It then hands off to SendMail, which picks a transport from the setting's mode. For the
 * MAPI modes it tries an in-process MAPI client and an external helper process, in an order
 * decided by Is64bitMapiMailer, falling back to the other on failure; for SMTP it uses a
 * basic-auth or OAuth2 client. Send failures come back as ActionException carrying a resource
 * message, and ReadXml and WriteXml convert name, id, subject, body, size limit, flags and
 * recipients to and from XML elements.
 */
using Mivolix.Action;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Globalization;
using System.Security;

namespace Mivolix.Mail
{
    /// <summary>
    /// The root element is named MailAction; because the class implements IXmlSerializable,
    /// XmlSerializer hands the element contents to ReadXml and WriteXml.
    /// </summary>
    [XmlRoot("MailAction")]
    public class MailActionImpl : IAction, IXmlSerializable, IExportProtectionInfoProvider
    {
        #region メンバ変数
        /// <summary>
        /// Attachments; only FileName is read from each entry, when sizing, building messages and
        /// writing the helper's settings file.
        /// </summary>
        private List<IFileInfo> files = new List<IFileInfo>();
        /// <summary>
        /// Recipients in the order added; that order also sets the numeric suffix of the recipient
        /// keys in the helper settings file.
        /// </summary>
        private List<ContactInfo> recipients = new List<ContactInfo>();
        private MailAccountSetting setting;
        private string subject;
        private string body;
        /// <summary>
        /// Size limit in kilobytes: ValidateAttachment compares the total bytes divided by 1024
        /// against it.
        /// </summary>
        private int maxTotalFileSize;
        private bool useFileSizeLimitation;
        private bool doNotGenerateException;
        /// <summary>
        /// Path of the settings file for the helper process; ClearMapiSettings sets it, and
        /// SendMailUsingInnerMapiClient then passes it to the process and deletes the file.
        /// </summary>
        private string attrFilePath;
        private System.Guid id;
        private string name;
        private bool useManualSending;

        #endregion

        #region コンストラクタ
        /// <summary>
        /// Each new instance gets a fresh Id, which ReadXml replaces when loading; the size limit
        /// starts enabled at 5000 KB.
        /// </summary>
        public MailActionImpl()
        {
            this.id = System.Guid.NewGuid();
            this.useFileSizeLimitation = true;
            this.maxTotalFileSize = 5000;
        }
        #endregion

        #region プロパティ
        /// <summary>
        /// When this is null at DoAction time, it is filled from the account file or a default
        /// instance; SendMail may change its Mode and UseMapiDialog in place.
        /// </summary>
        public MailAccountSetting Setting
        {
            get
            {
                return this.setting;
            }
            set
            {
                this.setting = value;
            }
        }

        public string Subject
        {
            get
            {
                return this.subject;
            }
            set
            {
                this.subject = value;
            }
        }

        public string Body
        {
            get
            {
                return this.body;
            }
            set
            {
                this.body = value;
            }
        }
        public int MaxTotalFileSize
        {
            get
            {
                return this.maxTotalFileSize;
            }
            set
            {
                this.maxTotalFileSize = value;
            }
        }

        /// <summary>
        /// When false, ValidateAttachment neither sums file sizes nor prompts.
        /// </summary>
        public bool UseFileSizeLimitation
        {
            get
            {
                return this.useFileSizeLimitation;
            }
            set
            {
                this.useFileSizeLimitation = value;
            }
        }

        public bool DoNotGenerateException
        {
            get { return this.doNotGenerateException; }
            set { this.doNotGenerateException = value; }
        }
        #endregion

        #region その他のパブリックメソッド
        #region Is64bitMapiMailer
        /// <summary>
        /// Decides whether the MAPI mailer is a 64-bit DLL, which makes SendMail try the external
        /// helper first. It judges by the saved account file through LoadAccountSetting, not by
        /// this instance's Setting. It returns false for SMTP mode, on a 32-bit OS, or whenever a
        /// registry lookup yields nothing.
        /// </summary>
        public bool Is64bitMapiMailer()
        {
            var setting = LoadAccountSetting() ?? new MailAccountSetting();
            if (setting.Mode == MailMode.SMTP)
            {
                return false;
            }
            if (!Environment.Is64BitOperatingSystem)
            {
                return false;
            }
            // For MAPI mode the DLL path is the default value of the messaging subsystem key,
            // looked up under the current user first and then under the local machine; extended
            // MAPI uses a fixed DLL name instead.
            var mapiDllPath = (string)null;
            if (setting.Mode == MailMode.MAPI)
            {
                var messageSubKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows Messaging Subsystem");
                if (messageSubKey != null)
                {
                    mapiDllPath = (string)messageSubKey.GetValue(string.Empty);
                    messageSubKey.Close();
                }
                if (string.IsNullOrEmpty(mapiDllPath))
                {
                    messageSubKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows Messaging Subsystem");
                    if (messageSubKey != null)
                    {
                        mapiDllPath = (string)messageSubKey.GetValue(string.Empty);
                    }
                }
            }
            else if (setting.Mode == MailMode.EXTENDED_MAPI)
            {
                mapiDllPath = "mapi32.dll";
            }
            if (string.IsNullOrEmpty(mapiDllPath))
            {
                return false;
            }
            // Builds a key path under Session Manager whose last segment is the DLL path found
            // above.
            var machineClsid = (""
                + @"SYSTEM\CurrentControlSet\Control\Session Manager\"
                + $"MSDetect"
                + @"\"
                + mapiDllPath
            );
            var machineMapiKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(machineClsid);
            if (machineMapiKey == null)
            {
                return false;
            }
            // The 64-bit path comes from the x64 value, or from AMD64 when x64 is missing or
            // empty.
            var mapiDllPath64 = (string)machineMapiKey.GetValue("x64");
            if (string.IsNullOrEmpty(mapiDllPath64))
            {
                mapiDllPath64 = (string)machineMapiKey.GetValue("AMD64");
            }
            if (string.IsNullOrEmpty(mapiDllPath64))
            {
                return false;
            }
            // A path that expands to one containing SysWOW64 counts as not 64-bit. For example,
            // %windir%\SysWOW64\x.dll gives false and %windir%\System32\x.dll gives true; the
            // match is case-sensitive.
            if (Environment.ExpandEnvironmentVariables(mapiDllPath64).Contains("SysWOW64"))
            {
                return false;
            }
            return true;
        }
        #endregion
        #endregion

        #region その他のプライベートメソッド

        #region ClearMapiSettings
        /// <summary>
        /// Writes the MAPI options and the whole message into an ini file in the temp folder
        /// through WritePrivateProfileString, and records the file's path in attrFilePath. It must
        /// run before the helper process starts, because that process receives this path as its
        /// argument.
        /// </summary>
        private void ClearMapiSettings()
        {
            var clearMapiSettingsPath = Path.Combine(Path.GetTempPath(), "ClearMapiSettings");
            if (!Directory.Exists(clearMapiSettingsPath))
            {
                Directory.CreateDirectory(clearMapiSettingsPath);
            }
            attrFilePath = Path.Combine(Path.GetTempPath(), @"clear_mapi_conifg.ini");
            // Neither Type value is written when Mode is SMTP.
            if (Setting.Mode == MailMode.MAPI)
            {
                WritePrivateProfileString("Settings", "Type", "MapisType=MapiClient", attrFilePath);
            }
            else if (Setting.Mode == MailMode.EXTENDED_MAPI)
            {
                WritePrivateProfileString("Settings", "Type", "MapisType=ExtendedMapiClient", attrFilePath);
            }
            if (Setting.UseMapiDialog)
            {
                WritePrivateProfileString("Settings", "ShowDialog", "MapisType=ExtendedMapiClient", attrFilePath);
            }
            else
            {
                WritePrivateProfileString("Settings", "ShowDialog", "MapisType=MapiClient", attrFilePath);
            }

            WritePrivateProfileString("PreviousProfile", "MapiProfileName", this.Setting.MapiProfileName, attrFilePath);
            WritePrivateProfileString(@"MailAction\MailMessage", @"From\Address", this.Setting.FromAddress, attrFilePath);
            WritePrivateProfileString(@"MailAction\MailMessage", "Subject", this.Subject, attrFilePath);
            WritePrivateProfileString(@"MailAction\MailMessage", "Contents", this.Body, attrFilePath);
            // Each recipient becomes a key in the MailAction\MailMessage section, named by
            // recipientKeyName plus its zero-based index, so the second recipient's key ends in
            // Recipient1.
            string recipientKeyName = @"MailAction\MailMessage\Recipients\Recipient";
            int index = 0;
            foreach (ContactInfo recipient in recipients)
            {
                var str = recipientKeyName + index.ToString();
                WritePrivateProfileString(@"MailAction\MailMessage", str, recipient.MailAddress, attrFilePath);
                index++;
            }
            // The counter restarts so that attachment keys also begin at Attachment0.
            index = 0;
            string attachmentKeyName = @"MailAction\MailMessage\Attachments\Attachment";
            foreach (IFileInfo attachment in files)
            {
                var str = attachmentKeyName + index.ToString();
                WritePrivateProfileString(@"MailAction\MailMessage", str, attachment.FileName, attrFilePath);
                index++;
            }
        }
        /// <summary>
        /// Win32 ini-file writer; every call in this class ignores its return value.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern Int32 WritePrivateProfileString(string lpApplicationName, string lpKeyName, string lpString, string lpFileName);
        #endregion
        #region GetRecipients
        /// <summary>
        /// Returns a new array, so changing the array leaves the recipient list untouched, though
        /// the ContactInfo objects themselves are shared.
        /// </summary>
        public ContactInfo[] GetRecipients()
        {
            return recipients.ToArray();
        }
        #endregion

        #region LoadAccountSetting
        /// <summary>
        /// Returns null when the account file does not exist, which callers answer with a default
        /// setting. Reading MailEnvironment.AccountFile creates its folders as a side effect, and
        /// malformed XML makes XmlSerializer throw, with the exception passed on to the caller.
        /// </summary>
        public static MailAccountSetting LoadAccountSetting()
        {

            if (File.Exists(MailEnvironment.AccountFile))
            {
                using (var reader = new System.IO.StreamReader(MailEnvironment.AccountFile))
                {
                    var x = new XmlSerializer(typeof(MailAccountSetting));
                    return (MailAccountSetting)x.Deserialize(reader);
                }
            }
            return null;
        }
        #endregion
        #region GetMapiProfileNames
        public static string[] GetMapiProfileNames()
        {
            return ExtendedMapiClient.EnumProfileNames();
        }
        #endregion

        #region ValidateAttachment
        /// <summary>
        /// When the limit is on, sums the attachment sizes and, if the total in whole kilobytes
        /// exceeds MaxTotalFileSize, asks the user whether to continue. Declining throws
        /// ActionException, which DoAction passes on so nothing is sent. A listed file that does
        /// not exist makes FileInfo.Length throw.
        /// </summary>
        private void ValidateAttachment()
        {
            if (this.UseFileSizeLimitation)
            {
                long size = 0;
                foreach (IFileInfo fileInfo in files)
                {
                    FileInfo f = new FileInfo(fileInfo.FileName);
                    size += f.Length;
                }
                // Integer division truncates: with the default 5000, 5,120,999 bytes gives 5000
                // and passes, while 5,121,024 bytes gives 5001 and triggers the prompt.
                if (size / 1024 > this.MaxTotalFileSize)
                {
                    var caption = MailAction.Properties.Resources.Message_CheckTitle;
                    // A 1x1 form that is shown, focused, brought to front and made topmost serves
                    // as the owner of the message box.
                    using (var dummyForm = new System.Windows.Forms.Form())
                    {
                        dummyForm.Size = new System.Drawing.Size(1, 1);
                        dummyForm.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
                        var virtualScreen = System.Windows.Forms.SystemInformation.VirtualScreen;
                        dummyForm.Location = new System.Drawing.Point(virtualScreen.Bottom + 10, virtualScreen.Right + 10);
                        dummyForm.Show();
                        dummyForm.Focus();
                        dummyForm.BringToFront();
                        dummyForm.TopMost = true;
                        // No is the default button (Button2), so pressing Enter declines and
                        // aborts the send.
                        var messageBoxResult = System.Windows.Forms.MessageBox.Show(
                            dummyForm,
                            string.Format(MailAction.Properties.Resources.Message_FileSizeLimitationError, MaxTotalFileSize),
                            caption,
                            System.Windows.Forms.MessageBoxButtons.YesNo,
                            System.Windows.Forms.MessageBoxIcon.Question,
                            System.Windows.Forms.MessageBoxDefaultButton.Button2,
                            GetDialogOptions(null)
                        );
                        if (messageBoxResult != System.Windows.Forms.DialogResult.Yes)
                        {
                            dummyForm.Close();
                            throw new Mivolix.Action.ActionException(MailAction.Properties.Resources.Message_EmailSendError);
                        }
                        else
                        {
                            dummyForm.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns right-to-left message box options when the parent control is RTL, or else when
        /// the current UI culture is RTL, and no options otherwise. ValidateAttachment passes null,
        /// so only the culture test applies there.
        /// </summary>
        private static System.Windows.Forms.MessageBoxOptions GetDialogOptions(System.Windows.Forms.Control parentControl)
        {
            var dialogOptions = (System.Windows.Forms.MessageBoxOptions)0;
            if (parentControl != null && parentControl.RightToLeft == System.Windows.Forms.RightToLeft.Yes)
            {
                // handle automatically as right-to-left layout
                return System.Windows.Forms.MessageBoxOptions.RightAlign | System.Windows.Forms.MessageBoxOptions.RtlReading;
            }

            // UICultureがRTLかどうか判定
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                dialogOptions |= System.Windows.Forms.MessageBoxOptions.RightAlign | System.Windows.Forms.MessageBoxOptions.RtlReading;
            }
            return dialogOptions;
        }
        #endregion

        #region SendMailUsingEmbeddedMapiClient
        /// <summary>
        /// Dispatches on Mode to the extended or the simple MAPI client; for SMTP it does nothing.
        /// </summary>
        private void SendMailUsingEmbeddedMapiClient()
        {
            switch (Setting.Mode)
            {
                case MailMode.EXTENDED_MAPI:
                    this.SendMailUsingEmbeddedExtendedMapiClient();
                    break;

                case MailMode.MAPI:
                    this.SendMailUsingEmbeddedMapiClient4();
                    break;
            }
        }
        #endregion

        #region SendMailUsingInnerMapiClient
        /// <summary>
        /// Runs ClearMapiSettings.exe from this assembly's folder with the quoted settings-file
        /// path, waits for it to exit, then deletes the file. A nonzero exit code becomes
        /// InvalidOperationException, which SendMail catches to fall back to the embedded client.
        /// </summary>
        private void SendMailUsingInnerMapiClient()
        {
            // Must come first: it writes the file and sets attrFilePath, which the arguments below
            // use.
            this.ClearMapiSettings();
            System.Diagnostics.Process proc = new System.Diagnostics.Process();
            string assemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            assemblyPath = System.IO.Path.GetDirectoryName(assemblyPath);
            proc.StartInfo.FileName = System.IO.Path.Combine(assemblyPath, "ClearMapiSettings.exe");
            proc.StartInfo.UseShellExecute = false;
            // The quotes keep a temp path that contains spaces together as a single argument.
            proc.StartInfo.Arguments = "\"" + attrFilePath + "\"";
            proc.StartInfo.CreateNoWindow = true;
            proc.Start();
            proc.WaitForExit();
            File.Delete(attrFilePath);
            if (proc.ExitCode != 0)
            {
                throw new System.InvalidOperationException();
            }
        }
        #endregion

        #region SendMail
        /// <summary>
        /// メールを送信する
        /// </summary>
        private void SendMail()
        {
            // Manual sending overwrites Mode and UseMapiDialog on Setting itself, so the change
            // stays on this instance after the call.
            if (this.UseManualSending)
            {
                this.Setting.Mode = MailMode.MAPI;
                this.Setting.UseMapiDialog = true;
            }

            // SMTP方式でない場合は64MAPI処理を適用する
            if (this.Setting.Mode != MailMode.SMTP)
            {
                // For a 64-bit mailer the helper process goes first, with the embedded client on
                // failure. Otherwise the embedded client goes first, the helper process runs on
                // ActionException, and any helper failure is wrapped in ActionException. Each
                // fallback catches only the named exception type, and anything else propagates.
                if (this.Is64bitMapiMailer())
                {
                    try
                    {
                        this.SendMailUsingInnerMapiClient();
                    }
                    catch (InvalidOperationException)
                    {
                        this.SendMailUsingEmbeddedMapiClient();
                    }
                }
                else
                {
                    try
                    {
                        this.SendMailUsingEmbeddedMapiClient();
                    }
                    catch (ActionException)
                    {
                        try
                        {
                            this.SendMailUsingInnerMapiClient();
                        }
                        catch (Exception ex)
                        {
                            throw new ActionException(MailAction.Properties.Resources.Message_EmailSendError, ex);
                        }
                    }
                }
                return;
            }

            // On the SMTP path, an auth method other than BASIC or OAUTH2 sends nothing and raises
            // no error.
            switch (this.Setting.SmtpAuthMethod)
            {
                case SmtpAuthMethod.BASIC:
                    this.SendMailUsingSmtpBasicClient();
                    break;

                case SmtpAuthMethod.OAUTH2:
                    this.SendMailUsingSmtpOAuthClient();
                    break;
            }
        }
        #endregion

        #region SendMailUsingEmbeddedMapiClient4
        /// <summary>
        /// Sends through SimpleMapiClient, with the MAPI dialog when UseMapiDialog is set. A
        /// NotSupportedException is rethrown with its inner exception as the cause when one exists;
        /// every other exception is wrapped with the generic send-error message.
        /// </summary>
        private void SendMailUsingEmbeddedMapiClient4()
        {
            try
            {
                SimpleMapiClient mapiSender = new SimpleMapiClient();
                mapiSender.ShowDialog = Setting.UseMapiDialog;
                mapiSender.Send(GenerateMapiMailMessage());
            }
            catch (System.NotSupportedException ex)
            {
                string msg = MailAction.Properties.Resources.Message_EmailSendError;
                if (ex.InnerException != null)
                {
                    throw new ActionException(msg, ex.InnerException);
                }
                else
                {
                    throw new ActionException(msg, ex);
                }
            }
            catch (Exception ex)
            {
                throw new ActionException(MailAction.Properties.Resources.Message_EmailSendError, ex);
            }
        }
        #endregion

        #region SendMailUsingEmbeddedExtendedMapiClient
        /// <summary>
        /// Builds the MAPI message that both embedded clients send, from the sender address,
        /// subject, body and the two lists. Each \n in Body becomes Environment.NewLine; a null
        /// Body throws here, and the callers turn that into ActionException.
        /// </summary>
        private MapiMailMessage GenerateMapiMailMessage()
        {
            MapiMailMessage message = new MapiMailMessage();

            message.FromAddress = Setting.FromAddress;
            message.Subject = Subject;
            message.Contents = Body.Replace("\n", System.Environment.NewLine);

            foreach (ContactInfo recipient in recipients)
            {
                message.AddRecipient(recipient.MailAddress);
            }

            foreach (IFileInfo attachment in files)
            {
                message.AddAttachment(attachment.FileName);
            }

            return message;
        }
        /// <summary>
        /// Logs on to the configured MAPI profile with no parent window, sends, and lets the using
        /// block dispose the client. Exceptions are mapped as in SendMailUsingEmbeddedMapiClient4,
        /// except that the NotSupportedException message gets a trailing newline.
        /// </summary>
        private void SendMailUsingEmbeddedExtendedMapiClient()
        {
            try
            {
                using (ExtendedMapiClient client = new ExtendedMapiClient())
                {
                    client.LogOn(IntPtr.Zero, Setting.MapiProfileName, 0);
                    client.Send(GenerateMapiMailMessage());
                }
            }
            catch (System.NotSupportedException ex)
            {
                string msg = MailAction.Properties.Resources.Message_EmailSendError + System.Environment.NewLine;
                if (ex.InnerException != null)
                {
                    throw new ActionException(msg, ex.InnerException);
                }
                else
                {
                    throw new ActionException(msg, ex);
                }
            }
            catch (Exception ex)
            {
                throw new ActionException(MailAction.Properties.Resources.Message_EmailSendError, ex);
            }
        }
        #endregion

        #region AddRecipientsToMailClient
        /// <summary>
        /// Shared by both SMTP senders; the addresses are added in list order.
        /// </summary>
        private void AddRecipientsToMailClient(MailActionBase client)
        {
            foreach (ContactInfo recipient in recipients)
            {
                client.AddRecipient(recipient.MailAddress);
            }
        }
        #endregion

        #region AddAttachmentsToMailClient
        private void AddAttachmentsToMailClient(MailActionBase client)
        {
            foreach (IFileInfo attachment in files)
            {
                client.AddAttachment(attachment.FileName);
            }
        }
        #endregion

        #region SendMailUsingSmtpBasicClient
        /// <summary>
        /// Sends over SMTP with the server, port, SSL flag, user name and password taken from
        /// Setting.
        /// </summary>
        private void SendMailUsingSmtpBasicClient()
        {
            try
            {
                SmtpBasicMailAction sender = new SmtpBasicMailAction();
                sender.Sender = Setting.FromAddress;
                sender.Subject = Subject;
                sender.Body = Body.Replace("\n", System.Environment.NewLine);
                sender.Password = Setting.AuthentificationPassword;
                sender.UserName = Setting.AuthentificationUserName;
                sender.UseSSL = Setting.EnableSsl;
                sender.Port = Setting.SmtpPort;
                sender.ServerAddress = Setting.SmtpServer;
                AddRecipientsToMailClient(sender);
                AddAttachmentsToMailClient(sender);
                sender.Send();
            }
            catch (SmtpFailedRecipientException ex)
            {
                // This handler comes before the SmtpException one because
                // SmtpFailedRecipientException derives from SmtpException; a rejected recipient
                // therefore reports the generic send error, not an account-setting error.
                string msg = MailAction.Properties.Resources.Message_EmailSendError + System.Environment.NewLine;
                throw new ActionException(msg, ex);
            }
            catch (SmtpException ex)
            {
                // Other SMTP errors are reported as account-setting problems, passing on the inner
                // exception as the cause when present.
                string msg = MailAction.Properties.Resources.Message_EmailSendErrorByAccountSetting + System.Environment.NewLine;
                if (ex.InnerException != null)
                {
                    throw new ActionException(msg, ex.InnerException);
                }
                else
                {
                    throw new ActionException(msg, ex);
                }
            }
            catch (Exception ex)
            {
                string msg = MailAction.Properties.Resources.Message_EmailSendError + System.Environment.NewLine;
                throw new ActionException(msg, ex);
            }
        }
        #endregion

        #region SendMailUsingSmtpOAuthClient
        /// <summary>
        /// Sends over SMTP like the basic client, but authenticates through the OAuth provider from
        /// Setting instead of a user name and password.
        /// </summary>
        private void SendMailUsingSmtpOAuthClient()
        {
            try
            {
                SmtpOAuthMailAction sender = new SmtpOAuthMailAction();
                sender.Sender = Setting.FromAddress;
                sender.Subject = Subject;
                sender.Body = Body.Replace("\n", System.Environment.NewLine);
                sender.UseSSL = Setting.EnableSsl;
                sender.Port = Setting.SmtpPort;
                sender.ServerAddress = Setting.SmtpServer;
                sender.OAuthProvider = Setting.OAuthProvider;
                AddRecipientsToMailClient(sender);
                AddAttachmentsToMailClient(sender);
                // Blocks on the async send; GetAwaiter().GetResult() rethrows the original
                // exception rather than an AggregateException, so the typed catch clauses below
                // can match it.
                sender.SendAsync().GetAwaiter().GetResult();
            }
            catch (Microsoft.Identity.Client.MsalException ex)
            {
                // Failures from the Microsoft identity library are reported as a sign-in failure.
                string msg = MailAction.Properties.Resources.Message_SignInFailed + System.Environment.NewLine;
                throw new ActionException(msg, ex);
            }
            catch (Exception ex) when (ex is MailKit.Net.Smtp.SmtpCommandException ||
                ex is MailKit.Net.Smtp.SmtpProtocolException ||
                ex is MailKit.Security.AuthenticationException)
            {
                // MailKit command, protocol and authentication errors are reported as
                // account-setting problems.
                string msg = MailAction.Properties.Resources.Message_EmailSendErrorByAccountSetting + System.Environment.NewLine;
                if (ex.InnerException != null)
                {
                    throw new ActionException(msg, ex.InnerException);
                }
                else
                {
                    throw new ActionException(msg, ex);
                }
            }
            catch (Exception ex)
            {
                string msg = MailAction.Properties.Resources.Message_EmailSendError + System.Environment.NewLine;
                throw new ActionException(msg, ex);
            }
        }
        #endregion

        #endregion

        #region IAction メンバ
        #region AddRecipient
        /// <summary>
        /// メールの宛先を追加する
        /// </summary>
        /// <param name="ci">宛先情報</param>
        public void AddRecipient(ContactInfo ci)
        {
            // Duplicates are not checked, so the same contact can appear more than once.
            this.recipients.Add(ci);
        }
        #endregion
        #region ClearRecipients
        /// <summary>
        /// メールの宛先をクリアする
        /// </summary>
        public void ClearRecipients()
        {
            this.recipients.Clear();
        }
        #endregion
        #region Id
        public System.Guid Id
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }
        #endregion
        #region DoAction
        /// <summary>
        /// アクションの処理を行う
        /// </summary>
        public void DoAction()
        {
            // Precedence: an explicit Setting first, then the account file, then defaults.
            if (this.Setting == null)
            {
                this.Setting = LoadAccountSetting();
                if (this.Setting == null)
                {
                    this.Setting = new MailAccountSetting();
                }
            }
            try
            {
                // A declined size prompt throws here and stops the action before SendMail runs.
                ValidateAttachment();
            }
            catch (Exception)
            {
                throw;
            }
            try
            {
                // A NotSupportedException escaping SendMail is swallowed, so DoAction returns
                // normally; ActionException and other errors propagate.
                SendMail();
            }
            catch (NotSupportedException) { }
        }
        #endregion
        #region AddFile
        /// <summary>
        /// メールに添付するファイルを追加する
        /// </summary>
        /// <param name="fileInfo">ファイル情報</param>
        public void AddFile(IFileInfo fileInfo)
        {
            // Only FileName is used later; the file is not opened or checked here.
            files.Add(fileInfo);
        }
        #endregion
        #region Save
        /// <summary>
        /// XMLファイルに保存する
        /// </summary>
        /// <param name="fileName">ファイル名（フルパス）</param>
        public void Save(string fileName)
        {
            // Overwrites the file as UTF-8; XmlSerializer writes the MailAction root element and
            // calls WriteXml for its content.
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fileName, false, System.Text.Encoding.UTF8))
            {
                var serializer = new XmlSerializer(typeof(MailActionImpl));
                serializer.Serialize(sw, this);
            }
        }
        #endregion
        #region TypeId
        /// <summary>
        /// Fixed value shared by every instance, unlike Id, which differs per instance.
        /// </summary>
        public System.Guid TypeId
        {
            get
            {
                return new Guid("{FA68145A-E8A6-42B9-BEC1-3F157D013667}");
            }
        }
        #endregion
        #region Name
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }
        #endregion
        #region UseManualSending
        /// <summary>
        /// When true, SendMail switches Setting to MAPI with the dialog shown.
        /// </summary>
        public bool UseManualSending
        {
            get
            {
                return useManualSending;
            }
            set
            {
                useManualSending = value;
            }
        }
        #endregion
        #region SetParameter
        public void SetParameter(string name, object value)
        {
            throw new NotSupportedException();
        }
        #endregion
        #region Cancel
        public bool Cancel()
        {
            throw new NotSupportedException();
        }
        #endregion
        #region ProgressChanged
        public event ProgressChangedEventHandler ProgressChanged;
        #endregion
        #endregion

        #region IXmlSerializable メンバ
        #region GetSchema
        public XmlSchema GetSchema()
        {
            return null;
        }
        #endregion

        #region ReadXml
        /// <summary>
        /// Maps element names to handlers and lets SerializationUtility.ParseTree walk the XML,
        /// calling the handler for each matching element. Most handlers step into the text node
        /// with Read and copy its Value. Recipients are appended to the current list, which is not
        /// cleared first.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            XmlReader r = reader;
            MailActionImpl obj = this;
            Dictionary<string, XmlElementFoundEventHandler> elementMap = new Dictionary<string, XmlElementFoundEventHandler>();
            int actionListCount = 1000;
            // Version is read past and its value ignored.
            elementMap.Add("Version", delegate (XmlReader elementReader, out bool complete)
            {
                var result = elementReader.Read();
                complete = true;
                return result;
            });

            elementMap.Add("Name", delegate (XmlReader elementReader, out bool complete)
            {
                var result = elementReader.Read();
                obj.Name = elementReader.Value;
                complete = true;
                return result;
            });

            elementMap.Add("Id", delegate (XmlReader elementReader, out bool complete)
            {
                var result = elementReader.Read();
                // Guid's constructor accepts the 32-digit N format that WriteXml writes.
                obj.Id = new Guid(elementReader.Value);
                complete = true;
                return result;
            });

            elementMap.Add("Subject", delegate (XmlReader elementReader, out bool complete)
            {
                var result = elementReader.Read();
                obj.Subject = elementReader.Value;
                complete = true;
                return result;
            });

            elementMap.Add("Body", delegate (XmlReader elementReader, out bool complete)
            {
                var result = elementReader.Read();
                obj.Body = elementReader.Value;
                complete = true;
                return result;
            });

            elementMap.Add("MaxTotalFileSize", delegate (XmlReader elementReader, out bool complete)
            {
                var result = elementReader.Read();
                // Empty or non-numeric text makes int.Parse throw.
                obj.MaxTotalFileSize = int.Parse(elementReader.Value);
                complete = true;
                return result;
            });

            elementMap.Add("UseFileSizeLimitation", delegate (XmlReader elementReader, out bool complete)
            {
                bool value = false;
                var result = SerializationUtility.ParseBooleanElement(elementReader, out value);
                // The value is applied only if the reader is still on an element with this name
                // after ParseBooleanElement; otherwise complete is set to false and the parsed
                // value is dropped.
                if (elementReader.LocalName == "UseFileSizeLimitation")
                {
                    obj.UseFileSizeLimitation = value;
                    complete = true;
                }
                else
                {
                    complete = false;
                }
                return result;
            });

            elementMap.Add("UseManualSending", delegate (XmlReader elementReader, out bool complete)
            {
                bool value = false;
                var result = SerializationUtility.ParseBooleanElement(elementReader, out value);
                // Same rule as for UseFileSizeLimitation; when the element is absent,
                // UseManualSending keeps its current value.
                if (elementReader.LocalName == "UseManualSending")
                {
                    obj.UseManualSending = value;
                    complete = true;
                }
                else
                {
                    complete = false;
                }
                return result;
            });

            elementMap.Add("Recipients", delegate (XmlReader elementReader, out bool complete)
            {
                // Count must be present and numeric or int.Parse throws; the recipients actually
                // added are the Recipient elements found.
                int count = int.Parse(elementReader.GetAttribute("Count"));
                Dictionary<string, XmlElementFoundEventHandler> recipientElementMap = new Dictionary<string, XmlElementFoundEventHandler>();
                // Each Recipient element is stepped into and handed to ContactInfo.ReadXml,
                // matching WriteXml, which wraps each contact's own XML in a Recipient element.
                recipientElementMap.Add("Recipient", delegate (XmlReader reader2, out bool complete2)
                {
                    var ci = new ContactInfo();
                    var result = reader2.Read();
                    ci.ReadXml(reader2);
                    complete2 = true;
                    obj.AddRecipient(ci);
                    return result;
                });
                SerializationUtility.ParseTree(elementReader, recipientElementMap, actionListCount);
                complete = true;
                return true;
            });

            SerializationUtility.ParseTree(r, elementMap, actionListCount);
        }
        #endregion

        #region WriteXml
        /// <summary>
        /// Setting, attachments and DoNotGenerateException are not written, so a loaded action
        /// takes its account setting from the account file at DoAction time and starts with no
        /// attachments.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            // Version is a fixed string that ReadXml skips.
            writer.WriteElementString("Version", "1.0.0.1");
            writer.WriteElementString("Name", Name);
            // The N format is 32 hex digits without hyphens.
            writer.WriteElementString("Id", Id.ToString("N"));
            writer.WriteElementString("Subject", Subject);
            writer.WriteElementString("Body", Body);
            // The invariant culture keeps the number free of culture-specific formatting.
            writer.WriteElementString("MaxTotalFileSize", this.MaxTotalFileSize.ToString(CultureInfo.InvariantCulture));
            SerializationUtility.WriteBooleanElement(writer, "UseFileSizeLimitation", this.UseFileSizeLimitation);
            SerializationUtility.WriteBooleanElement(writer, "UseManualSending", this.UseManualSending);
            writer.WriteStartElement("Recipients");
            // Count is written before the Recipient children, and ReadXml requires this attribute.
            writer.WriteAttributeString("Count", recipients.Count.ToString(CultureInfo.InvariantCulture));
            foreach (ContactInfo contactInfo in recipients)
            {
                writer.WriteStartElement("Recipient");
                contactInfo.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        #endregion
        #endregion

        #region IExportProtectionInfoProvider
        /// <summary>
        /// Reports that no export-protection data is held.
        /// </summary>
        public bool HasExportProtectionRequiredInfo(string path)
        {
            return false;
        }

        /// <summary>
        /// Applies KeyUtility's import encryption to the file and returns false whatever that call
        /// does.
        /// </summary>
        public bool EncryptForImport(string file)
        {
            KeyUtility.EncryptForImport(file);
            return false;
        }

        /// <summary>
        /// Applies KeyUtility's export decryption to the file and returns false whatever that call
        /// does.
        /// </summary>
        public bool DecryptForExport(string file)
        {
            KeyUtility.DecryptForExport(file);
            return false;
        }
        #endregion
    }
}
