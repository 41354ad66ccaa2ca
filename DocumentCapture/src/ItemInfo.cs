using System;

namespace DocumentCapture
{
    /// <summary>
    /// A job menu entry with a fixed type, description, three icon URIs and an enabled flag. None
    /// of these can change after construction.
    /// </summary>
    public class ItemInfo
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ItemInfo(GuidInfo type, string description, string icon, string icon2, string icon3, bool enable = true)
        {
            Type = type;
            Description = description;
            // Icon paths are treated as relative URIs. A null path throws here.
            Icon = new System.Uri(icon, System.UriKind.Relative);
            Icon2 = new System.Uri(icon2, System.UriKind.Relative);
            Icon3 = new System.Uri(icon3, System.UriKind.Relative);
            IsEnable = enable;
        }

        /// <summary>
        /// Job Menu Item type(Project/Job/ProfileList are available)
        /// </summary>
        public GuidInfo Type { get; private set; }

        /// <summary>
        /// Job Menu Item description
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Job Menu Item Icon URI
        /// </summary>
        public Uri Icon { get; private set; }

        /// <summary>
        /// Job Menu Item Icon URI
        /// </summary>
        public Uri Icon2 { get; private set; }

        /// <summary>
        /// Job Menu Item Icon URI
        /// </summary>
        public Uri Icon3 { get; private set; }

        /// <summary>
        /// Job Menu Item is Enabled?
        /// </summary>
        public bool IsEnable { get; private set; }

        /// <summary>
        /// Job Menu Item to string
        /// </summary>
        public override string ToString()
        {
            // The text shown for this entry is the type's name, not the description.
            return Type.Name;
        }
    }
}
