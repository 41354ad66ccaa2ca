/*
 * Wraps a native OCR engine behind the IImageFilter contract. The constructor only records
 * defaults and refuses to build when the SDK directory is absent. SetFilterProperty and TargetArea
 * set the language mode, target rectangle and maximum text length. Recognised text and its
 * detection rectangle are read back through GetData("Text"), PropertyCount and GetProperty.
 * CreatePalette fills a grey palette behind a bitmap info header for indexed or 24bpp input, and
 * both Dispose and ReleaseEngine end in DestroyEngine. The lock object, reference count,
 * initialised flag and maximum length are static, so every instance shares them.
 */
namespace Mivolix.DocumentCapture.Engine {
    using Mivolix.Imaging.Filter;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using Mivolix.DocumentCaptureCore.ImagingCore;

    public partial class NuOCREngine : IDisposable, IImageFilter {
        /// <summary>
        /// Backing delegate for ProgressChanged; the Synchronized accessors lock on this instance
        /// while combining or removing handlers.
        /// </summary>
        private ProgressChangedEventHandler m_progressChanged;
        private static object m_lockObject = new object();
        private static int m_refCount = 0;
        /// <summary>
        /// Static, so setting MaxTextLength on one instance changes the length that every instance
        /// passes to NuOCRProperty; it starts at 255 (0xff).
        /// </summary>
        private static int m_nMaxLength = 0xff;
        private bool m_hasText;
        private List<NuOCRProperty> m_propertyList;
        /// <summary>
        /// Holds a boxed IntPtr, set to IntPtr.Zero by the constructor.
        /// </summary>
        private ValueType m_hEngine;
        private IntPtr m_engineHandle;
        private string m_text;
        /// <summary>
        /// Detection rectangle that GetProperty hands to NuOCRProperty together with the text.
        /// </summary>
        private DcRectangle m_rcDetect;
        private static bool g_initialized = false;
        private bool m_isInitialized;
        /// <summary>
        /// Engine-side language mode chosen by SetFilterProperty; it is 0 by default and also for
        /// the codes 2 and 0x100.
        /// </summary>
        private int m_langMode;
        private DcRectangleF m_targetRectangle;
        /// <summary>
        /// These three keys are matched by SetFilterProperty with ordinal string equality, so the
        /// case must match exactly.
        /// </summary>
        public static string Prop_TargetArea = "TargetArea";
        public static string Prop_Language = "Language";
        public static string MaxTextLength = "MaxTextLength";

