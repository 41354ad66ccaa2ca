using System.Collections.Generic;
using System.Linq;

namespace DocumentCapture
{
    /// <summary>
    /// An enum value with the text shown for it in a list.
    /// </summary>
    public class EnumInfo
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public EnumInfo(int value, string name)
        {
            Value = value;
            Name = name;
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
        /// Enum to string
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Enum information finder
        /// </summary>
        /// <returns>The matching item, or null if none matches.</returns>
        public static EnumInfo Find(IEnumerable<EnumInfo> items, int value)
        {
            return items.FirstOrDefault((EnumInfo item) => item.Value == value);
        }
    }
}
