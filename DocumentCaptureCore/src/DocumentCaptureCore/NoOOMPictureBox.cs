/*
 * A PictureBox that catches and discards any exception its base painting throws, so the exception
 * never leaves OnPaint.
 */
using System.Windows.Forms;

namespace DocumentCaptureCore
{
    public class NoOOMPictureBox : PictureBox
    {      
        public NoOOMPictureBox()
        {
            InitializeComponent();
        }

        protected override void OnPaint(PaintEventArgs pe)
        {

            // Every exception type is caught here, and none is logged or rethrown.
            try
            {
                base.OnPaint(pe);
            }
            catch
            {
                
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The container is disposed only on an explicit Dispose call, not during finalization.
            if (disposing && (components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region コード
        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