        public NuOCREngine() {
            this.m_hEngine = IntPtr.Zero;
            this.m_text = null;
            // Default target area of (0, 0, 30, 30), replaced through TargetArea or the TargetArea
            // key.
            this.m_targetRectangle = new DcRectangleF(0.0, 0.0, 30.0, 30.0);
            this.m_propertyList = new List<NuOCRProperty>();
            m_langMode = 0;
            this.m_isInitialized = false;
            // Construction throws NotSupportedException when the GetSDKPath directory does not
            // exist, so callers must catch it to detect an absent SDK; the fields above are
            // already set but the object is never returned.
            if (!Directory.Exists(GetSDKPath())) {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Only the exact, case-sensitive keyword "Text" is recognised; any other keyword returns
        /// null, and "Text" returns null until text has been stored.
        /// </summary>
        public object GetData(string keyword) {
            if (keyword == "Text") {
                return this.m_text;
            }
            return null;
        }

        private void ReleaseEngine() {
            this.DestroyEngine();
        }

        public virtual Guid Id {
            get {
                return new Guid("3890AD1C-9967-49a8-AFE8-FA3D4B0834B5");
            }
        }

        public virtual void Cancel() {
        }

        public virtual event ProgressChangedEventHandler ProgressChanged {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                this.m_progressChanged = (ProgressChangedEventHandler)Delegate.Combine(this.m_progressChanged, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                this.m_progressChanged = (ProgressChangedEventHandler)Delegate.Remove(this.m_progressChanged, value);
            }
        }

        /// <summary>
        /// The delegate is copied to a local before the null check, so a handler removed on another
        /// thread between the check and the call cannot cause a null invoke.
        /// </summary>
        protected virtual void raise_ProgressChanged(object sender, ProgressChangedEventArgs e) {
            ProgressChangedEventHandler handler = this.m_progressChanged;
            if (handler != null) {
                handler.Invoke(sender, e);
            }
        }

        /// <summary>
        /// The index is ignored: each call builds a new NuOCRProperty from the current text,
        /// detection rectangle and shared maximum length, so callers should stay within
        /// PropertyCount, which is 0 or 1.
        /// </summary>
        public virtual IImageProperty GetProperty(int index) {
            return new NuOCRProperty(this.m_text, this.m_rcDetect, m_nMaxLength);
        }

        public virtual int PropertyCount {
            get {
                // One property is reported only when the has-text flag is set and the text is
                // non-empty; otherwise the count is 0.
                if (this.m_hasText && (this.m_text.Length > 0)) {
                    return 1;
                }
                return 0;
            }
        }

        /// <summary>
        /// Keys whose value has the wrong boxed type raise InvalidCastException, which is
        /// swallowed, so that key is left unchanged; keys checked before the failing one keep their
        /// new values.
        /// </summary>
        public virtual void SetFilterProperty(string key, object value) {
            try {
                if (Prop_Language == key) {
                    int languageCode = (int)value;
                    // Maps the caller's language code to the engine mode by table. Codes 1 and 16
                    // both give 24, codes 2 and 0x100 both give 0, and 0x300, for example, gives
                    // 10. A code not listed keeps the previous mode.
                    switch (languageCode) {
                        case 1:
                        case 16:
                            this.m_langMode = 24;
                            break;

                        case 2:
                            this.m_langMode = 0;
                            break;

                        case 32:
                            this.m_langMode = 26;
                            break;

                        case 48:
                            this.m_langMode = 25;
                            break;

                        case 64:
                            this.m_langMode = 27;
                            break;

                        case 0x100:
                            this.m_langMode = 0;
                            break;

                        case 0x200:
                            this.m_langMode = 2;
                            break;

                        case 0x300:
                            this.m_langMode = 10;
                            break;

                        case 0x400:
                            this.m_langMode = 1;
                            break;

                        case 0x500:
                            this.m_langMode = 9;
                            break;

                        case 0x600:
                            this.m_langMode = 8;
                            break;

                        case 0x700:
                            this.m_langMode = 3;
                            break;

                        case 0x800:
                            this.m_langMode = 19;
                            break;

                        case 0x900:
                            this.m_langMode = 18;
                            break;

                        case 0xa00:
                            this.m_langMode = 12;
                            break;

                        case 0xb00:
                            this.m_langMode = 13;
                            break;

                        case 0xc00:
                            this.m_langMode = 14;
                            break;

                        case 0xd00:
                            this.m_langMode = 16;
                            break;

                        case 0xe00:
                            this.m_langMode = 15;
                            break;

                        case 0xf00:
                            this.m_langMode = 6;
                            break;

                        case 0x1000:
                            this.m_langMode = 5;
                            break;

                        case 0x1100:
                            this.m_langMode = 4;
                            break;

                        case 0x1200:
                            this.m_langMode = 7;
                            break;

                        case 0x1300:
                            this.m_langMode = 17;
                            break;

                        case 0x1400:
                            this.m_langMode = 11;
                            break;

                        case 0x1500:
                            this.m_langMode = 29;
                            break;

                        case 0x1600:
                            this.m_langMode = 30;
                            break;

                        case 0x1700:
                            this.m_langMode = 28;
                            break;

                        case 0x1800:
                            this.m_langMode = 31;
                            break;

                        case 0x1900:
                            this.m_langMode = 22;
                            break;

                        case 0x1a00:
                            this.m_langMode = 35;
                            break;

                        case 0x1b00:
                            this.m_langMode = 36;
                            break;

                        case 0x1c00:
                            this.m_langMode = 37;
                            break;

                        case 0x1d00:
                            this.m_langMode = 38;
                            break;

                        case 0x1e00:
                            this.m_langMode = 34;
                            break;

                        case 0x1f00:
                            this.m_langMode = 42;
                            break;

                        case 0x2000:
                            this.m_langMode = 33;
                            break;

                        case 0x2100:
                            this.m_langMode = 32;
                            break;

                        case 0x2200:
                            this.m_langMode = 41;
                            break;

                        case 0x2300:
                            this.m_langMode = 40;
                            break;

                        case 0x2400:
                            this.m_langMode = 39;
                            break;
                    }
                }
                // The three keys are tested independently rather than with else-if, but each key
                // string differs, so at most one branch applies per call.
                if (Prop_TargetArea == key) {
                    this.m_targetRectangle = (DcRectangleF)value;
                }
                if (MaxTextLength == key) {
                    // Writes the static field, so the new length applies to all instances.
                    m_nMaxLength = (int)value;
                }
            } catch (InvalidCastException) {
            }
        }

        /// <summary>
        /// Reads and writes the same field as the TargetArea property key; neither path validates
        /// the rectangle.
        /// </summary>
        public DcRectangleF TargetArea {
            get {
                return this.m_targetRectangle;
            }
            set {
                this.m_targetRectangle = value;
            }
        }

        /// <summary>
        /// pPalette must have room for 256 entries unless the format is 1bpp indexed, which writes
        /// 2. The header's biClrUsed is overwritten with the entry count that was written.
        /// </summary>
        private unsafe void CreatePalette(IBitmapImage bitmap, tagBITMAPINFOHEADER* bmHeader, tagRGBQUAD* pPalette) {
            if (DcPixelFormats.Format24bppRgb == bitmap.PixelFormat) {
                // For 24bpp input the palette is a 256-step grey ramp where entry i is (i, i, i),
                // so entry 128 is (128, 128, 128); the byte cast never truncates because i stops
                // at 255.
                bmHeader->biClrUsed = 0x100;
                uint entryIndex = 0;
                tagRGBQUAD* entry = pPalette;
                do {
                    byte level = (byte)entryIndex;
                    entry->rgbBlue = level;
                    entry->rgbGreen = level;
                    entry->rgbRed = level;
                    entry->rgbReserved = 0;
                    entryIndex++;
                    entry = entry + 1;
                }
                while (entryIndex < bmHeader->biClrUsed);
            } else {
                // Defaults to 256 entries and drops to 2 only for 1bpp indexed.
                bmHeader->biClrUsed = 0x100;
                if (bitmap.PixelFormat == DcPixelFormats.Format1bppIndexed) {
                    bmHeader->biClrUsed = 2;
                }
                uint entryIndex = 0;
                if (entryIndex < bmHeader->biClrUsed) {
                    // scaledLevel grows by 255 per entry and is divided by (count - 1), so entry
                    // i is i*255/(count-1). With 2 entries this gives 0 and 255; with 256 it gives
                    // 0, 1, ... 255.
                    uint scaledLevel = 0;
                    tagRGBQUAD* entry = pPalette;
                    do {
                        entry->rgbBlue = (byte)(scaledLevel / (bmHeader->biClrUsed - 1));
                        entry->rgbGreen = (byte)(scaledLevel / (bmHeader->biClrUsed - 1));
                        entry->rgbRed = (byte)(scaledLevel / (bmHeader->biClrUsed - 1));
                        entry->rgbReserved = 0;
                        entryIndex++;
                        scaledLevel += 0xff;
                        entry = entry + 1;
                    }
                    while (entryIndex < bmHeader->biClrUsed);
                }
            }
        }

        /// <summary>
        /// Only the disposing path destroys the engine; a call with false does nothing. The U1
        /// marshalling attribute keeps the bool parameter as a single byte.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                this.DestroyEngine();
            }
        }

        /// <summary>
        /// Suppressing finalisation after the explicit release keeps the engine from being released
        /// a second time by a finaliser.
        /// </summary>
        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
