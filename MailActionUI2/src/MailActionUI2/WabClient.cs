using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MailActionUI2
{
    /// <summary>
    /// Opens the mail system's address book (Simple MAPI MAPIAddress, mapi32.dll) and returns the
    /// first recipient picked: through the Windows mail program, or logged on to a MAPI profile.
    /// </summary>
    internal class WabClient : IDisposable
    {
        private const int MAPI_LOGON_UI = 0x00000001;
        private const int MAPI_NEW_SESSION = 0x00000002;
        private const int SUCCESS_SUCCESS = 0;
        private const int MAPI_USER_ABORT = 1;

        private IntPtr session = IntPtr.Zero;

        public AddressInfo OpenWindowsAddressBook(IWin32Window owner)
        {
            return Address(owner, IntPtr.Zero, MAPI_LOGON_UI);
        }

        public AddressInfo OpenMapiExAddressBook(IWin32Window owner, string profileName)
        {
            IntPtr hwnd = owner != null ? owner.Handle : IntPtr.Zero;
            if (session == IntPtr.Zero)
            {
                int result = MAPILogon(hwnd, profileName, null, MAPI_NEW_SESSION, 0, out session);
                if (result != SUCCESS_SUCCESS)
                {
                    throw new InvalidOperationException("MAPILogon: " + result);
                }
            }
            return Address(owner, session, 0);
        }

        /// <summary>
        /// Shows the address book with one "To" field; null when the user picks nobody or cancels.
        /// </summary>
        private static AddressInfo Address(IWin32Window owner, IntPtr session, int flags)
        {
            IntPtr hwnd = owner != null ? owner.Handle : IntPtr.Zero;
            int count;
            IntPtr recips;
            int result = MAPIAddress(session, hwnd, null, 1, null, 0, IntPtr.Zero, flags, 0, out count, out recips);
            if (result == MAPI_USER_ABORT)
            {
                return null;
            }
            if (result != SUCCESS_SUCCESS)
            {
                throw new InvalidOperationException("MAPIAddress: " + result);
            }
            try
            {
                if (count == 0 || recips == IntPtr.Zero)
                {
                    return null;
                }
                var recip = (MapiRecipDesc)Marshal.PtrToStructure(recips, typeof(MapiRecipDesc));
                string address = recip.lpszAddress ?? string.Empty;
                if (address.StartsWith("SMTP:", StringComparison.OrdinalIgnoreCase))
                {
                    address = address.Substring(5);
                }
                return new AddressInfo { Name = recip.lpszName, Address = address };
            }
            finally
            {
                if (recips != IntPtr.Zero)
                {
                    MAPIFreeBuffer(recips);
                }
            }
        }

        public void Dispose()
        {
            if (session != IntPtr.Zero)
            {
                MAPILogoff(session, IntPtr.Zero, 0, 0);
                session = IntPtr.Zero;
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MapiRecipDesc
        {
            public int ulReserved;
            public int ulRecipClass;
            public string lpszName;
            public string lpszAddress;
            public int ulEIDSize;
            public IntPtr lpEntryID;
        }

        [DllImport("mapi32.dll", CharSet = CharSet.Ansi)]
        private static extern int MAPIAddress(IntPtr lhSession, IntPtr ulUIParam, string lpszCaption, int nEditFields, string lpszLabels, int nRecips, IntPtr lpRecips, int flFlags, int ulReserved, out int lpnNewRecips, out IntPtr lppNewRecips);

        [DllImport("mapi32.dll")]
        private static extern int MAPIFreeBuffer(IntPtr pv);

        [DllImport("mapi32.dll", CharSet = CharSet.Ansi)]
        private static extern int MAPILogon(IntPtr ulUIParam, string lpszProfileName, string lpszPassword, int flFlags, int ulReserved, out IntPtr lplhSession);

        [DllImport("mapi32.dll")]
        private static extern int MAPILogoff(IntPtr lhSession, IntPtr ulUIParam, int flFlags, int ulReserved);
    }
}
