namespace FennoMex.Scanner
{
    /// <summary>
    /// Structure for storing scanner driver information.
    /// </summary>
    public class DriverInfo
    {
        /// <summary>
        /// Driver name.
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// Driver major version number.
        /// </summary>
        public int MajorVersion { get; set; }

        /// <summary>
        /// Driver minor version number.
        /// </summary>
        public int MinorVersion { get; set; }

        /// <summary>
        /// Whether this is Mivolix Scan 2 or not.
        /// </summary>
        public bool IsMivolixScan2 { get; set; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string? ToString()
        {
            // This returns null when Name has not been set, for example after the default
            // constructor.
            return Name;
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DriverInfo() { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="driverName">Driver name.</param>
        /// <param name="majorVer">Driver major version number.</param>
        /// <param name="minorVer">Driver minor version number.</param>
        /// <param name="isMivolixScan2">Whether this is Mivolix Scan 2 or not.</param>
        public DriverInfo(string driverName, int majorVer, int minorVer, bool isMivolixScan2)
        {
            Name = driverName;
            MajorVersion = majorVer;
            MinorVersion = minorVer;
            IsMivolixScan2 = isMivolixScan2;
        }

        /// <summary>
        /// Clone a instance of this class.
        /// </summary>
        /// <returns>DriverInfo.</returns>

        public DriverInfo Clone()
        {
            // Name may be null here and is passed through unchanged. The string is shared, but
            // strings are immutable, so the copy is independent of this instance.
            DriverInfo newDriverInfo = new DriverInfo(Name, MajorVersion, MinorVersion, IsMivolixScan2);

            return newDriverInfo;
        }

        /// <summary>
        /// Compares objects.
        /// </summary>
        /// <param name="obj">The object to compare to this instance.</param>
        /// <returns>
        /// true, if obj is DriverInfo instance, and its Name, MajorVersion, MinorVersion, and IsMivolixScan2 property are equal. False, otherwise.
        /// </returns>
        public override bool Equals(object? obj)
        {
            DriverInfo? info = obj as DriverInfo;
            if (info == null)
            {
                return false;
            }

            // Name is compared ordinally and case-sensitively, and two null names are equal. All
            // four properties must match, so a change in version or in IsMivolixScan2 alone makes
            // two drivers unequal. This also makes any DeviceInfo holding them unequal.
            return  (
                    (Name == info.Name) &&
                    (MajorVersion == info.MajorVersion) &&
                    (MinorVersion == info.MinorVersion) &&
                    (IsMivolixScan2 == info.IsMivolixScan2)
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
                hash = (hash * 31) + (Name != null ? Name.GetHashCode() : 0);
                hash = (hash * 31) + MajorVersion;
                hash = (hash * 31) + MinorVersion;
                hash = (hash * 31) + (IsMivolixScan2 ? 1 : 0);
                return hash;
            }
        }
    }
}
