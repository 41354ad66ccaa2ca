/*
 * Parses switches from the command line into flags and two values, then makes at most one
 * licensing call through the shared LicenseManager instance and returns its result as the exit
 * code. Bad arguments give 2, and a thrown exception gives 0x100.
 */
using System;

namespace SSRegist
{
    internal class Program
    {
        private static int Main(string[] args)
        {
            var ret = 0;

            // Each switch matches by case-insensitive prefix, so "/activate" and "/ACTIVATEX" both
            // set the same flag.
            const string IsActivateString = "/ACTIVATE";
            const string IsDeactivateString = "/DEACTIVATE";
            const string IsExtendedTrialOnly = "/TRIAL";
            const string IsOfflineString = "/OFFLINE";
            // The serial value is not read after the colon. It is the next argument, so "/SN: ABC"
            // gives "ABC", and any text after "/SN:" in the same argument is ignored.
            const string SNString = "/SN:";
            var SNStringFound = false;
            const string AKString = "/AK:";
            var AKStringFound = false;

            var isActivate = false;
            var isDeactivate = false;
            var isStartTrial = false;
            var isOffLine = false;
            var data1 = string.Empty;
            var data2 = string.Empty;

            foreach (var arg in args)
            {
                // The pending value is taken before the switch tests run, so the consumed argument
                // is still checked as a switch. A value such as "/TRIAL" also sets its flag.
                if (SNStringFound)
                {
                    data1 = arg;
                    SNStringFound = false;
                }

                if (AKStringFound)
                {
                    data2 = arg;
                    AKStringFound = false;
                }

                if (arg.StartsWith(IsActivateString, StringComparison.OrdinalIgnoreCase))
                {
                    isActivate = true;
                }
                else if (arg.StartsWith(IsDeactivateString, StringComparison.OrdinalIgnoreCase))
                {
                    isDeactivate = true;
                }
                else if (arg.StartsWith(IsExtendedTrialOnly, StringComparison.OrdinalIgnoreCase))
                {
                    isStartTrial = true;
                }
                else if (arg.StartsWith(IsOfflineString, StringComparison.OrdinalIgnoreCase))
                {
                    isOffLine = true;
                }
                else if (arg.StartsWith(SNString, StringComparison.OrdinalIgnoreCase))
                {
                    SNStringFound = true;
                }
                else if (arg.StartsWith(AKString, StringComparison.OrdinalIgnoreCase))
                {
                    AKStringFound = true;
                }
            }

            // && binds tighter than ||. The arguments are rejected when activate or deactivate has
            // no serial, or when offline activate has no second value.
            if ((isActivate | isDeactivate) && string.IsNullOrEmpty(data1) ||
                (isActivate & isOffLine) && string.IsNullOrEmpty(data2))
            {
                ret = 2;
            }
            else if (isActivate)
            {

                try
                {
                    if (isOffLine)
                        ret = DocumentCaptureCore.LicenseManager.Instance.DoActivateOfflineOnAdmin(data1, data2);
                    else
                        ret = DocumentCaptureCore.LicenseManager.Instance.DoActivateOnlineOnAdmin(data1);
                }
                catch (Exception)
                {
                    // Any exception from the license call becomes 0x100 rather than ending the
                    // process.
                    ret = 0x100;
                }
            }
            else if (isDeactivate)
            {
                try
                {
                    if (isOffLine)
                        ret = DocumentCaptureCore.LicenseManager.Instance.DoDeactivateOfflineOnAdmin(data1);
                    else
                        ret = DocumentCaptureCore.LicenseManager.Instance.DoDeactivateOnlineOnAdmin(data1);
                }
                catch (Exception)
                {
                    ret = 0x100;
                }
            }
            else if (isStartTrial)
            {
                try
                {
                    ret = DocumentCaptureCore.LicenseManager.Instance.DoStartTrialOnAdmin();
                }
                catch (Exception)
                {
                    ret = 0x100;
                }
            }
            else
            {
                // No action switch, or only /OFFLINE, counts as bad arguments.
                ret = 2;
            }

            return ret;


        }
    }
}
