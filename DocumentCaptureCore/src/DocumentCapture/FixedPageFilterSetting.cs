/*
 * Configures and builds a filter that marks pages as separators at a fixed page interval, and
 * saves and loads that interval in an INI section. For each image, the caller passes the file to
 * Process, then calls ProcessImage, then reads the single property from GetProperty. That property
 * returns the text "<Fixed Page>" only on separator pages. Without an actual page index, the
 * counter counts images itself, so separators fall on pages N+1, 2N+1 and so on. With an actual
 * page index, it uses the page index read from each file and tracks the next expected boundary.
 */
using System;
using Mivolix.Imaging.Filter;
using Mivolix.DocumentCaptureCore.ImagingCore;
using System.ComponentModel;
using Mivolix.Imaging.IO;

namespace DocumentCapture
{
    public class FixedPageFilterSetting : IImageFilterSetting, ICloneable
    {
        /// <summary>
        /// Answers only the "Text" key, and only on a separator page; every other key, and every
        /// non-separator page, yields null.
        /// </summary>
        private class FixedPageProperty : IImageProperty
        {
            private bool isSeparator;
            public FixedPageProperty(bool isSeparator)
            {
                this.isSeparator = isSeparator;
            }
            public object GetData(string keyName)
            {
                if (keyName == "Text" && isSeparator)
                {
                    return "<Fixed Page>";
                }
                return null;
            }
        }

        /// <summary>
        /// Holds per-run counting state, so a fresh instance from CreateFilter starts counting
        /// again from zero.
        /// </summary>
        private class FixedPageCounter : IImageFilter, IImageMetadataProcessor
        {
            private bool useActualPageIndex;
            private readonly int separationPage;
            private int index;
            private int nextSeparationPage;
            private int? actualPageCount;

            public FixedPageCounter(int separationPage, bool useActualPageIndex)
            {
                // Clamping to at least 1 keeps the modulo and division below from ever using zero.
                this.separationPage = Math.Max(1, separationPage);
                this.useActualPageIndex = useActualPageIndex;
                // The first separator is page N+1; with N = 3 that is page 4.
                this.nextSeparationPage = this.separationPage + 1;
            }

            public void Cancel()
            {
            }

            public IImageProperty GetProperty(int index)
            {
                // A non-null value means Process found an integer "ActualPageIndex" on the current
                // file.
                if (this.actualPageCount != null)
                {
                    var actualPage = this.actualPageCount.Value;
                    if (actualPage >= nextSeparationPage)
                    {
                        // Rounds the page up to a multiple of N and adds 1. With N = 3 and page 4,
                        // next = (4+2)/3*3+1 = 7. A later jump from 5 to 9 still returns a
                        // separator at 9 and moves next to 10.
                        nextSeparationPage = (actualPage + separationPage - 1) / separationPage * separationPage + 1;
                        return new FixedPageProperty(true);
                    }
                    else if (actualPage - 1 > 0 && (actualPage - 1) % separationPage == 0)
                    {
                        // Handles a page that sits on a boundary below the tracked next value,
                        // such as page indices that restart lower. Next is then recomputed from
                        // that page.
                        nextSeparationPage = (actualPage + separationPage - 1) / separationPage * separationPage + 1;
                        return new FixedPageProperty(true);
                    }

                    return new FixedPageProperty(false);
                }
                else
                {
                    // Counts images: with N = 3, after the fourth ProcessImage index is 4, and
                    // (4-1) % 3 == 0 marks it. Page 1 is never a separator.
                    return new FixedPageProperty(this.index - 1 > 0 && (this.index - 1) % separationPage == 0);
                }
            }

            public Guid Id => new Guid("178C8F4C-85BE-4718-8F81-D70A62C6466C");

            public void ProcessImage(IBitmapImage bmp)
            {
                this.ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(100, null));

                if (this.actualPageCount != null)
                {
                    // When an actual index is present, it replaces the running count rather than
                    // adding to it.
                    index = this.actualPageCount.Value;
                }
                else
                {
                    ++index;
                }
            }

            public event ProgressChangedEventHandler ProgressChanged;

            public int PropertyCount => 1;

            public void SetFilterProperty(string key, object value)
            {
            }

            public void Process(IImageFile file)
            {
                // Cleared for every file, so an index from a previous file is never reused when
                // the current file has none.
                this.actualPageCount = null;
                if (!this.useActualPageIndex) return;
                try
                {
                    // A missing or non-integer property leaves the value null and falls back to
                    // counting; any exception from GetProperty is swallowed.
                    if(file?.GetProperty("ActualPageIndex") is int index)
                    {
                        this.actualPageCount = index;
                    }
                }
                catch { }
            }
        }

        private int separationPageCount = 3;
        public int SeparationPageCount
        {
            get
            {
                return this.separationPageCount;
            }
            set
            {
                // Values are kept in the range 1 to 99999; for example, 0 becomes 1 and 100000
                // becomes 99999.
                this.separationPageCount = Math.Max(1, Math.Min(value, 99999));
            }
        }

        public bool UseActualPageIndex { get; set; }

        public Guid IndexKey { get; private set; }

        public void CreateUniqueIndexKey()
        {
            IndexKey = Guid.NewGuid();
        }

        public IImageFilter CreateFilter()
        {
            return new FixedPageCounter(this.SeparationPageCount, this.UseActualPageIndex);
        }

        private static readonly Guid typeId = new Guid("F6DE03F5-703F-4163-AEE7-6B5FAEEB6072");

        public Guid TypeId => typeId;

        public void Save(string fileName, string sectionName)
        {
            IniDocument ini = new IniDocument();
            ini.Load(fileName);
            ini.SetValueAsString(sectionName, "TypeId", TypeId.ToString());
            ini.SetValueAsInt(sectionName, "SeparationPageCount", this.SeparationPageCount);
            ini.SetValueAsInt(sectionName, "UseActualPageIndex", this.UseActualPageIndex ? 1 : 0);
            ini.Save(fileName);
        }

        public void Load(string fileName, string sectionName)
        {
            IniDocument ini = new IniDocument();
            ini.Load(fileName);
            // A missing key loads as 1, which differs from the field default of 3. A stored value
            // that is out of range is clamped by the setter.
            this.SeparationPageCount = ini.GetValueAsInt(sectionName, "SeparationPageCount", 1);
            this.UseActualPageIndex = ini.GetValueAsInt(sectionName, "UseActualPageIndex", 0) > 0;
        }

        public object Clone()
        {
            // IndexKey is not copied, so the clone keeps the default Guid until
            // CreateUniqueIndexKey is called.
            return new FixedPageFilterSetting
            {
                SeparationPageCount = this.SeparationPageCount,
                UseActualPageIndex = this.UseActualPageIndex,
            };
        }

        public static Guid GetTypeId()
        {
            return typeId;
        }
    }
}
