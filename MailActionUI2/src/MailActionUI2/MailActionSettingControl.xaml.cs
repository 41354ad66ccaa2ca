/*
 * Edits the settings of a mail action: it wraps a MailActionImpl, exposes its subject, body, size
 * limit and manual-sending flags as bindable properties with itself as DataContext, and mirrors
 * the action's recipients in recipientsList. Every recipient add or delete changes the list first,
 * and then UpdateRecip copies the whole list back into the action. Recipients come from the text
 * box or from an address book. The address book opens in-process through WabClient or, when the
 * action reports a 64-bit MAPI mailer, through a separate bridge executable that exchanges data
 * with this control through an INI file in the temp folder. Account settings are kept in an XML
 * file and edited through a form that is loaded by reflection.
 */
using Mivolix.Action;
using Mivolix.Mail;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace MailActionUI2
{
    public partial class MailActionSettingControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for Action; assigning through the Action property, not this field, is what
        /// refreshes bindings and the recipient list.
        /// </summary>
        public MailActionImpl action;

        /// <summary>
        /// The bridge executable is expected in the same directory as this assembly.
        /// </summary>
        private const string BrigeProcessName = @"AddressBookOpener.exe";
        /// <summary>
        /// Set by WriteAddressBookInfoToIni and then used by OpenAddressBookFromBridgeApp as the
        /// process argument and read path, so the write must happen first.
        /// </summary>
        private string INIPath;
        /// <summary>
        /// Reloaded by OpenAddressBook before either address book path reads Mode and
        /// MapiProfileName from it.
        /// </summary>
        MailAccountSetting mas = null;

        /// <summary>
        /// Win32 INI file functions are the channel for passing mode and profile to the bridge
        /// process and reading the chosen contact back.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern int WritePrivateProfileString(string lpSectionName, string lpKeyName,
            string lpString, string lpFileName);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section,
             string key,
             string def,
             StringBuilder retVal,
             int size,
             string filePath);

        /// <summary>
        /// Raised by each bound property setter after the action is updated; MailActionSettingsUI
        /// forwards it to the host.
        /// </summary>
        public event EventHandler SetttingsValueChanged;

        /// <summary>
        /// A new control starts with its own action limited to 5000, and uses itself as DataContext
        /// so the XAML bindings reach Subject, BodyText and the other properties.
        /// </summary>
        public MailActionSettingControl()
        {
            InitializeComponent();
            action = new MailActionImpl();
            action.MaxTotalFileSize = 5000;
            this.DataContext = this;
        }

        public MailActionImpl Action
        {
            get { return action; }
            set
            {
                // Replacing the action raises change notifications for all five bound properties
                // so the UI rereads them, then rebuilds the recipient list from the new action; a
                // null action leaves the list empty.
                action = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Subject"));
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BodyText"));
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LimitFileSize"));
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileSizeLimit"));
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CheckBeforeSending"));
                this.recipientsList.Items.Clear();
                if (action != null)
                {
                    ContactInfo[] recips = action.GetRecipients();
                    foreach (ContactInfo recip in recips)
                        recipientsList.Items.Add(new ContactInfoSt(recip));
                }
            }
        }

        /// <summary>
        /// Deserializes the account settings XML when the file exists; if the file is missing or
        /// reading or parsing fails, it returns a fresh setting in MAPI mode instead.
        /// </summary>
        public static MailAccountSetting LoadAccountSetting()
        {
            try
            {
                if (File.Exists(MailEnvironment.AccountFile))
                {
                    using (StreamReader sr = new StreamReader(MailEnvironment.AccountFile))
                    {
                        XmlSerializer xmlSerializer = new XmlSerializer(typeof(MailAccountSetting));
                        return (MailAccountSetting)xmlSerializer.Deserialize(sr);
                    }
                }
            }
            catch (Exception)
            {
            }

            return new MailAccountSetting() { Mode = MailMode.MAPI };
        }


        /// <summary>
        /// Overwrites the account file as UTF-8; exceptions go to the caller, where
        /// accountSettingsButton_Click swallows them.
        /// </summary>
        static void SaveAccountSettings(MailAccountSetting mas)
        {
            using (StreamWriter sw = new StreamWriter(MailEnvironment.AccountFile, false, System.Text.Encoding.UTF8))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(MailAccountSetting));
                xmlSerializer.Serialize(sw, mas);
            }
        }


        private void accountSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // The settings form lives in MailActionUI.dll beside this assembly and is reached only
            // by reflection, by type and member names.
            string location = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetAssembly(typeof(MailActionSettingControl)).Location), "MailActionUI.dll");
            // Every failure, whether a missing assembly, a missing member or an exception thrown
            // inside the form, is swallowed, so the button then simply does nothing.
            try
            {
                Assembly assy = Assembly.LoadFrom(location);
                Type type = assy.GetType("MailActionUI.MailAccountSettingForm");
                if (type != null)
                {
                    object form = System.Activator.CreateInstance(type);
                    if (form == null)
                    {
                        return;
                    }
                    type.GetProperty("TopMost").SetValue(form, false, null);
                    MethodInfo method = type.GetMethod("ShowDialog", new Type[] { });
                    if (method == null)
                    {
                        return;
                    }
                    PropertyInfo property = type.GetProperty("AccountSetting");
                    property.SetValue(form, LoadAccountSetting());
                    // ShowDialog's result is compared as an int with 1, the value of the Windows
                    // Forms DialogResult.OK; only then is the edited setting read back from the
                    // form and saved.
                    if ((int)method.Invoke(form, null) == 1)
                    {
                        SaveAccountSettings((MailAccountSetting)property.GetValue(form));
                    }
                }
            }
            catch (System.IO.IOException)
            {
            }
            catch (System.Security.SecurityException)
            {
            }
            catch (System.Reflection.TargetInvocationException)
            {
            }
            catch (System.MissingMethodException)
            {
            }
            catch (System.Exception)
            {
            }
        }

        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            // After removing the item, UpdateRecip rebuilds the action's recipients from what is
            // left in the list.
            if (recipientsList.SelectedItem != null)
            {
                recipientsList.Items.Remove(recipientsList.SelectedItem);
                UpdateRecip();
            }
        }

        /// <summary>
        /// Wraps a ContactInfo so the list box text comes from ToString: name "N" with address "A"
        /// shows as "N(A)", and an empty name shows just "A".
        /// </summary>
        struct ContactInfoSt
        {
            public ContactInfo contactInfo;

            public ContactInfoSt(ContactInfo ci)
            {
                contactInfo = ci;
            }

            public override string ToString()
            {
                if (string.IsNullOrEmpty(contactInfo.Name))
                {
                    return contactInfo.MailAddress;
                }
                return ((contactInfo.Name + "(") + contactInfo.MailAddress) + ")";
            }
        }

        #region Event Handlers

        /// <summary>
        ///  Copies the recipients of the list to the action
        /// </summary>
        private void UpdateRecip()
        {
            // Clearing and re-adding keeps the action's recipients identical in content and order
            // to the list items.
            action.ClearRecipients();
            foreach (ContactInfoSt cif in recipientsList.Items)
                action.AddRecipient(cif.contactInfo);
        }

        #region Reference
        /// <summary>
        /// Adapts a raw window handle to the Windows Forms IWin32Window that WabClient takes as the
        /// dialog owner.
        /// </summary>
        class DummyWindow : System.Windows.Forms.IWin32Window
        {
            public DummyWindow(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; set; }
        }

        /// <summary>
        /// Exceptions from either address book path, including a nonzero exit of the bridge
        /// process, are swallowed.
        /// </summary>
        private void addressBookButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.OpenAddressBook();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes the address book settings to the INI file read by the bridge application
        /// </summary>
        private void WriteAddressBookInfoToIni()
        {
            // The subfolder of the temp directory must exist before the INI file can be written
            // inside it.
            string MIVOLIXDirectoryPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "MIVOLIX");
            if (!System.IO.Directory.Exists(MIVOLIXDirectoryPath))
            {
                System.IO.Directory.CreateDirectory(MIVOLIXDirectoryPath);
            }

            INIPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), @"MIVOLIX\EAB64.INI");

            // The bridge reads Mode "1" for extended MAPI and "0" for any other mode, along with
            // the profile name written below.
            if (mas.Mode == MailMode.EXTENDED_MAPI)
            {
                WritePrivateProfileString("MODEINFO", "Mode", "1", INIPath);
            }
            else
            {
                WritePrivateProfileString("MODEINFO", "Mode", "0", INIPath);
            }

            WritePrivateProfileString("LOGONINFO", "ProfileName", mas.MapiProfileName, INIPath);
        }

        private ContactInfo OpenAddressBookFromThisApp()
        {
            ContactInfo retInfo = null;
            AddressInfo adInfo = null;

            using (WabClient client = new WabClient())
            {
                // The handle of the window that hosts this control is passed to the address book
                // as its owner.
                DummyWindow dw = new DummyWindow((new System.Windows.Interop.WindowInteropHelper(Window.GetWindow(this))).Handle);
                if (mas.Mode == MailMode.EXTENDED_MAPI)
                {
                    adInfo = client.OpenMapiExAddressBook(dw, mas.MapiProfileName);
                }
                else
                {
                    adInfo = client.OpenWindowsAddressBook(dw);
                }

                // A contact is returned only when address and name are both present; otherwise the
                // result is null and nothing is added.
                if (adInfo != null && adInfo.Address != null && adInfo.Name != null)
                {
                    retInfo = new ContactInfo();
                    retInfo.MailAddress = adInfo.Address;
                    retInfo.Name = adInfo.Name;
                }
            }
            return retInfo;


        }

        /// <summary>
        /// Default returned by GetPrivateProfileString for a missing key, so a missing NAME or
        /// ADDRESS can be told apart from an empty value.
        /// </summary>
        private string DefaultErrorString = "EPERRORSTRING";

        private ContactInfo OpenAddressBookFromBridgeApp()
        {
            ContactInfo retInfo = null;

            WriteAddressBookInfoToIni();

            // Runs the bridge with no window, passes the quoted INI path, and blocks this thread
            // until the process exits.
            Process proc = new Process();
            string location = System.Reflection.Assembly.GetExecutingAssembly().Location;
            location = Path.GetDirectoryName(location);
            proc.StartInfo.FileName = Path.Combine(location, BrigeProcessName);
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.Arguments = "\"" + INIPath + "\"";
            proc.StartInfo.CreateNoWindow = true;
            proc.Start();
            proc.WaitForExit();

            // A nonzero exit code is turned into an exception, which addressBookButton_Click
            // swallows.
            if (proc.ExitCode != 0)
            {
                throw new InvalidOperationException();
            }

            const int maxLength = 1024;
            StringBuilder sbName = new StringBuilder(maxLength);
            StringBuilder sbAddress = new StringBuilder(maxLength);
            // Each value is read into a buffer of up to 1024 characters, and the INI file is
            // deleted before the results are checked.
            GetPrivateProfileString("ADDRESSINFO", "NAME", DefaultErrorString, sbName, maxLength, INIPath);
            GetPrivateProfileString("ADDRESSINFO", "ADDRESS", DefaultErrorString, sbAddress, maxLength, INIPath);
            File.Delete(INIPath);

            // Null is returned if either key is missing, and also if both are present but either
            // one is empty.
            if (sbName.ToString().Equals(DefaultErrorString) || sbAddress.ToString().Equals(DefaultErrorString))
            {
                return retInfo;
            }

            if (sbName.Length > 0 && sbAddress.Length > 0)
            {
                retInfo = new ContactInfo();
                retInfo.MailAddress = sbAddress.ToString();
                retInfo.Name = sbName.ToString();
            }

            return retInfo;
        }

        private void OpenAddressBook()
        {
            // Settings come from MailActionImpl's loader, not this class's own LoadAccountSetting;
            // a null result is replaced so that the later Mode checks have an object.
            mas = MailActionImpl.LoadAccountSetting();
            ContactInfo rinfo = null;

            if (mas == null)
            {
                mas = new MailAccountSetting();
            }

            // A 64-bit MAPI mailer is served through the separate bridge process; otherwise the
            // address book is opened within this process.
            if (action.Is64bitMapiMailer())
            {
                rinfo = OpenAddressBookFromBridgeApp();
            }
            else
            {
                rinfo = OpenAddressBookFromThisApp();
            }

            if (rinfo != null)
            {
                this.recipientsList.Items.Add(new ContactInfoSt(rinfo));
                UpdateRecip();
            }
        }
        #endregion

        private void addButton_Click(object sender, RoutedEventArgs e)
        {
            // Non-empty text is added as an address with no name and no format check, and the text
            // box is cleared for the next entry.
            if (this.recipientTextBox.Text.Length > 0)
            {
                ContactInfo ci = new ContactInfo();
                ci.MailAddress = recipientTextBox.Text;
                this.recipientTextBox.Text = string.Empty;
                this.recipientsList.Items.Add(new ContactInfoSt(ci));
                UpdateRecip();

            }
        }
        #endregion

        #region Binding Variables
        /// <summary>
        /// Only this getter tolerates a null action; the other bound getters read the action
        /// directly.
        /// </summary>
        public string Subject
        {
            get
            {
                if (this.action != null)
                {
                    return this.action.Subject;
                }
                return null;
            }
            set
            {
                action.Subject = value;
                // Each bound setter writes through to the action, then notifies the bindings and
                // the host.
                PropertyChanged(this, new PropertyChangedEventArgs("Subject"));
                SetttingsValueChanged(this, EventArgs.Empty);
            }
        }

        public string BodyText
        {
            get
            {
                return action.Body;
            }
            set
            {
                action.Body = value;
                PropertyChanged(this, new PropertyChangedEventArgs("BodyText"));
                SetttingsValueChanged(this, EventArgs.Empty);
            }
        }

        public bool LimitFileSize
        {
            get
            {
                return action.UseFileSizeLimitation;
            }
            set
            {
                action.UseFileSizeLimitation = value;
                PropertyChanged(this, new PropertyChangedEventArgs("LimitFileSize"));
                SetttingsValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The number is stored unchanged as the action's MaxTotalFileSize.
        /// </summary>
        public int FileSizeLimit
        {
            get
            {
                return action.MaxTotalFileSize;
            }
            set
            {
                action.MaxTotalFileSize = value;
                PropertyChanged(this, new PropertyChangedEventArgs("FileSizeLimit"));
                SetttingsValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Bound to the action's UseManualSending flag.
        /// </summary>
        public bool CheckBeforeSending
        {
            get
            {
                return action.UseManualSending;
            }
            set
            {
                action.UseManualSending = value;
                PropertyChanged(this, new PropertyChangedEventArgs("CheckBeforeSending"));
                SetttingsValueChanged(this, EventArgs.Empty);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion


    }
}
