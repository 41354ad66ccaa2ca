using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace DocumentCapture
{
    /// <summary>
    /// JobPasscodeWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class JobPasscodeWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// False by default, so the dialog starts in single-box entry mode.
        /// </summary>
        bool newPasswordMode;
        public JobPasscodeWindow()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
        }

        public bool CanAccept
        {
            get
            {
                if (NewPasswordMode)
                {
                    // In new-passcode mode both boxes must be non-empty and match exactly, using
                    // an ordinal, case-sensitive comparison; "abc" against "ABC" keeps OK
                    // disabled.
                    return passwordBox.Password.Length > 0 && confirmPasswordBox.Password.Length > 0 && passwordBox.Password == confirmPasswordBox.Password;
                }
                else
                {
                    // In entry mode only the first box counts; the hidden confirm box is ignored.
                    return passwordBox.Password.Length > 0;
                }
            }
        }

        public string NewPassword
        {
            get
            {
                // This is the first box's text. In new-passcode mode OK is enabled only when the
                // confirm box matches it.
                return passwordBox.Password;
            }
        }

        public bool NewPasswordMode
        {
            get { return newPasswordMode; }
            set
            {
                // Raising the change lets the confirm box's Visibility binding switch between
                // Visible and Collapsed.
                newPasswordMode = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("NewPasswordMode"));
                }
            }
        }

        public BitmapSource ShieldIcon
        {
            get
            {
                // Each read calls the shell and builds a new bitmap. No change notification is
                // ever raised for this property, so the binding reads it only when it is
                // established.
                return GetShieldIcon();
            }
        }

        BitmapSource GetShieldIcon()
        {
            BitmapSource result = null;
            // SHGetStockIconInfo exists only from Windows Vista (major version 6) onward. On older
            // systems this returns null, and the OK button shows its text with no image.
            if (Environment.OSVersion.Version.Major >= 6)
            {
                UnsafeNativeMethods.SHSTOCKICONINFO info = new UnsafeNativeMethods.SHSTOCKICONINFO();
                // cbSize must hold the marshalled size of this struct before the call, and the
                // shell reads it to know how much of the struct it may fill. With the Unicode
                // charset and a 260-char szPath, it includes the inline path buffer.
                info.cbSize = (UInt32)Marshal.SizeOf(typeof(UnsafeNativeMethods.SHSTOCKICONINFO));
                // A failing HRESULT becomes an exception here, so the bitmap is never built from
                // an unset handle. Success codes pass through.
                Marshal.ThrowExceptionForHR(UnsafeNativeMethods.SHGetStockIconInfo(UnsafeNativeMethods.SHSTOCKICONID.SIID_SHIELD,
                    UnsafeNativeMethods.SHGSI.SHGSI_ICON | UnsafeNativeMethods.SHGSI.SHGSI_SMALLICON, ref info));
                result = Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                // SHGSI_ICON hands the caller an icon handle that the caller must destroy. It is
                // destroyed only after CreateBitmapSourceFromHIcon has run, never before.
                UnsafeNativeMethods.DestroyIcon(info.hIcon);
            }
            return result;
        }

        /// <summary>
        /// Both boxes use this handler, so typing in either one re-evaluates CanAccept and the OK
        /// button's IsEnabled binding.
        /// </summary>
        private void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("CanAccept"));
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and makes ShowDialog return this value.
            this.DialogResult = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private static class UnsafeNativeMethods
        {
            private const int MAX_PATH = 260;
            #region shell32
            // SIID() matches SHSTOCKICONID
            // Reference: http://msdn.microsoft.com/en-us/library/bb762538%28v=vs.85%29.aspx
            public enum SHSTOCKICONID : uint
            {
                /// <summary>
                /// Values follow the shell's numbering and have gaps, so keep each number as it is.
                /// Only SIID_SHIELD is used here.
                /// </summary>
                SIID_DOCNOASSOC = 0,                    // document (blank page); no associated program
                SIID_DOCASSOC = 1,                      // document with an associated program
                SIID_APPLICATION = 2,                   // generic application with no custom icon
                SIID_FOLDER = 3,                        // folder (closed)
                SIID_FOLDEROPEN = 4,                    // folder (open)
                SIID_DRIVE525 = 5,                      // 5.25" floppy disk drive
                SIID_DRIVE35 = 6,                       // 3.5" floppy disk drive
                SIID_DRIVEREMOVE = 7,                   // removable drive
                SIID_DRIVEFIXED = 8,                    // fixed (hard disk) drive
                SIID_DRIVENET = 9,                      // network drive
                SIID_DRIVENETDISABLED = 10,             // disconnected network drive
                SIID_DRIVECD = 11,                      // CD drive
                SIID_DRIVERAM = 12,                     // RAM disk drive
                SIID_WORLD = 13,                        // entire network
                SIID_SERVER = 15,                       // a computer on the network
                SIID_PRINTER = 16,                      // printer
                SIID_MYNETWORK = 17,                    // My Network Places
                SIID_FIND = 22,                         // Find
                SIID_HELP = 23,                         // Help
                SIID_SHARE = 28,                        // overlay for shared items
                SIID_LINK = 29,                         // overlay for shortcuts to items
                SIID_SLOWFILE = 30,                     // overlay for slow items
                SIID_RECYCLER = 31,                     // empty recycle bin
                SIID_RECYCLERFULL = 32,                 // full recycle bin
                SIID_MEDIACDAUDIO = 40,                 // Audio CD media
                SIID_LOCK = 47,                         // Security lock
                SIID_AUTOLIST = 49,                     // AutoList
                SIID_PRINTERNET = 50,                   // Network printer
                SIID_SERVERSHARE = 51,                  // Server share
                SIID_PRINTERFAX = 52,                   // Fax printer
                SIID_PRINTERFAXNET = 53,                // Networked Fax Printer
                SIID_PRINTERFILE = 54,                  // Print to File
                SIID_STACK = 55,                        // Stack
                SIID_MEDIASVCD = 56,                    // SVCD Media
                SIID_STUFFEDFOLDER = 57,                // Folder containing other items
                SIID_DRIVEUNKNOWN = 58,                 // Unknown drive
                SIID_DRIVEDVD = 59,                     // DVD Drive
                SIID_MEDIADVD = 60,                     // DVD Media
                SIID_MEDIADVDRAM = 61,                  // DVD-RAM Media
                SIID_MEDIADVDRW = 62,                   // DVD-RW Media
                SIID_MEDIADVDR = 63,                    // DVD-R Media
                SIID_MEDIADVDROM = 64,                  // DVD-ROM Media
                SIID_MEDIACDAUDIOPLUS = 65,             // CD+ (Enhanced CD) Media
                SIID_MEDIACDRW = 66,                    // CD-RW Media
                SIID_MEDIACDR = 67,                     // CD-R Media
                SIID_MEDIACDBURN = 68,                  // Burning CD
                SIID_MEDIABLANKCD = 69,                 // Blank CD Media
                SIID_MEDIACDROM = 70,                   // CD-ROM Media
                SIID_AUDIOFILES = 71,                   // Audio files
                SIID_IMAGEFILES = 72,                   // Image files
                SIID_VIDEOFILES = 73,                   // Video files
                SIID_MIXEDFILES = 74,                   // Mixed files
                SIID_FOLDERBACK = 75,                   // Folder back
                SIID_FOLDERFRONT = 76,                  // Folder front
                SIID_SHIELD = 77,                       // Security shield. Use for UAC prompts only.
                SIID_WARNING = 78,                      // Warning
                SIID_INFO = 79,                         // Informational
                SIID_ERROR = 80,                        // Error
                SIID_KEY = 81,                          // Key / Secure
                SIID_SOFTWARE = 82,                     // Software
                SIID_RENAME = 83,                       // Rename
                SIID_DELETE = 84,                       // Delete
                SIID_MEDIAAUDIODVD = 85,                // Audio DVD Media
                SIID_MEDIAMOVIEDVD = 86,                // Movie DVD Media
                SIID_MEDIAENHANCEDCD = 87,              // Enhanced CD Media
                SIID_MEDIAENHANCEDDVD = 88,             // Enhanced DVD Media
                SIID_MEDIAHDDVD = 89,                   // HD-DVD Media
                SIID_MEDIABLURAY = 90,                  // Blu-ray Media
                SIID_MEDIAVCD = 91,                     // VCD Media
                SIID_MEDIADVDPLUSR = 92,                // DVD+R Media
                SIID_MEDIADVDPLUSRW = 93,               // DVD+RW Media
                SIID_DESKTOPPC = 94,                    // desktop computer
                SIID_MOBILEPC = 95,                     // mobile computer (laptop/notebook)
                SIID_USERS = 96,                        // users
                SIID_MEDIASMARTMEDIA = 97,              // Smart Media
                SIID_MEDIACOMPACTFLASH = 98,            // CompactFlash
                SIID_DEVICECELLPHONE = 99,              // Cell phone
                SIID_DEVICECAMERA = 100,                // Camera
                SIID_DEVICEVIDEOCAMERA = 101,           // Video camera
                SIID_DEVICEAUDIOPLAYER = 102,           // Audio player
                SIID_NETWORKCONNECT = 103,              // Connect to network
                SIID_INTERNET = 104,                    // Internet
                SIID_ZIPFILE = 105,                     // ZIP file
                SIID_SETTINGS = 106,                    // Settings
                SIID_DRIVEHDDVD = 132,                  // HDDVD Drive (all types)
                SIID_DRIVEBD = 133,                     // BluRay Drive (all types)
                SIID_MEDIAHDDVDROM = 134,               // HDDVD-ROM Media (all types)
                SIID_MEDIAHDDVDR = 135,                 // HDDVD-R Media (all types)
                SIID_MEDIAHDDVDRAM = 136,               // HDDVD-RAM Media (all types)
                SIID_MEDIABDROM = 137,                  // BluRay ROM Media (all types)
                SIID_MEDIABDR = 138,                    // BluRay-R Media (all types)
                SIID_MEDIABDRE = 139,                   // BluRay-RE Media (all types)
                SIID_CLUSTEREDDRIVE = 140,              // Clustered disk
                SIID_MAX_ICONS = 175                    // Reserved for user-defined icons
            }

            [Flags]
            public enum SHGSI : uint
            {
                /// <summary>
                /// SHGSI_ICONLOCATION and SHGSI_LARGEICON are both 0, so they mean only the absence
                /// of other flags and cannot be tested with HasFlag or a bitwise AND. Leaving out
                /// SHGSI_SMALLICON is what selects the large icon.
                /// </summary>
                SHGSI_ICONLOCATION = 0,
                SHGSI_ICON = 0x000000100,           // get icon
                SHGSI_SYSICONINDEX = 0x000004000,           // get system icon index
                SHGSI_LINKOVERLAY = 0x000008000,        // put a link overlay on icon
                SHGSI_SELECTED = 0x000010000,       // show icon in selected state
                SHGSI_LARGEICON = 0x000000000,           // get large icon
                SHGSI_SMALLICON = 0x000000001,           // get small icon
                SHGSI_SHELLICONSIZE = 0x000000004
            }

            // SHSTOCKICONINFO
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct SHSTOCKICONINFO
            {
                /// <summary>
                /// Field order and types must match the native struct exactly, because it is laid
                /// out sequentially and passed by ref.
                /// </summary>
                public UInt32 cbSize;
                public IntPtr hIcon;
                public Int32 iSysIconIndex;
                public Int32 iIcon;
                /// <summary>
                /// ByValTStr with CharSet.Unicode marshals szPath as an inline buffer of 260 UTF-16
                /// chars.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
                public String szPath;
            }

            // SHGetStockIconInfo
            // Reference: http://msdn.microsoft.com/en-us/library/bb762179%28v=vs.85%29.aspx
            [DllImport("Shell32.dll")]
            public extern static int SHGetStockIconInfo(SHSTOCKICONID siid, SHGSI uFlags, ref SHSTOCKICONINFO psii);
            #endregion
            #region user32
            /// <summary>
            /// Returns nonzero on success. SetLastError lets Marshal.GetLastWin32Error report the
            /// cause of a failure.
            /// </summary>
            [DllImport("user32.dll", SetLastError = true)]
            public static extern int DestroyIcon(IntPtr hIcon);

            #endregion
        }
    }
}
