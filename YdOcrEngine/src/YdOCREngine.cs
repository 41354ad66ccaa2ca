/*
 * Wraps an external OCR engine as an image filter. The constructor refuses to create an instance
 * unless a registry entry points to an installed Ocrsys.dll whose version has a major part above
 * 1. Callers then configure it through SetFilterProperty or TargetArea. Recognised text is held in
 * m_text and exposed through GetData("Text") and, when present, as one YdOCRProperty from
 * GetProperty. Language codes become a per-instance engine mode, while the text length limit is
 * static and shared. CreatePalette builds grey palettes for 1bpp and 8bpp bitmaps, and Dispose or
 * di release the engine through DestroyEngine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mivolix.Imaging.Filter;
using Mivolix.DocumentCaptureCore.ImagingCore;
using Microsoft.Win32;
using System.ComponentModel;

namespace Mivolix.DocumentCapture.Engine
{
    public partial class YdOCREngine : IDisposable, IImageFilter
    {
        /// <summary>
        /// The lock object and reference count are shared by all instances, like the limit below.
        /// </summary>
        static object m_lockObject = new object();
        static int m_refCount = 0;
        /// <summary>
        /// This is the default limit passed to each YdOCRProperty. Setting MaxTextLength through
        /// SetFilterProperty overwrites it for every instance at once.
        /// </summary>
        static int m_nMaxLength = 255;

        static bool g_initialized = false;

        /// <summary>
        /// SetFilterProperty compares keys to these strings by value. They are public and not
        /// readonly, so reassigning one changes which key its branch accepts.
        /// </summary>
        public static string Prop_TargetArea = "TargetArea";
        public static string Prop_Language = "Language";
        public static string MaxTextLength = "MaxTextLength";

        /// <summary>
        /// PropertyCount reports a property only when this is true and m_text is non-empty.
        /// </summary>
        private bool m_hasText = false;
        private List<YdOCRProperty> m_propertyList = null;

        /// <summary>
        /// This is the native engine handle. It is zero after construction, so constructing does
        /// not start the engine.
        /// </summary>
        private IntPtr m_hEngine;
        private string m_text = null;
        private Mivolix.DocumentCaptureCore.ImagingCore.DcRectangle m_rcDetect;

        bool m_isInitialized = false;
        /// <summary>
        /// This is the engine language mode. The default of 258 is the same value a Language
        /// setting of 256 produces in SetFilterProperty.
        /// </summary>
        int m_langMode = 258;

        /// <summary>
        /// TargetArea and the TargetArea key of SetFilterProperty both read and write this region.
        /// </summary>
        DcRectangleF m_targetRectangle = new DcRectangleF(0, 0, 30, 30);

        public YdOCREngine()
        {
            m_hEngine = System.IntPtr.Zero;
            m_text = null;

            m_propertyList = new List<YdOCRProperty>();
            m_langMode = 258;

            m_isInitialized = false;

            // Each check below throws NotSupportedException. An instance exists only if the key
            // exists, InstallPath names a folder containing Ocrsys.dll, and VerNum parses with a
            // major part above 1.
            RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MIVOLIX\MIVOLIX Scan OCR");
            if (key == null)
            {
                throw new NotSupportedException();
            }
            // If InstallPath is absent, data is null and Path.Combine throws ArgumentNullException
            // instead of NotSupportedException.
            string data = key.GetValue("InstallPath") as string;
            if (!File.Exists(Path.Combine(data, "Ocrsys.dll")))
            {
                throw new NotSupportedException();
            }

            // VerNum must parse as a Version string, so "1.9" is rejected below while "2.0"
            // passes. If the value is missing, the Version constructor throws
            // ArgumentNullException.
            Version version = new Version((key.GetValue("VerNum") as string));
            if (version.Major <= 1)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Only the exact, case-sensitive keyword "Text" returns data, and m_text may still be null
        /// if no text was stored.
        /// </summary>
        public object GetData(string keyword)
        {
            //return the text from filter
            if (keyword == "Text")
            {
                return m_text;
            }
            return null;
        }

        private void di()
        {
            // This releases the engine the same way Dispose(true) does.
            DestroyEngine();

        }


        #region IImageFilter メンバ
        public virtual System.Guid Id
        {
            get
            {
                // The GUID is fixed, so every instance reports the same filter identity.
                return new System.Guid("F4024F93-00B8-42F0-A58B-BD3327F10B56");
            }
        }

        /// <summary>
        /// This does nothing, so cancellation requests have no effect on this filter.
        /// </summary>
        public virtual void Cancel()
        {
        }

        public virtual event System.ComponentModel.ProgressChangedEventHandler ProgressChanged;

        protected virtual void raise_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // Copying the handler to a local first matters if another thread removes it after the
            // null check. The call then uses the copy and does not throw NullReferenceException.
            System.ComponentModel.ProgressChangedEventHandler handler = ProgressChanged;
            if (handler != null)
            {
                handler.Invoke(sender, e);
            }
        }

        public virtual IImageProperty GetProperty(int index)
        {
            // The index is not checked, and any value returns a new property built from the
            // current text, detected rectangle and shared length limit. Callers should check
            // PropertyCount first.
            return new YdOCRProperty(m_text, m_rcDetect, m_nMaxLength);
        }

        public virtual int PropertyCount
        {
            get
            {
                // Short-circuit evaluation keeps m_text from being dereferenced when m_hasText is
                // false.
                if (m_hasText && m_text.Length > 0)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }

            }
        }

        public virtual void SetFilterProperty(string key, object value)
        {
            try
            {
                // The value is unboxed as int. A value of another type throws
                // InvalidCastException, which is swallowed below and leaves the setting as before.
                // A null value throws NullReferenceException, which is not caught.
                if (Prop_Language == key)
                {
                    // Codes 256 to 5120, in steps of 256, map to the code plus 2, so 1024 gives
                    // 1026. Codes 1 and 16 both give 273, and 32, 48 and 64 give the code plus
                    // 257. Any unlisted code leaves m_langMode unchanged.
                    switch ((int)value)
                    {
                        case 1:
                        case 16:
                            {
                                m_langMode = 273;
                                break;
                            }
                        case 32:
                            {
                                m_langMode = 289;
                                break;
                            }
                        case 48:
                            {
                                m_langMode = 305;
                                break;
                            }
                        case 64:
                            {
                                m_langMode = 321;
                                break;
                            }
                        case 256:
                            {
                                m_langMode = 258;
                                break;
                            }
                        case 512:
                            {
                                m_langMode = 514;
                                break;
                            }
                        case 768:
                            {
                                m_langMode = 770;
                                break;
                            }
                        case 1024:
                            {
                                m_langMode = 1026;
                                break;
                            }
                        case 1280:
                            {
                                m_langMode = 1282;
                                break;
                            }
                        case 1536:
                            {
                                m_langMode = 1538;
                                break;
                            }
                        case 1792:
                            {
                                m_langMode = 1794;
                                break;
                            }
                        case 2048:
                            {
                                m_langMode = 2050;
                                break;
                            }
                        case 2304:
                            {
                                m_langMode = 2306;
                                break;
                            }
                        case 2560:
                            {
                                m_langMode = 2562;
                                break;
                            }
                        case 2816:
                            {
                                m_langMode = 2818;
                                break;
                            }
                        case 3072:
                            {
                                m_langMode = 3074;
                                break;
                            }
                        case 3328:
                            {
                                m_langMode = 3330;
                                break;
                            }
                        case 3584:
                            {
                                m_langMode = 3586;
                                break;
                            }
                        case 3840:
                            {
                                m_langMode = 3842;
                                break;
                            }
                        case 4096:
                            {
                                m_langMode = 4098;
                                break;
                            }
                        case 4352:
                            {
                                m_langMode = 4354;
                                break;
                            }
                        case 4608:
                            {
                                m_langMode = 4610;
                                break;
                            }
                        case 4864:
                            {
                                m_langMode = 4866;
                                break;
                            }
                        case 5120:
                            {
                                m_langMode = 5122;
                                break;
                            }
                    }
                }
                // Each key is checked independently, so an unknown key is ignored without error.
                if (Prop_TargetArea == key)
                {
                    m_targetRectangle = (DcRectangleF)value;
                }
                if (MaxTextLength == key)
                {
                    // This writes the static field, so the new limit also applies to properties
                    // returned by other instances.
                    m_nMaxLength = (int)value;
                }
            }
            catch (InvalidCastException)
            {
            }
        }
        #endregion
        #region IYdOCREngine メンバ

        public DcRectangleF TargetArea
        {
            get
            {
                return m_targetRectangle;
            }
            set
            {
                m_targetRectangle = value;
            }
        }

        #endregion

        private unsafe void SetLangMode(PRMINFO_t* prm)
        {
        }
        /// <summary>
        /// This function is for Bitmap 1bpp/8bpp only( as OCRSYS only support these format)
        /// For other bitmap foramt, convert to 8bpp gray bitmap first.
        /// </summary>
        /// <param name="bitmap">BitmapImage</param>
        private unsafe void CreatePalette(IBitmapImage bitmap, tagBITMAPINFOHEADER* bmHeader, tagRGBQUAD* pPalette)
        {
            // initialize the color palette
            if (DcPixelFormats.Format8bppIndexed == bitmap.PixelFormat)
            {
                // For Format8bppIndexed, entry j is the grey level j, an identity palette.
                bmHeader->biClrUsed = 256;
                // biClrUsed is 256 here, so j runs from 0 to 255 and the byte cast loses nothing.
                for (uint j = 0; j < bmHeader->biClrUsed; j++)
                {
                    byte value = (byte)j;
                    (pPalette + j)->rgbRed = value;
                    (pPalette + j)->rgbGreen = value;
                    (pPalette + j)->rgbBlue = value;
                    (pPalette + j)->rgbReserved = 0;
                }

            }
            else
            {
                // Any format other than Format1bppIndexed gets 256 entries here.
                bmHeader->biClrUsed = 256;
                // No bound is checked, so pPalette must point to room for biClrUsed entries, up to
                // 256.
                if (DcPixelFormats.Format1bppIndexed == bitmap.PixelFormat)
                {
                    bmHeader->biClrUsed = 2;
                }
                // The entries form an even ramp from black to white. With 2 entries, j*255/1 gives
                // 0 and 255. With 256 entries, j*255/255 gives j, the same as the 8bpp branch.
                for (uint j = 0; j < bmHeader->biClrUsed; j++)
                {
                    (pPalette + j)->rgbRed = (byte)(j * 255 / (bmHeader->biClrUsed - 1));
                    (pPalette + j)->rgbGreen = (byte)(j * 255 / (bmHeader->biClrUsed - 1));
                    (pPalette + j)->rgbBlue = (byte)(j * 255 / (bmHeader->biClrUsed - 1));
                    (pPalette + j)->rgbReserved = 0;
                }
            }
        }
        #region IDisposable メンバ
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the disposing path releases the engine, and a call with disposing false
                // does nothing.
                DestroyEngine();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Finalization is suppressed after the engine has been released.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
