/*
 * Defines the exception raised when the native download library reports a failure, and maps its
 * integer return codes onto named results.
 */
using System;

namespace DocumentCapture
{
    public class DownloadLibException : Exception
    {
        public enum DOWNLOADLIB_RESULT
        {
            EPU_LATEST_VERSION = 2,
            EPU_USER_CANCEL = 1,
            EPU_SUCCESS = 0,
            EPU_ERROR_NOT_SUPPORTED = -1,
            EPU_ERROR_PARAMETER = -2,
            EPU_ERROR_INVALID_URL = -3,
            EPU_ERROR_PRINTER_NOT_FOUND = -4,
            EPU_ERROR_COMMUNICATION_1 = -5,
            EPU_ERROR_COMMUNICATION_2 = -6,
            EPU_ERROR_SERVER = -7,
            EPU_ERROR_DOWNLOAD = -8,
            EPU_ERROR_ALREADY_BOOT = -9,
            EPU_ERROR_NOT_ADMIN = -10,
            EPU_ERROR_OTHER = -11,
        }

        /// <summary>
        /// The integer is cast straight to the enum without checking it. A code outside the listed
        /// values still becomes a Reason, just one with no enum name.
        /// </summary>
        public DownloadLibException(int result)
        {
            this.Reason = (DOWNLOADLIB_RESULT)result;
        }

        public DOWNLOADLIB_RESULT Reason { get; }
    }
}
