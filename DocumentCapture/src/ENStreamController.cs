/*
 * Wraps a native library that reads and writes MIB values on a device found by IP address. The
 * constructor creates a native context, and every instance call except the static primary-address
 * lookup passes that context. Dispose destroys it, so calls must come between construction and
 * Dispose. Values can be reached by IP directly, or through an integer device handle from
 * ENStream_CreateDeviceHandle that is later given to ENStream_ReleaseDeviceHandle. String results
 * come back as Success or Fail, while integer and handle results are returned unchanged.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace DocumentCapture
{
    public class ENStreamController : IDisposable
    {
        #region Import DLL
        /// <summary>
        /// Returns the native context pointer that the instance methods below pass as their first
        /// argument.
        /// </summary>
        [DllImport("ENStreamWrapper.dll", CharSet = CharSet.Ansi, EntryPoint = "Initialize")]
        private static extern IntPtr Initialize();

        [DllImport("ENStreamWrapper.dll", CharSet = CharSet.Ansi, EntryPoint = "Destroy")]
        private static extern void Destroy(IntPtr context);

        [DllImport("ENStreamWrapper.dll", CharSet = CharSet.Unicode, EntryPoint = "CreateDeviceHandle")]
        private static extern int CreateDeviceHandle(IntPtr context, string IPAddre);

        [DllImport("ENStreamWrapper.dll", CharSet = CharSet.Unicode, EntryPoint = "ReleaseDeviceHandle")]
        private static extern void ReleaseDeviceHandle(IntPtr context, int devHandle);

        [DllImport("ENStreamWrapper.dll", CharSet = CharSet.Unicode, EntryPoint = "SetMIBString")]
        private static extern int SetMIBString(IntPtr context, string IPAddre, string OID, string value);

        [DllImport("ENStreamWrapper.dll", CharSet = CharSet.Unicode, EntryPoint = "SetMIBStringWithDeviceHandle")]
        private static extern int SetMIBStringWithDeviceHandle(IntPtr context, int devHandle, string OID, string value);

        [DllImport("ENStreamWrapper.dll", CharSet = CharSet.Unicode, EntryPoint = "GetMIBString")]
        private static extern int GetMIBString(IntPtr context, string IPAddre, string OID, StringBuilder value, int BufferLen);

        [DllImport("ENStreamWrapper.dll", CharSet = CharSet.Unicode, EntryPoint = "GetMIBInteger")]
        private static extern int GetMIBInteger(IntPtr context, string IPAddre, string OID);

        [DllImport("ENStreamWrapper.dll", CharSet = CharSet.Unicode, EntryPoint = "GetMIBStringWithDeviceHandle")]
        private static extern int GetMIBStringWithDeviceHandle(IntPtr context, int devHandle, string OID, StringBuilder value, int BufferLen);

        [DllImport("ENStreamWrapper.dll", CharSet = CharSet.Unicode, EntryPoint = "GetMIBIntegerWithDeviceHandle")]
        private static extern int GetMIBIntegerWithDeviceHandle(IntPtr context, int devHandle, string OID);

        /// <summary>
        /// Unlike the MIB calls, this one marshals its strings as ANSI, and it takes no context.
        /// </summary>
        [DllImport("ENStreamWrapper.dll", CharSet = CharSet.Ansi, EntryPoint = "GetPrimaryIPAddress")]
        private static extern int GetPrimaryIPAddress(string targetIPAddress, StringBuilder outIPAddress, int BufferLen);

        #endregion
        public enum ENStreamResult
        {
            ENStream_Success,
            ENStream_Fail,
        }

        /// <summary>
        /// Stays IntPtr.Zero until the constructor stores the result of Initialize.
        /// </summary>
        private IntPtr context = IntPtr.Zero;
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ENStreamController()
        {
            //ENLibのコンテキストの作成
            this.context = Initialize();
        }

        /// <summary>
        /// Destroy is called with the stored context and the field is not cleared afterwards.
        /// </summary>
        public void Dispose()
        {
            Destroy(context);
        }

        /// <summary>
        /// Only a native return of 0 counts as success; every other value becomes ENStream_Fail.
        /// </summary>
        public ENStreamResult ENStream_SetMIBString(string ip, string oid, string uniqueID)
        {
            if (SetMIBString(context, ip, oid, uniqueID) == 0)
            {
                return ENStreamResult.ENStream_Success;
            }
            else
            {
                return ENStreamResult.ENStream_Fail;
            }
        }

        public ENStreamResult ENStream_GetMIBString(string ip, string oid, out string value)
        {
            value = String.Empty;
            // The 256-character capacity is passed as the buffer length. On failure the out value
            // stays String.Empty.
            StringBuilder result = new StringBuilder(256);
            if (GetMIBString(context, ip, oid, result, result.Capacity) == 0)
            {
                value = result.ToString();
                return ENStreamResult.ENStream_Success;
            }
            else
            {
                return ENStreamResult.ENStream_Fail;
            }
        }

        public int ENStream_GetMIBInteger(string ip, string oid)
        {
            // The native result is returned raw. No success or failure code is separated from the
            // MIB value, so the caller must interpret it.
            return (GetMIBInteger(context, ip, oid));
        }

        public int ENStream_CreateDeviceHandle(string ip)
        {
            // The returned int is later passed to the *WithDevHandle methods and to
            // ENStream_ReleaseDeviceHandle; no check is made on it here.
            return CreateDeviceHandle(context, ip);
        }

        public void ENStream_ReleaseDeviceHandle(int devHandle)
        {
            ReleaseDeviceHandle(context, devHandle);
        }

        public ENStreamResult ENStream_SetMIBStringWithDevHandle(int handle, string oid, string uniqueID)
        {
            if (SetMIBStringWithDeviceHandle(context, handle, oid, uniqueID) == 0)
            {
                return ENStreamResult.ENStream_Success;
            }
            else
            {
                return ENStreamResult.ENStream_Fail;
            }
        }

        public ENStreamResult ENStream_GetMIBStringWithDevHandle(int handle, string oid, out string value)
        {
            value = String.Empty;
            StringBuilder result = new StringBuilder(256);
            if (GetMIBStringWithDeviceHandle(context, handle, oid, result, result.Capacity) == 0)
            {
                value = result.ToString();
                return ENStreamResult.ENStream_Success;
            }
            else
            {
                return ENStreamResult.ENStream_Fail;
            }
        }

        public int ENStream_GetMIBIntegerWithDeviceHandle(int handle, string oid)
        {
            return (GetMIBIntegerWithDeviceHandle(context, handle, oid));
        }

        /// <summary>
        /// Static because the native call takes no context, so it works without creating a
        /// controller. Failure is shown by an empty string.
        /// </summary>
        public static string ENStream_GetPrimaryIPAddress(string targetIp)
        {
            StringBuilder result = new StringBuilder(256);
            if (GetPrimaryIPAddress(targetIp, result, result.Capacity) == 0)
            {
                return result.ToString();
            }
            else
            {
                return String.Empty;
            }
        }
    }
}
