using System;

namespace DocumentCapture
{
    /// <summary>
    /// The naming scheme item that represents the front or back side of a page.
    /// </summary>
    public class FrontBackCharacterNamingItem : INamingSchemeItem, ICloneable
    {
        #region Private fields (Constants)
        /// <summary>
        /// Fixed identifier written to the INI "TypeId" key by Save; changing it would stop
        /// previously saved settings from matching this item type.
        /// </summary>
        private static readonly Guid typeId = new Guid("02590F53-C604-12A1-2D84-C5ECAF14B31B");
        #endregion Private fields (Constants)

        #region Private fields

        private bool isDirectory;

        /// <summary>
        /// Token returned by ToString and shown in the naming scheme in place of the side code.
        /// </summary>
        private String SIDE_CHARACTER = "[Side]";
        bool isDuplex = true;
        String frontCode = "01";
        String backCode = "02";

    


        #endregion
        #region Constructor

        /// <summary> Parameter-less Constructor. </summary>
        public FrontBackCharacterNamingItem()
        {
        }
        /// <summary>
        /// Codes are stored as given; null codes are later written to the INI file as they are.
        /// </summary>
        public FrontBackCharacterNamingItem( bool isDuplex, String frontCode, String backCode, bool isDirectory)
        {
            this.isDuplex = isDuplex;
            this.frontCode = frontCode;
            this.backCode = backCode;
            this.isDirectory = isDirectory;



        }
        #endregion
        #region "INamingSchemeItem(Interface) Members

        /// <summary>
        /// Gets the string representation.
        /// </summary>
        /// <returns>The string representation.</returns>
        public override string ToString()
        {
            // Always the fixed token, not the front or back code, so the scheme text does not
            // depend on the side of any page.
            return SIDE_CHARACTER;
        }

        /// <summary>
        /// Gets a value indicating whether this item indicates image meta-information.
        /// </summary>
        /// <value>
        /// <c>true</c> if this item indicates image meta-information; otherwise, <c>false</c>.
        /// </value>
        public bool IsImageMetadata { get { return false; } }

        /// <summary>
        /// Gets a value indicating whether this item is a directory name or file name.
        /// </summary>
        /// <value>
        /// <c>true</c> if this item is directory; otherwise, <c>false</c>.
        /// </value>
        public bool IsDirectory { get { return isDirectory; } }

        /// <summary>
        /// Sets the value of the specified property.
        /// </summary>
        /// <param name="key">The key of property.</param>
        /// <param name="value">The value.</param>
        public void SetProperty(String key, object value)
        {
        }




        public bool IsDuplex
        {
            get
            {
                return isDuplex;
            }
        }
        public String FrontCode
        {
            get
            {
                return frontCode;
            }
        }
        public String BackCode
        {
            get
            {
                return backCode;
            }
        }


        /// <summary>
        /// Gets the type ID.
        /// </summary>
        /// <value>The type ID.</value>
        public Guid TypeId { get { return typeId; } }

        #endregion

        #region Public methods

        /// <summary>
        /// Save the setting to the specified file.
        /// </summary>
        /// <param name="document">The document to be updated.</param>
        /// <param name="sectionName">Name of the target section.</param>
        /// <param name="fileName">The file name.</param>
        public void Save(IniDocument document, string sectionName, string fileName)
        {
            // Load does not read TypeId back; it is written so the section can be matched to this
            // item type.
            document.SetValueAsString(sectionName, "TypeId", TypeId.ToString());
            document.SetValueAsInt(sectionName, "IsFolder", IsDirectory ? 1 : 0);
            document.SetValueAsInt(sectionName, "IsDuplex", IsDuplex ? 1 : 0);
            document.SetValueAsString(sectionName, "FrontCode", FrontCode);
            document.SetValueAsString(sectionName, "BackCode", BackCode);
        }

        /// <summary>
        /// Populates this instance's properties using the specified file.
        /// </summary>
        /// <param name="document">The document to be read.</param>
        /// <param name="sectionName">The target section name.</param>
        /// <param name="fileName">The file name.</param>
        public void Load(IniDocument document, string sectionName, string fileName)
        {
            // A missing key gives 0, so a section without IsDuplex loads as simplex even though a
            // new instance defaults to duplex.
            isDirectory = document.GetValueAsInt(sectionName, "IsFolder", 0) != 0;
            isDuplex = document.GetValueAsInt(sectionName, "IsDuplex", 0) != 0;
            // Missing codes load as empty strings, not as the constructor defaults "01" and "02".
            frontCode = document.GetValueAsString(sectionName, "FrontCode", "");
            backCode = document.GetValueAsString(sectionName, "BackCode", "");
        }

        public object Clone()
        {
            // Strings are immutable, so sharing the code references between the copies is enough.
            FrontBackCharacterNamingItem clone = new FrontBackCharacterNamingItem(IsDuplex, FrontCode, BackCode , IsDirectory);
            return clone;
        }

        public static Guid GetTypeId()
        {
            return typeId;
        }

        #endregion


    }
}
