using System;

namespace DocumentCapture
{
    /// <summary>
    /// A type id (naming item, separator or index type) with the text shown for it in a list.
    /// </summary>
    public class GuidInfo
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public GuidInfo(Guid value, string name)
        {
            Value = value;
            Name = name;
        }

        /// <summary>
        /// Get the type id
        /// </summary>
        public Guid Value { get; private set; }

        /// <summary>
        /// Get the name
        /// </summary>
        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
