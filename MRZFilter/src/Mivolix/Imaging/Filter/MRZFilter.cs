using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace Mivolix.Imaging.Filter
{
    /// <summary>
    /// Class for MRZ filter.
    /// </summary>
    public class MRZFilter : IImageFilter, IDisposable
    {
        IImageFilter m_ydOcrEngine;
        OcrAbFilter m_ocrAbFilter;

        /// <summary>
        /// Progress from the inner filter is raised again by this filter, with the original sender
        /// kept, so subscribers see the inner filter as the source.
        /// </summary>
        private void InternalProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            raise_ProgressChanged(sender, e);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public MRZFilter()
        {
            m_ocrAbFilter = new OcrAbFilter();
            // Without this subscription, progress from the wrapped filter would never reach
            // callers of MRZFilter.
            m_ocrAbFilter.ProgressChanged += new ProgressChangedEventHandler(InternalProgressChanged);
            m_ydOcrEngine = null;
        }

        #region Dispose

        private void internalDispose()
        {
            // Each field is disposed only when its object implements IDisposable; afterwards both
            // are set to null, so any later call on this filter throws NullReferenceException.
            if (m_ocrAbFilter as IDisposable != null)
                ((IDisposable)m_ocrAbFilter).Dispose();

            if (m_ydOcrEngine as IDisposable != null)
                ((IDisposable)m_ydOcrEngine).Dispose();

            if (m_ocrAbFilter != null)
                m_ocrAbFilter = null;
            if (m_ydOcrEngine != null)
                m_ydOcrEngine = null;
        }

        /// <summary>
        /// Function for process from the inheritance source
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // With no finalizer in this class, the false path does nothing; managed fields are
            // released only through Dispose().
            if (disposing)
            {
                internalDispose();
            }
        }

        /// <summary>
        /// Class destructor
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // for prevent to call finalize
            GC.SuppressFinalize(this);
        }

        #endregion

        #region IImageFilter Members

        /// <summary>
        /// ProcessImage
        /// </summary>
        /// <param name="bmp">Image that set will be processed</param>
        public virtual void ProcessImage(IBitmapImage bmp)
        {
            // All work goes to the wrapped filter; m_ydOcrEngine is never set to anything but null
            // here.
            m_ocrAbFilter.ProcessImage(bmp);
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
            if (null != this.ProgressChanged)
            {
                this.ProgressChanged(sender, e);
            }
        }

        /// <summary>
        /// Get the filter properties.
        /// </summary>
        /// <param name="index">Index of the property</param>
        /// <returns>The object indicates about the filter status</returns>
        public virtual IImageProperty GetProperty(int index)
        {
            return m_ocrAbFilter.GetProperty(index);
        }


        /// <summary>
        /// Set the filter properties.
        /// </summary>
        public virtual void SetFilterProperty(string key, object value)
        {
            m_ocrAbFilter.SetFilterProperty(key, value);
        }



        /// <summary>
        /// get number of properties of MRZ filter 
        /// </summary>
        public virtual int PropertyCount
        {
            get { return m_ocrAbFilter.PropertyCount; }
        }




        /// <summary>
        /// Guid of OCR filter
        /// </summary>
        public virtual Guid Id
        {
            get { return new Guid("5E7B1881-B2FE-49EF-9888-0FCEBED2A3D9"); }
        }

        /// <summary>
        /// Get OcrAbFilter object
        /// </summary>
        /// <returns>OcrAbFilter object</returns>
        public IImageFilter GetRawFilter()
        {
            // The wrapped filter is returned itself, so settings changed through it also change
            // what this filter reports.
            return m_ocrAbFilter;
        }
        #endregion



    }

}
