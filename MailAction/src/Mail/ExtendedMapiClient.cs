using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Mivolix.Mail
{
    /// <summary>
    /// Sends through a named MAPI profile of the mail system: logs on to that profile and sends
    /// in its session without showing the client.
    /// </summary>
    internal class ExtendedMapiClient : IDisposable
    {
        /// <summary>
        /// Registry keys that hold one subkey per MAPI profile (Outlook 2013 and later keep them
        /// under their own version key).
        /// </summary>
        private static readonly string[] ProfileKeys =
        {
            @"Software\Microsoft\Office\16.0\Outlook\Profiles",
            @"Software\Microsoft\Office\15.0\Outlook\Profiles",
            @"Software\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles",
        };

        private IntPtr session = IntPtr.Zero;
        private IntPtr hwnd = IntPtr.Zero;

        public void LogOn(IntPtr hwnd, string profileName, int flags)
        {
            this.hwnd = hwnd;
            int result;
            try
            {
                result = SimpleMapiClient.MAPILogon(hwnd, profileName, null, flags | SimpleMapiClient.MAPI_NEW_SESSION, 0, out this.session);
            }
            catch (DllNotFoundException ex)
            {
                throw new NotSupportedException(ex.Message, ex);
            }
            if (result != SimpleMapiClient.SUCCESS_SUCCESS)
            {
                throw new InvalidOperationException("MAPILogon: " + result);
            }
        }

        public void Send(MapiMailMessage message)
        {
            SimpleMapiClient.SendMail(this.session, this.hwnd, message, 0);
        }

        /// <summary>
        /// Names of the MAPI profiles of the current user; none where the mail system has none.
        /// </summary>
        public static string[] EnumProfileNames()
        {
            var names = new List<string>();
            foreach (var keyName in ProfileKeys)
            {
                using (var key = Registry.CurrentUser.OpenSubKey(keyName))
                {
                    if (key == null)
                    {
                        continue;
                    }
                    foreach (var name in key.GetSubKeyNames())
                    {
                        if (!names.Contains(name))
                        {
                            names.Add(name);
                        }
                    }
                }
            }
            return names.ToArray();
        }

        public void Dispose()
        {
            if (this.session != IntPtr.Zero)
            {
                SimpleMapiClient.MAPILogoff(this.session, this.hwnd, 0, 0);
                this.session = IntPtr.Zero;
            }
        }
    }
}
