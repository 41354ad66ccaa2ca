using System;
using System.Collections.Generic;
using System.Linq;

namespace DocumentCapture
{
    /// <summary>
    /// Enum Information
    /// </summary>
    public class EnumInfoEx
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public EnumInfoEx(int value, string name, string description, string icon, string icon2, bool enable = true)
        {
            Value = value;
            Name = name;
            Description = description;
            // Both icon paths become relative URIs. A null path throws here.
            Icon = new System.Uri(icon, System.UriKind.Relative);
            Icon2 = new System.Uri(icon2, System.UriKind.Relative);
            IsEnable = enable;
        }

        /// <summary>
        /// Get Enum default value
        /// </summary>
        public int Value { get; private set; }

        /// <summary>
        /// Get Enum Name
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Get Enum description
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Get Enum Icon URI
        /// </summary>
        public Uri Icon { get; private set; }

        /// <summary>
        /// Get Enum Icon URI
        /// </summary>
        public Uri Icon2 { get; private set; }

        /// <summary>
        /// Is Enum enable?
        /// </summary>
        public bool IsEnable { get; private set; }

        /// <summary>
        /// Enum to string
        /// </summary>
        public override string ToString()
        {
            // The text shown for this entry is the name, not the description.
            return Name;
        }

        /// <summary>
        /// Enum information finder
        /// </summary>
        /// <param name="items">Searching target enumuration</param>
        /// <param name="value">Enum default value</param>
        /// <returns>The matching item, or null if none matches.</returns>
        public static EnumInfoEx Find(IEnumerable<EnumInfoEx> items, int value)
        {
            // Returns the first item whose Value matches, so later duplicates are never found.
            // Returns null when nothing matches, and throws when items is null.
            return items.FirstOrDefault((EnumInfoEx item) => item.Value == value);
        }
    }
}
