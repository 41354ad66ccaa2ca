using System;
using System.Security.Cryptography;
using System.ComponentModel;
using Mivolix.DocumentCaptureCore.ImagingCore;
using System.Runtime.InteropServices;

namespace Mivolix.Imaging.Filter
{
    /// <summary>
    /// Class for get feature of abbyy ocr filter 
    /// </summary>
    public partial class OcrAbFilter : IImageFilter
    {
        /// <summary>
        /// Starts with no recognised text and no detected area, searching the whole page for MRZ
        /// type 0, so PropertyCount stays 0 until a run sets m_isProcessed.
        /// </summary>
        public OcrAbFilter()
        {
            m_text = string.Empty;
            m_rcDetect = DcRectangle.Empty;
            m_isProcessed = false;
            m_detectAllArea = true;
            m_targetRectangle = DcRectangleF.Empty;
            m_mrzType = 0;

        }


        #region IImageFilter Members

        /// <summary>
        /// Guid of OCR filter
        /// </summary>
        public virtual Guid Id
        {
            // A new Guid is built on every call, but the value never changes; MRZFilter returns
            // the same Guid, so both filters report one identity.
            get { return new Guid("5E7B1881-B2FE-49EF-9888-0FCEBED2A3D9"); }
        }

        /// <summary>
        /// Cancel current process
        /// </summary>
        public virtual void Cancel()
        {
        }

        /// <summary>
        /// Event of Process Change
        /// </summary>
        public virtual event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// Raises the FilterProcessChanged event
        /// </summary>
        protected virtual void raise_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Copying the event to a local first would keep a handler removed on another thread
            // from leaving a null delegate between the check and the call.
            if (null != this.ProgressChanged)
            {
                this.ProgressChanged(sender, e);
            }
        }
        /// <summary>
        /// Get properties of current filter
        /// </summary>
        /// <param name="index">Index of the property</param>
        /// <returns>The object indicates about the filter status</returns>
        public virtual IImageProperty GetProperty(int index)
        {
            // The index is ignored and a new snapshot is built from the current fields on each
            // call, with the text cut to at most 3000 characters.
            return new OCRProperty(m_text, m_rcDetect, 3000);
        }


        /// <summary>
        /// get number of properties of OCR filter
        /// </summary>
        public virtual int PropertyCount
        {
            get {
                // Callers see one property only after a run has set m_isProcessed; until then they
                // must not expect GetProperty to return results.
                if (!m_isProcessed)
                    return 0;
                return 1;
            }
        }



        /// <remarks>
        /// Can only be customized settings are properly treated if you change the key for each filter.
        /// </remarks>
        public virtual void SetFilterProperty(string key, object value)
        {
            // A value of the wrong type for a known key is dropped quietly and the old setting
            // kept; keys that match none of the names are ignored.
            try
            {
                if (key == Prop_DetectAllArea)
                {
                    // A null value for this key throws NullReferenceException when unboxed, which
                    // this catch does not handle.
                    m_detectAllArea = ((bool)value);
                }
                if (key == Prop_TargetArea)
                {
                    m_targetRectangle = (DcRectangleF)value;
                }
                if (key == Prop_MrzType)
                {
                    // Only a boxed int unboxes here; a boxed long or short throws
                    // InvalidCastException and is ignored.
                    m_mrzType = (int)value;
                }
            }
            catch (InvalidCastException)
            {
            }
        }

        #endregion

        /// <summary>
        /// These fields are public and not readonly, so reassigning one changes the key
        /// SetFilterProperty matches for every instance.
        /// </summary>
        public static String Prop_TargetArea = "TargetArea";
        public static String Prop_DetectAllArea = "DetectAllArea_Enabled";
        public static String Prop_MrzType = "MrzType";

        bool m_detectAllArea;
        DcRectangleF m_targetRectangle;
        int m_mrzType;
        string m_text;
        DcRectangle m_rcDetect;
        bool m_isProcessed;

        /// <summary>
        /// Detect all area
        /// </summary>
        public bool DetectAllArea
        {
            get { return this.m_detectAllArea; }
            set { this.m_detectAllArea = value; }
        }


        /// <summary>
        /// Targeted area
        /// </summary>
        public DcRectangleF TargetArea
        {
            get { return this.m_targetRectangle; }
            set { this.m_targetRectangle = value; }
        }


        /// <summary>
        /// MRZ Type
        /// </summary>
        public int MrzType
        {
            get { return this.m_mrzType; }
            set { this.m_mrzType = value; }
        }
    }
}
