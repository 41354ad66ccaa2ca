using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Mivolix.Mail
{
    /// <summary>
    /// Sends a message through the Windows default mail client (Simple MAPI, mapi32.dll).
    /// </summary>
    internal class SimpleMapiClient
    {
        internal const int MAPI_LOGON_UI = 0x00000001;
        internal const int MAPI_NEW_SESSION = 0x00000002;
        internal const int MAPI_DIALOG = 0x00000008;
        internal const int MAPI_ORIG = 0;
        internal const int MAPI_TO = 1;
        internal const int SUCCESS_SUCCESS = 0;
        internal const int MAPI_USER_ABORT = 1;

        /// <summary>
        /// Shows the mail client's compose window instead of sending at once.
        /// </summary>
        public bool ShowDialog { get; set; }

        public void Send(MapiMailMessage message)
        {
            int flags = MAPI_LOGON_UI | (this.ShowDialog ? MAPI_DIALOG : 0);
            SendMail(IntPtr.Zero, IntPtr.Zero, message, flags);
        }

        /// <summary>
        /// Builds the MapiMessage structure with its recipient and file arrays in unmanaged memory,
        /// calls MAPISendMail and frees them again. A MAPI error other than a user cancel throws.
        /// </summary>
        internal static void SendMail(IntPtr session, IntPtr hwnd, MapiMailMessage message, int flags)
        {
            var recipCount = message.Recipients.Count + (string.IsNullOrEmpty(message.FromAddress) ? 0 : 1);
            int recipSize = Marshal.SizeOf(typeof(MapiRecipDesc));
            int fileSize = Marshal.SizeOf(typeof(MapiFileDesc));
            IntPtr recips = IntPtr.Zero;
            IntPtr files = IntPtr.Zero;
            IntPtr originator = IntPtr.Zero;
            try
            {
                var msg = new MapiMessage();
                msg.lpszSubject = message.Subject;
                msg.lpszNoteText = message.Contents;
                if (!string.IsNullOrEmpty(message.FromAddress))
                {
                    originator = Marshal.AllocHGlobal(recipSize);
                    Marshal.StructureToPtr(new MapiRecipDesc { ulRecipClass = MAPI_ORIG, lpszName = message.FromAddress, lpszAddress = "SMTP:" + message.FromAddress }, originator, false);
                    msg.lpOriginator = originator;
                }
                if (message.Recipients.Count > 0)
                {
                    recips = Marshal.AllocHGlobal(recipSize * message.Recipients.Count);
                    for (int i = 0; i < message.Recipients.Count; i++)
                    {
                        var r = new MapiRecipDesc { ulRecipClass = MAPI_TO, lpszName = message.Recipients[i], lpszAddress = "SMTP:" + message.Recipients[i] };
                        Marshal.StructureToPtr(r, new IntPtr(recips.ToInt64() + i * recipSize), false);
                    }
                    msg.nRecipCount = message.Recipients.Count;
                    msg.lpRecips = recips;
                }
                if (message.Attachments.Count > 0)
                {
                    files = Marshal.AllocHGlobal(fileSize * message.Attachments.Count);
                    for (int i = 0; i < message.Attachments.Count; i++)
                    {
                        var f = new MapiFileDesc { nPosition = -1, lpszPathName = message.Attachments[i], lpszFileName = Path.GetFileName(message.Attachments[i]) };
                        Marshal.StructureToPtr(f, new IntPtr(files.ToInt64() + i * fileSize), false);
                    }
                    msg.nFileCount = message.Attachments.Count;
                    msg.lpFiles = files;
                }
                int result = MAPISendMail(session, hwnd, msg, flags, 0);
                if (result != SUCCESS_SUCCESS && result != MAPI_USER_ABORT)
                {
                    throw new InvalidOperationException("MAPISendMail: " + result);
                }
            }
            catch (DllNotFoundException ex)
            {
                throw new NotSupportedException(ex.Message, ex);
            }
            catch (EntryPointNotFoundException ex)
            {
                throw new NotSupportedException(ex.Message, ex);
            }
            finally
            {
                FreeArray(originator, recipSize, 1, typeof(MapiRecipDesc));
                FreeArray(recips, recipSize, message.Recipients.Count, typeof(MapiRecipDesc));
                FreeArray(files, fileSize, message.Attachments.Count, typeof(MapiFileDesc));
            }
        }

        private static void FreeArray(IntPtr p, int size, int count, Type type)
        {
            if (p == IntPtr.Zero)
            {
                return;
            }
            for (int i = 0; i < count; i++)
            {
                Marshal.DestroyStructure(new IntPtr(p.ToInt64() + i * size), type);
            }
            Marshal.FreeHGlobal(p);
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        internal class MapiMessage
        {
            public int ulReserved;
            public string lpszSubject;
            public string lpszNoteText;
            public string lpszMessageType;
            public string lpszDateReceived;
            public string lpszConversationID;
            public int flFlags;
            public IntPtr lpOriginator;
            public int nRecipCount;
            public IntPtr lpRecips;
            public int nFileCount;
            public IntPtr lpFiles;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        internal struct MapiRecipDesc
        {
            public int ulReserved;
            public int ulRecipClass;
            public string lpszName;
            public string lpszAddress;
            public int ulEIDSize;
            public IntPtr lpEntryID;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        internal struct MapiFileDesc
        {
            public int ulReserved;
            public int flFlags;
            public int nPosition;
            public string lpszPathName;
            public string lpszFileName;
            public IntPtr lpFileType;
        }

        [DllImport("mapi32.dll", CharSet = CharSet.Ansi)]
        internal static extern int MAPISendMail(IntPtr lhSession, IntPtr ulUIParam, MapiMessage lpMessage, int flFlags, int ulReserved);

        [DllImport("mapi32.dll", CharSet = CharSet.Ansi)]
        internal static extern int MAPILogon(IntPtr ulUIParam, string lpszProfileName, string lpszPassword, int flFlags, int ulReserved, out IntPtr lplhSession);

        [DllImport("mapi32.dll")]
        internal static extern int MAPILogoff(IntPtr lhSession, IntPtr ulUIParam, int flFlags, int ulReserved);
    }
}
