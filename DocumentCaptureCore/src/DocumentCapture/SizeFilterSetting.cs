using System;
using Mivolix.Imaging.Filter;

namespace DocumentCapture
{
    /// <summary>
    /// Class SizeFilterSetting.
    /// </summary>
    public class SizeFilterSetting : IImageFilterSetting, ICloneable
    {
        /// <summary>
        /// The minimum split size
        /// </summary>
        public const int MinSplitSize = 50 * 1024;
        /// <summary>
        /// The maximum split size
        /// </summary>
        public const int MaxSplitSize = 20 * 1024 * 1024; // 20MB

        /// <summary>
        /// The default split size
        /// </summary>
        private const int DefaultSplitSize = 1 * 1024 * 1024; // 1MB

        /// <summary>
        /// Gets or sets a value indicating whether [show split error].
        /// </summary>
        /// <value><c>true</c> if [show split error]; otherwise, <c>false</c>.</value>
        public bool ShowSplitError { get; set; }

        /// <summary>
        /// Gets or sets the threshold.
        /// </summary>
        /// <value>The threshold.</value>        
        public int Threshold
        {
            get
            {
                return _threshold;
            }
            set
            {
                // Clamped to 50 KB to 20 MB; for example 10 KB becomes 51200 and 30 MB becomes
                // 20971520.
                _threshold = Math.Max(MinSplitSize, Math.Min(value, MaxSplitSize));
            }
        }

        /// <summary>
        /// Gets the index key.
        /// </summary>
        /// <value>The index key.</value>
        public Guid IndexKey { get; private set; }

        /// <summary>
        /// Creates the index key.
        /// </summary>
        public void CreateUniqueIndexKey()
        {
            IndexKey = Guid.NewGuid();
        }

        /// <summary>
        /// Creates a <see cref="IImageFilter" />.
        /// </summary>
        /// <returns>The target image filter.</returns>
        public IImageFilter CreateFilter()
        {
            return new SizeSplitFilter(Threshold);
        }
       
        /// <summary>
        /// The type identifier.
        /// </summary>
        private static readonly Guid typeId = new Guid("A6EE7DAB-CB18-4660-AE48-AD8AAD11D114");

        /// <summary>
        /// Gets the type ID.
        /// </summary>
        /// <value>The type ID.</value>
        public Guid TypeId => typeId;

        /// <summary>
        /// Saves the specified file name.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="sectionName">Name of the section.</param>
        public void Save(string fileName, string sectionName)
        {
            // Loads the existing file first so other sections and keys in it are kept when it is
            // saved.
            IniDocument document = new IniDocument();
            document.Load(fileName);

            document.SetValueAsString( sectionName, "TypeId", TypeId.ToString());

            document.SetValueAsInt(sectionName, "Threshold", Threshold);
            document.Save( fileName);
        }

        /// <summary>
        /// Loads the specified file name.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="sectionName">Name of the section.</param>
        public void Load(string fileName, string sectionName)
        {
            IniDocument document = new IniDocument();
            document.Load(fileName);
            // The value goes through the setter, so an out-of-range value in the file is clamped
            // and a missing one becomes 1 MB.
            Threshold = document.GetValueAsInt(sectionName, "Threshold", DefaultSplitSize);
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        public object Clone()
        {
            // Only the threshold is copied; ShowSplitError and IndexKey keep their defaults in the
            // copy.
            return new SizeFilterSetting
            {
                Threshold = this.Threshold
            };
        }

        public static Guid GetTypeId()
        {
            return typeId;
        }

        private int _threshold = DefaultSplitSize;
    }
}
