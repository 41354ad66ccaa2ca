using System;

namespace FennoMex.Scanner
{
    /// <summary>
    /// Structure for storing scanner device information.
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        /// Display name of the scanner.
        /// </summary>
        public string DisplayName { get; private set; } = string.Empty;

        /// <summary>
        /// Scanner ID. <br />
        /// "ES" + value indicating the hardware model, + value indicating the firmware version（4 digits hexadecimal number). <br />
        /// This value can also be used as a model identification code by lopping off low-order figure of firmware version.
        /// </summary>
        public string ScannerID { get; private set; } = string.Empty;

        /// <summary>
        /// Product identification code.
        /// </summary>
        public string ProductID { get; private set; } = string.Empty;

        /// <summary>
        /// ID to identify the device. This ID is unique.
        /// </summary>
        public string DeviceID { get; private set; } = string.Empty;

        /// <summary>
        /// The model code of the device. <br />
        /// This value is an integer of the value obtained by converting the value of the second and subsequent characters of the scanner ID to an integer.
        /// </summary>
        public int ModelID { get; private set; }

        /// <summary>
        /// Local scanner address
        /// </summary>
        public const string LOCAL_ADDR = "LOCAL";

        /// <summary>
        /// Scanner address. For networks other than LOCAL scanners, enter the IP address or host name
        /// </summary>
        public string Addr { get; set; } = LOCAL_ADDR;

        /// <summary>
        /// Scanner driver information.
        /// </summary>
        public DriverInfo? DriverInfo { get; set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DeviceInfo() { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="displayName">Display name of scanner.</param>
        /// <param name="scannerID">
        /// Scanner ID.<br />
        /// "ES" + value indicating the hardware model, + value indicating the firmware version（4 digits hexadecimal number.)<br />
        /// This value can also be used as a model identification code by lopping off low-order figure of firmware version.
        /// </param>
        /// <param name="productID">Product identification code.</param>
        /// <param name="deviceID">IEEE 1284 device ID.</param>
        /// <param name="driverInfo">Scanner driver information.</param>
        public DeviceInfo(string displayName, string scannerID, string productID, string deviceID, DriverInfo? driverInfo)
        {
            DisplayName = displayName;
            ScannerID = scannerID;
            ProductID = productID;
            DeviceID = deviceID;
            DriverInfo = driverInfo;

            // IDs of three characters or fewer leave ModelID at 0. Everything after the first two
            // characters is parsed as hexadecimal, so "ES0123" gives 0x123 = 291. A non-hex
            // character throws FormatException, and a value too large for an int throws
            // OverflowException. A null scannerID throws here, since Length is read before any
            // check.
            if (scannerID.Length > 3)
            {
                ModelID = System.Convert.ToInt32(scannerID.Substring(2), 16);
            }
        }

        /// <summary>
        /// Clone a instance of this class.
        /// </summary>
        /// <returns>DeviceInfo.</returns>
        public DeviceInfo Clone()
        {
            // Addr is not a constructor parameter, so it is copied separately. ModelID is derived
            // again from ScannerID by the constructor. DriverInfo is cloned rather than shared, so
            // changing the copy's driver leaves this instance unchanged.
            DeviceInfo newDeviceInfo = new DeviceInfo(DisplayName, ScannerID, ProductID, DeviceID, DriverInfo?.Clone())
            {
                Addr = Addr
            };

            return newDeviceInfo;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            return DisplayName;
        }

        /// <summary>
        /// Compares objects.
        /// </summary>
        /// <param name="obj">The object to compare to this instance.</param>
        /// <returns>
        /// true, if obj is DeviceInfo instance, and its DisplayName, ScannerID, ProductID, DeviceID, Addr and DriverInfo property are equal. False, otherwise.
        /// </returns>
        public override bool Equals(object? obj)
        {
            // Any non-DeviceInfo argument, including null, compares unequal.
            DeviceInfo? info = obj as DeviceInfo;
            if (info == null)
            {
                return false;
            }

            // ModelID is not compared because it is derived from ScannerID. Strings are compared
            // ordinally and case-sensitively. object.Equals treats two null DriverInfo values as
            // equal and a null against a non-null as unequal.
            return  (
                    (DisplayName == info.DisplayName) &&
                    (ScannerID == info.ScannerID) &&
                    (ProductID == info.ProductID) &&
                    (DeviceID == info.DeviceID) &&
                    (Addr == info.Addr) &&
                    (object.Equals(DriverInfo, info.DriverInfo))
                    );
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current object.</returns>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = (hash * 31) + (DisplayName != null ? DisplayName.GetHashCode() : 0);
                hash = (hash * 31) + (ScannerID != null ? ScannerID.GetHashCode() : 0);
                hash = (hash * 31) + (ProductID != null ? ProductID.GetHashCode() : 0);
                hash = (hash * 31) + (DeviceID != null ? DeviceID.GetHashCode() : 0);
                hash = (hash * 31) + (Addr != null ? Addr.GetHashCode() : 0);
                return hash;
            }
        }
    }
}
