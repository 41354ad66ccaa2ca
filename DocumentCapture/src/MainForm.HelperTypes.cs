/*
 * Holds the main form's helper types. BusyLock is a disposable scope that sets the form's
 * isProcessingImage flag while it lives. Three IImageTransform classes cast the incoming image to
 * Bitmap and pass it to TransformFilter for auto-rotation, auto-deskew or deskew by a fixed angle.
 * ProgressReporter forwards undo progress scaled down to a quarter and sends 100 on disposal.
 * CustomRenderer stretches a resource image behind the job combo box while the job toolbar is
 * visible.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Mivolix.ImageFilter;
using Mivolix.ImagingService;
using Mivolix.Imaging;
using Mivolix.Imaging.Filter;
using Mivolix.ImageConverter;
using Mivolix.ZipHelper;
using Mivolix.AppDataParser;
using DocGearTwain;
using ScanSettingForWia;
using MivolixCommonDialog;
using Mivolix.ImageCaptureForWia;
using ImageCaptureForTwain;
using ActionIF;
using ActionSettingIF;
using ActionSettingIF2;
using Mivolix.ActionEngine;
using DocumentCapture.Resources;
using System.ComponentModel;
using DocumentCapture.Job;
using Mivolix.ScandAPI;

namespace DocumentCapture
{
	/// <summary>
	/// DocumentCaptureでメインの画面(フォーム)
	/// </summary>
	public partial class MainForm : Form, ICanvasInfo, IRecognitionResultWindow, IJobToolState
    {
        /// <summary>
        /// 読み/書きのロックをかけます。
        /// </summary>
        internal class BusyLock : IDisposable
        {
            MainForm mainForm;
            /// <summary>
            /// Sets the flag as soon as it is built, so create it in a using statement; disposal
            /// clears the flag again.
            /// </summary>
            public BusyLock(MainForm form)
            {
                mainForm = form;
                mainForm.isProcessingImage = true;
            }

            /// <summary>
            /// Clears the flag unconditionally, not restoring any earlier value.
            /// </summary>
            public void Dispose()
            {
                if (mainForm != null)
                {
                    mainForm.isProcessingImage = false;
                }
            }
        }

        internal class AutoRotateTransform : IImageTransform
        {
            public AutoRotateTransform()
            {
            }

            public Image DoCommand(Image img)
            {
                // The cast throws if the image is not a Bitmap.
                Bitmap retImage = new TransformFilter().AutoRotateImage((Bitmap)img);
                return retImage;
            }

            public event EventHandler RequestMemory;
        }



        internal class AutDeskewTransform : IImageTransform
        {
            public AutDeskewTransform()
            {
            }

            public Image DoCommand(Image img)
            {
                Bitmap retImage = new TransformFilter().AutoDeskewImage((Bitmap)img);
                return retImage;
            }

            public event EventHandler RequestMemory;
        }


        internal class ManualDeskewTransform : IImageTransform
        {
            int angle;

            public ManualDeskewTransform(int angle)
            {
                this.angle = angle;
            }

            public Image DoCommand(Image img)
            {
                // The stored angle is negated before being passed to DeSkewImage.
                Bitmap retImage = new TransformFilter().DeSkewImage((Bitmap)img, -angle);
                return retImage;
            }

            public event EventHandler RequestMemory;
        }

        private delegate DialogResult ShowConfirmationDelegate(IWin32Window window, IImageFilterSetting setting, IImageDatabase databse,
			bool isSeparator);

        private class ProgressReporter : IDisposable
        {
            ProgressChangedEventHandler handler;

            public ProgressReporter(ProgressChangedEventHandler handler)
            {
				   this.handler = handler;
            }

            /// <summary>
            /// Integer division maps undo progress into 0-25, for example 80 becomes 20 and 3
            /// becomes 0.
            /// </summary>
            public void ReportUndoProgress(object sender, ProgressChangedEventArgs e)
            {
                if (handler != null)
                {
                    handler(sender, new ProgressChangedEventArgs(e.ProgressPercentage / 4, e.UserState));
                }
            }

            /// <summary>
            /// Reports completion with percentage 100 and user state "done", so disposing reports
            /// finished even after partial progress.
            /// </summary>
            public void Dispose()
            {
                if (handler != null)
                {
					handler(this, new ProgressChangedEventArgs(100, "done"));
				}
            }
        }
    }

    public class CustomRenderer : ToolStripProfessionalRenderer
    {
        IJobToolState jobToolbarState;
		public CustomRenderer(IJobToolState state) 
        {
            jobToolbarState = state;
		}

        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            base.OnRenderToolStripBackground(e);
            // Paints the image only when the job toolbar state reports it visible; otherwise just
            // the base background is drawn.
            if (jobToolbarState.ToolbarVisible)
            {
                // Nearest-neighbour sampling keeps the stretched image's pixels hard-edged instead
                // of blurring them.
                e.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                // The default area starts at x 20 and is 300 wide, with the height trimmed by 3
                // pixels from y 1.
                Rectangle rect = new Rectangle(20, 1, 300, e.ToolStrip.Height - 3);
                if (e.ToolStrip.Items.ContainsKey("toolStripJobComboBox"))
                {
                    Rectangle rectBase = e.ToolStrip.Items["toolStripJobComboBox"].Bounds;
                    // The area widens by 20 pixels on each side of the combo box, for example Left
                    // 100 and Width 150 give X 80 and Width 190.
                    rect.X = rectBase.Left - 20;
                    rect.Width = rectBase.Width + 40;
                }
                // The whole source image is used and scaled to fit the target rectangle.
                Rectangle bgRect = new Rectangle(new Point(0, 0), Properties.Resources.btn_dd.Size);
                e.Graphics.DrawImage(Properties.Resources.btn_dd, rect, bgRect, GraphicsUnit.Pixel);
            }
        }
    }
}
