/*
 * Prints a queue of image and PDF files to a named printer through System.Drawing.Printing, and
 * saves its settings as XML. Callers queue files with AddFile and then call DoAction, which may
 * first show a confirmation dialog loaded by reflection, checks that the printer is installed,
 * applies the stored DEVMODE bytes and the copy count, builds one renderer per file and starts
 * PrintDocument.Print. Each PrintPage callback draws the current page of the renderer at
 * printedIndex, then moves on to the next page of that file or to the next file. Drawing first
 * tries a direct GDI+ call, and on OutOfMemoryException falls back to ImageRenderer, which can
 * scale and draw a bitmap one scan line at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing.Printing;
using System.ComponentModel;
using System.Xml.Serialization;
using System.IO;
using System.Xml.Schema;
using System.Xml;
using System.Diagnostics;
using Mivolix.IO.Imaging;
using Mivolix.DocumentCaptureCore.ImagingCore;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Threading;
using System.Globalization;

namespace Mivolix.Action.Print
{
	/// <summary>
	/// The root element name is the same one ReadXml passes to SerializationUtility.ParseTree as
	/// the element that ends parsing.
	/// </summary>
	[XmlRoot("PrintAction")]
	public class PrintActionImpl : IXmlSerializable, IAction
	{
		/// <summary>
		/// Defaults are one copy and a new random Id; ReadXml replaces both when those elements are
		/// present.
		/// </summary>
		public PrintActionImpl()
		{
			Copies = 1;
			Id = Guid.NewGuid();
		}
		
		/// <summary>
		/// Wraps one source file that may hold several pages: GetImage returns the current page,
		/// and NextImage advances and returns false when the file has no further page, which is how
		/// pd_PrintPage knows to move to the next file.
		/// </summary>
		private interface IRenderImageInfo
		{
			Bitmap GetImage();
			bool NextImage();
			string FileName { get; }
			bool HasMultiPage { get; }
		}
		
		/// <summary>
		/// Copies are clamped to 1..1000 in DoAction and SetParameter, so the cast to short in
		/// DoAction cannot overflow.
		/// </summary>
		private const int MaxCopies = 1000;

		// Value of DialogResult.OK
		private const int DialogResultOk = 1;

		/// <summary>
		/// renderFiles is rebuilt from sendFiles on every DoAction, while sendFiles only grows
		/// through AddFile and is never cleared here.
		/// </summary>
		private List<IRenderImageInfo> renderFiles = new List<IRenderImageInfo>();
		private List<IFileInfo> sendFiles = new List<IFileInfo>();
		private PrintDocument printDocument = new PrintDocument();

		/// <summary>
		/// Index into renderFiles of the file now printing; DoAction resets it to 0 before Print,
		/// and pd_PrintPage advances it.
		/// </summary>
		private int printedIndex;
		/// <summary>
		/// Set by Cancel or by a failed page, and checked at the end of every page.
		/// </summary>
		private bool shouldCancel;

		#region Members

		//ConfirmationScreen
		private bool _ShowConfirmationScreen;
		public bool ShowConfirmationScreen
		{
			get { return _ShowConfirmationScreen; }
			set { _ShowConfirmationScreen = value; }
		}

		//DEVMODE
		private byte[] _DeviceRawData;
		public byte[] DeviceRawData
		{
			get { return _DeviceRawData; }
			set { _DeviceRawData = value; }
		}

		//Number of copies
		private int _Copies;
		public int Copies
		{
			get { return _Copies; }
			set { _Copies = value; }
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Called by PrintDocument once per output page. If the current file is missing on disk
		/// nothing is drawn, but the finally block still moves on, so that file yields a blank
		/// page.
		/// </summary>
		private void pd_PrintPage(object sender, PrintPageEventArgs e)
		{
			string strLog = string.Empty;
			string strFileName = string.Empty;
			try
			{
				if (printedIndex >= 0 &&
					printedIndex < renderFiles.Count &&
					File.Exists(renderFiles[printedIndex].FileName))
				{
					strFileName = Path.GetFileName(renderFiles[printedIndex].FileName);
					using (Bitmap bmp = renderFiles[printedIndex].GetImage())
					{
						// The offset is subtracted below, so a small overhang is shifted left or
						// up and split between both edges.
						PointF offset = GetPageOffset(e.Graphics, bmp);
						bool renderSuccess = false;
						try
						{
							RenderImage(
								e.Graphics, bmp, new PointF(-offset.X, -offset.Y));
							renderSuccess = true;
						}
						catch (OutOfMemoryException)
						{
						}

						// Fallback size in printer pixels: a 2480 px wide bitmap at 300 dpi on 600
						// DpiX graphics gives 600*2480/300 = 4960 px.
						if (!renderSuccess)
						{
							GraphicsUnit prevUnit = e.Graphics.PageUnit;
							try
							{
								int nWidth = (int)System.Math.Ceiling(
									e.Graphics.DpiX * bmp.Width / bmp.HorizontalResolution);
								int nHeight = (int)System.Math.Ceiling(
									e.Graphics.DpiY * bmp.Height / bmp.VerticalResolution);
								// Pixel units make the rectangle mean device pixels; the finally
								// block restores the unit so later pages and callers see the
								// original one.
								e.Graphics.PageUnit = GraphicsUnit.Pixel;

								ImageRenderer.DrawImage(
									e.Graphics, bmp,
									new Rectangle(
										(int)(-offset.X), (int)(-offset.Y),
										nWidth, nHeight));
							}
							finally
							{
								e.Graphics.PageUnit = prevUnit;
							}
						}
					}
				}
			}
			catch (Exception except)
			{
				// Any failure sets shouldCancel so the finally block ends the job, then rethrows
				// with the file name appended to the message.
				Debug.WriteLine("Cannot print page... : " + strFileName);

				shouldCancel = true;
				throw new ActionException(PrintAction.Properties.Resources.Message_Error_CannotPrintFile + Environment.NewLine + strFileName, except);
			}
			finally
			{
				// Runs after both success and failure. A multi-page file keeps the same index
				// while NextImage returns true: for a 3-page TIFF, index stays after pages 1 and 2
				// and advances after page 3.
				if (printedIndex < renderFiles.Count && !renderFiles[printedIndex].NextImage())
				{
					printedIndex++;
				}
				e.HasMorePages = printedIndex < renderFiles.Count;
				// A Cancel call from elsewhere therefore takes effect at the next page boundary,
				// not mid-page.
				if (shouldCancel)
				{
					e.HasMorePages = false;
				}
				e.Cancel = shouldCancel;
			}
		}

		/// <summary>
		/// Centres the bitmap when it overhangs the printable area only slightly. With a visible
		/// width of 4800 px and a bitmap of 4960 px at DpiX 600, (160 / 600) * 2.54 is about 0.68,
		/// below 2, so offset.X is 80. A larger overhang leaves the offset at 0, and the image is
		/// drawn from the top-left corner and clipped.
		/// </summary>
		private static PointF GetPageOffset(Graphics g, Bitmap bmp)
		{
			PointF offset = new PointF(0.0f, 0.0f);
			GraphicsUnit prevUnit = g.PageUnit;
			// Pixel units make VisibleClipBounds and the bitmap size comparable in device pixels;
			// the old unit is put back before returning.
			g.PageUnit = GraphicsUnit.Pixel;

			float nWidth = g.VisibleClipBounds.Width;
			float nHeight = g.VisibleClipBounds.Height;
			float bmpWidth = (float)g.DpiX * bmp.Width / bmp.HorizontalResolution;
			if (bmpWidth > nWidth)
			{
				float excessSpaceAsInch = (bmpWidth - nWidth) / g.DpiX * 2.54f;
				if (excessSpaceAsInch < 2)
				{
					offset.X = (bmpWidth - nWidth) / 2.0f;
				}
			}

			Debug.WriteLine(bmpWidth);
			Debug.WriteLine(nWidth);
			float bmpHeight = (float)g.DpiY * bmp.Height / bmp.VerticalResolution;
			Debug.WriteLine(bmpHeight);
			Debug.WriteLine(nHeight);
			if (bmpHeight > nHeight)
			{
				float excessSpaceAsInch = (bmpHeight - nHeight) / (float)g.DpiX * 2.54f;
				if (excessSpaceAsInch < 2)
				{
					offset.Y = (bmpHeight - nHeight) / 2.0f;
				}
			}

			g.PageUnit = prevUnit;

			return offset;
		}

		/// <summary>
		/// Draws the bitmap at its own resolution in pixel units, then reports progress. Progress
		/// is only raised when the direct draw succeeds, because an OutOfMemoryException leaves
		/// before the event.
		/// </summary>
		private void RenderImage(Graphics g, Bitmap bmp, PointF offset)
		{
			GraphicsUnit prevUnit = g.PageUnit;
			try
			{
				g.PageUnit = GraphicsUnit.Pixel;
				g.DrawImage(bmp, offset);
			}
			finally
			{
				g.PageUnit = prevUnit;
			}

			if ((m_ProgressChanged != null))
			{
				// Percentage of files started: the second of four files (printedIndex 1) reports
				// 25.
				m_ProgressChanged.Invoke(
					this,
					new ProgressChangedEventArgs(printedIndex * 100 / renderFiles.Count, string.Empty));
			}
		}

		/// <summary>
		/// Exact, case-sensitive match against the installed printer names; a null or unknown Name
		/// throws, so nothing is sent.
		/// </summary>
		private void ValidatePrinter()
		{
			bool blnValidPrinter = false;
			PrinterSettings.StringCollection allPrinters = PrinterSettings.InstalledPrinters;
			foreach (string printer in allPrinters)
			{
				if (printer == Name)
				{
					blnValidPrinter = true;
					break;
				}
			}
			if (!blnValidPrinter)
			{
				throw new ActionException(PrintAction.Properties.Resources.Message_Error_CannotFindPrinter);
			}
		}

		/// <summary>
		/// Loads PrintActionUI.dll from this assembly's folder, creates
		/// PrintActionUI.PrintCountForm, sets TopMost, Copies and PrinterName and shows it modally.
		/// OK copies the edited count back into Copies; any other result throws, so DoAction stops
		/// before Print. If the DLL or type cannot be loaded or shown, the listed exceptions are
		/// swallowed and printing proceeds without confirmation.
		/// </summary>
		private void ShowPrintConfirmation()
		{
			string assemblyFileName = Assembly.GetAssembly(typeof(PrintActionImpl)).Location;
			string folder = Path.GetDirectoryName(assemblyFileName);
			string confirmationScreen = Path.Combine(folder, "PrintActionUI.dll");
			try
			{
				Assembly uiAssembly = Assembly.LoadFrom(confirmationScreen);
				Type formType = uiAssembly.GetType("PrintActionUI.PrintCountForm");

				if (formType != null)
				{
					object form = Activator.CreateInstance(formType);
					if (form == null)
					{
						return;
					}

					PropertyInfo topmost = formType.GetProperty("TopMost");
					topmost.SetValue(form, true, null);

					// Only the parameterless ShowDialog overload is used; its DialogResult result
					// is unboxed to int, since that enum's underlying type is int.
					MethodInfo methodInfo = formType.GetMethod("ShowDialog", new Type[0]);

					if (methodInfo == null)
					{
						return;
					}

					PropertyInfo copiesInfo = formType.GetProperty("Copies");
					copiesInfo.SetValue(form, Copies, null);

					PropertyInfo printerInfo = formType.GetProperty("PrinterName");
					printerInfo.SetValue(form, Name, null);

					int result = (int)methodInfo.Invoke(form, null);

					if (result == DialogResultOk)
					{
						Copies = (int)copiesInfo.GetValue(form, null);
					}
					else
					{
						throw new ActionException(PrintAction.Properties.Resources.Message_Error_Cancelled);
					}
				}
			}
			catch (IOException)
			{ }
			catch (SecurityException)
			{ }
			catch (TargetInvocationException)
			{ }
			catch (MissingMethodException)
			{ }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Queued files stay queued after DoAction, so a later DoAction prints them again, and a
		/// file added twice prints twice.
		/// </summary>
		public void AddFile(IFileInfo fileInfo)
		{
			sendFiles.Add(fileInfo);
		}

		/// <summary>
		/// The confirmation runs first so copies chosen in the dialog are clamped and applied
		/// below. shouldCancel is reset after the dialog, and the handler is removed before it is
		/// added, so repeated calls attach it only once.
		/// </summary>
		public void DoAction()
		{
			try
			{
				if (ShowConfirmationScreen) ShowPrintConfirmation();
				shouldCancel = false;

				Debug.WriteLine("Print with: " + Name);

				ValidatePrinter();
				printDocument.PrintPage -= new PrintPageEventHandler(pd_PrintPage);
				printDocument.PrintPage += new PrintPageEventHandler(pd_PrintPage);
				printDocument.PrinterSettings.PrinterName = Name;
				printDocument.DocumentName = Name;
				renderFiles.Clear();

				// SetHdevmode takes a global memory handle, so the stored bytes are copied into a
				// locked HGLOBAL block, which is freed after SetHdevmode returns. This happens
				// after PrinterName is set, so the settings apply to that printer.
				if (DeviceRawData != null && DeviceRawData.Length > 0)
				{
					IntPtr hDevMode = Marshal.AllocHGlobal(DeviceRawData.Length);
					if (hDevMode != IntPtr.Zero)
					{
						IntPtr devMode = UnsafeNativeMethods.GlobalLock(hDevMode);
						Marshal.Copy(DeviceRawData, 0, devMode, DeviceRawData.Length);
						UnsafeNativeMethods.GlobalUnlock(hDevMode);
						printDocument.PrinterSettings.SetHdevmode(hDevMode);
						Marshal.FreeHGlobal(hDevMode);
					}
				}

				foreach (var file in sendFiles)
				{
					renderFiles.Add(CreateRenderer(file.FileName));
				}

				// Set after the DEVMODE, so this copy count overrides any count stored in it: 0
				// becomes 1 and 5000 becomes 1000.
				printDocument.PrinterSettings.Copies = (short)System.Math.Max(1, System.Math.Min(MaxCopies, Copies));
				printedIndex = 0;
				// Print raises PrintPage until HasMorePages is false. With no queued files, the
				// first callback draws nothing and sets HasMorePages false, so one blank page is
				// produced.
				printDocument.Print();
			}
			catch (ArgumentException e)
			{
				// Only these two exception types are wrapped; others propagate unchanged.
				throw new ActionException(PrintAction.Properties.Resources.Message_Error_CannotPrint, e);
			}
			catch (InvalidPrinterException e)
			{
				throw new ActionException(PrintAction.Properties.Resources.Message_Error_CannotPrint, e);
			}
		}

		/// <summary>
		/// Decodes the PDF lazily on the first GetImage; read errors are swallowed, leaving
		/// PageCount to decide what happens next. Only one decoded page is held at a time: the
		/// previous one is disposed before the next is fetched.
		/// </summary>
		private class PDFRenderImageInfo : IRenderImageInfo
		{
			#region Members
			private PDFDecoder decoder = new PDFDecoder();
			private bool isImageInit = false;
			private IPdfPage pdfPage = null;
			private int currentIndex;
			
			public string FileName { get; protected set; }
			public bool HasMultiPage { get; protected set; }
			#endregion
			
			public PDFRenderImageInfo(string fileName)
			{
				FileName = fileName;
				HasMultiPage = false;
				currentIndex = 0;
			}
			
			public Bitmap GetImage()
			{
				if (!isImageInit)
				{
					try
					{
						decoder.ReadFile(FileName);
					}
					catch (Exception)
					{ }
					HasMultiPage = decoder.PageCount > 1;
					currentIndex = 0;
					isImageInit = true;
				}
				if (pdfPage != null)
				{
					((IDisposable)pdfPage).Dispose();
				}
				pdfPage = decoder.GetImage(currentIndex);
				return DcBitmapFactory.ToDrawingBitmap(pdfPage.Bitmap);
			}
			
			/// <summary>
			/// For a 3-page PDF, successive calls return true, true, false; a single-page file
			/// returns false at once.
			/// </summary>
			public bool NextImage()
			{
				if (HasMultiPage)
				{
					currentIndex++;
					return currentIndex < decoder.PageCount;
				}
				return false;
			}
		}
		
		/// <summary>
		/// The extension is compared in lower case, so ".PDF" also selects the PDF renderer; every
		/// other extension is opened as a GDI+ image.
		/// </summary>
		private IRenderImageInfo CreateRenderer(string fileName)
		{
			if (Path.GetExtension(fileName).ToLower() == ".pdf")
			{
				return new PDFRenderImageInfo(fileName);
			}
			else
			{
				return new RenderImageInfo(fileName);
			}
		}
		
		/// <summary>
		/// Reopens the file on each GetImage and returns a new Bitmap that the caller disposes. The
		/// frame count is read once, on the first call, from the first frame dimension.
		/// </summary>
		private class RenderImageInfo : IRenderImageInfo
		{
			public RenderImageInfo(string fileName)
			{
				FileName = fileName;
				HasMultiPage = false;
				currentIndex = 0;
				frameCount = 0;
			}
			
			public Bitmap GetImage()
			{
				Bitmap bmp = new Bitmap(FileName);
				if (!isImageInit)
				{
					FrameDimension dimension = new FrameDimension(bmp.FrameDimensionsList[0]);
					HasMultiPage = bmp.GetFrameCount(dimension) > 1;
					currentIndex = 0;
					frameCount = bmp.GetFrameCount(dimension);
					isImageInit = true;
				}
				
				// A freshly opened Bitmap starts at frame 0, so the current frame must be selected
				// again on every call.
				if (HasMultiPage)
				{
					FrameDimension dimension = new FrameDimension(bmp.FrameDimensionsList[0]);
					bmp.SelectActiveFrame(dimension, currentIndex);
				}
				return bmp;
			}
			
			public bool NextImage()
			{
				if (HasMultiPage)
				{
					currentIndex ++;
					return currentIndex < frameCount;
				}
				return false;
			}
			
			#region Members
			
			private bool isImageInit = false;
			private int frameCount = 0;
			private int currentIndex = 0;
			
			#region IRenderImageInfo Members

			public string FileName
			{
				get;
				protected set;
			}

			public bool HasMultiPage
			{
				get;
				protected set;
			}
			#endregion
			
			#endregion
		}

		/// <summary>
		/// Fallback drawing used when the direct draw fails. Bitmaps over the pixel limit in a
		/// supported format skip GDI+ scaling and are drawn row by row with nearest-neighbour
		/// sampling.
		/// </summary>
		private static class ImageRenderer
		{
			/// <summary>
			/// 25,000,000 pixels; a 6000x5000 bitmap (30,000,000) takes the line-by-line path.
			/// </summary>
			private const int LargeImageSizeInPixels = (5000 * 5000);

			/// <summary>
			/// These formats are copied byte for byte by the line renderers. RenderBigImage also
			/// has a case for 32bppPArgb, but this check does not admit it, so such bitmaps use the
			/// 24bpp conversion path in FallbackRender.
			/// </summary>
			private static bool CanRender(Bitmap bmp)
			{
				return ((bmp.PixelFormat == PixelFormat.Format24bppRgb ||
					bmp.PixelFormat == PixelFormat.Format32bppRgb ||
					bmp.PixelFormat == PixelFormat.Format32bppArgb) ||
					bmp.PixelFormat == PixelFormat.Format8bppIndexed);
			}

			/// <summary>
			/// A null bitmap draws nothing. Exceptions from the fallback are swallowed, so a page
			/// can come out partly drawn instead of failing.
			/// </summary>
			public static void DrawImage(Graphics g, Bitmap bmp, Rectangle rcImage)
			{
				if (bmp == null)
				{
					return;
				}

				if ((bmp.Width * bmp.Height > LargeImageSizeInPixels) && CanRender(bmp))
				{
					// There is a bug on some embedded modules.
					// When draws a big image, GDI Error ...
					rcImage = DrawWithCustomRender(g, bmp, rcImage);
				}
				else
				{
					bool success = false;
					try
					{
						g.DrawImage(bmp, rcImage);
						success = true;
					}
					catch (OutOfMemoryException)
					{
					}

					try
					{
						if (!success)
						{
							rcImage = FallbackRender(g, bmp, rcImage);
						}
					}
					catch (Exception)
					{ }
				}
			}

			private static Rectangle FallbackRender(Graphics g, Bitmap bmp, Rectangle rcImage)
			{
				if (CanRender(bmp))
				{
					rcImage = DrawWithCustomRender(g, bmp, rcImage);
				}
				else
				{
					rcImage = DrawWithCustomRenderAs24bpp(g, bmp, rcImage);
				}
				return rcImage;
			}

			/// <summary>
			/// The line buffer is 24bpp, and Render24bppBigImage locks each source row as
			/// Format24bppRgb, so GDI+ converts rows of any format. Smoothing is off while drawing
			/// and restored afterwards.
			/// </summary>
			private static Rectangle DrawWithCustomRenderAs24bpp(Graphics g, Bitmap bmp, Rectangle rcImage)
			{
				SmoothingMode smoothing = g.SmoothingMode;
				System.Drawing.Text.TextRenderingHint textRendering = g.TextRenderingHint;
				g.SmoothingMode = SmoothingMode.None;
				g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;

				using (Bitmap destLineBmp = new Bitmap(rcImage.Width, 1, PixelFormat.Format24bppRgb))
				{
					rcImage = Render24bppBigImage(g, bmp, rcImage, destLineBmp);
				}

				g.SmoothingMode = smoothing;
				g.TextRenderingHint = textRendering;
				return rcImage;
			}

			/// <summary>
			/// The line bitmap has the source's pixel format, so source bytes copy into it
			/// unchanged.
			/// </summary>
			private static Rectangle DrawWithCustomRender(Graphics g, Bitmap bmp, Rectangle rcImage)
			{
				SmoothingMode smoothing = g.SmoothingMode;
				System.Drawing.Text.TextRenderingHint textRendering = g.TextRenderingHint;
				g.SmoothingMode = SmoothingMode.None;
				g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;

				using (Bitmap destLineBmp = new Bitmap(rcImage.Width, 1, bmp.PixelFormat))
				{
					rcImage = RenderBigImage(g, bmp, rcImage, destLineBmp);
				}

				g.SmoothingMode = smoothing;
				g.TextRenderingHint = textRendering;
				return rcImage;
			}

			#region Big image process routines
			/// <summary>
			/// Formats without a case here draw nothing.
			/// </summary>
			private static Rectangle RenderBigImage(Graphics g, Bitmap bmp, Rectangle rcImage, Bitmap destLineBmp)
			{
				switch (bmp.PixelFormat)
				{
					case PixelFormat.Format24bppRgb:
						rcImage = Render24bppBigImage(g, bmp, rcImage, destLineBmp);
						break;
					case PixelFormat.Format32bppRgb:
					case PixelFormat.Format32bppPArgb:
					case PixelFormat.Format32bppArgb:
						rcImage = Render32bppBigImage(g, bmp, rcImage, destLineBmp);
						break;
					case PixelFormat.Format8bppIndexed:
						rcImage = Render8bppBigImage(g, bmp, rcImage, destLineBmp);
						break;
				}
				return rcImage;
			}

			/// <summary>
			/// Row i of the output samples source row i*Height/dheight; with a source height of
			/// 8000 and dheight 4000, row 3 reads row 6. Column j reads source column
			/// j*(Width-1)/dwidth; with width 10000 and dwidth 5000, j=4999 reads column 9997.
			/// </summary>
			private static Rectangle Render8bppBigImage(Graphics g, Bitmap bmp, Rectangle rcImage, Bitmap destLineBmp)
			{
				int dwidth = rcImage.Width;
				int dheight = rcImage.Height;

				byte[] srcLine = new byte[bmp.Width + 4];
				byte[] destLine = new byte[dwidth + 4];

				// bitmaps palette
				ColorPalette Palette = bmp.Palette;
				// The line bitmap gets the source palette so the copied index bytes map to the
				// same colours.
				destLineBmp.Palette = Palette;

				for (int i = 0; i < dheight; i++)
				{
					BitmapData data = null;
					// Lock Source Bits
					try
					{
						data = bmp.LockBits(new Rectangle(0, ((i * bmp.Height) / dheight), bmp.Width, 1), System.Drawing.Imaging.ImageLockMode.ReadOnly,
													bmp.PixelFormat);
						// Stride is the row length rounded up to a multiple of 4 bytes, so 10001
						// pixels give 10004 bytes; the +4 padding on the buffers keeps this copy
						// in bounds.
						Marshal.Copy(data.Scan0, srcLine, 0, data.Stride);

						int j;
						for (j = 0; j < dwidth; j++)
						{
							int index = ((j * (bmp.Width - 1)) / dwidth);
							destLine[j] = srcLine[index];
						}
						// Lock Dest Bits
						BitmapData destData = destLineBmp.LockBits(new Rectangle(0, 0, rcImage.Width, 1), ImageLockMode.WriteOnly,
												destLineBmp.PixelFormat);
						if (destData != null)
						{
							// destLine has dwidth+4 bytes, which covers the destination stride for
							// the same reason.
							Marshal.Copy(destLine, 0, destData.Scan0, destData.Stride);
							destLineBmp.UnlockBits(destData);
						}

						// Draw Rectangle
						Rectangle destLineRect = new Rectangle(rcImage.X, rcImage.Y + i, rcImage.Width, 1);
						Rectangle srcLineRect = new Rectangle(0, 0, rcImage.Width, 1);
						g.DrawImage(destLineBmp, destLineRect, srcLineRect, GraphicsUnit.Pixel);
					}
					catch (Exception)
					{ }
					// Unlock Source Bits
					if (data != null)
					{
						bmp.UnlockBits(data);
					}
				}
				return rcImage;
			}


			/// <summary>
			/// Same sampling as the 8bpp version, moving four bytes per pixel, so the column index
			/// is scaled by 4.
			/// </summary>
			private static Rectangle Render32bppBigImage(Graphics g, Bitmap bmp, Rectangle rcImage, Bitmap destLineBmp)
			{
				int dwidth = rcImage.Width;
				int dheight = rcImage.Height;

				byte[] srcLine = new byte[bmp.Width * 4 + 4];
				byte[] destLine = new byte[dwidth * 4 + 4];


				for (int i = 0; i < dheight; i++)
				{
					BitmapData data = null;
					// Lock Source Bits
					try
					{
						data = bmp.LockBits(new Rectangle(0, ((i * bmp.Height) / dheight), bmp.Width, 1), System.Drawing.Imaging.ImageLockMode.ReadOnly,
													bmp.PixelFormat);
						Marshal.Copy(data.Scan0, srcLine, 0, data.Stride);

						int j;
						for (j = 0; j < dwidth; j++)
						{
							int index = ((j * (bmp.Width - 1)) / dwidth) * 4;
							destLine[j * 4] = srcLine[index];
							destLine[j * 4 + 1] = srcLine[index + 1];
							destLine[j * 4 + 2] = srcLine[index + 2];
							destLine[j * 4 + 3] = srcLine[index + 3];
						}
						// Lock Dest Bits
						BitmapData destData = destLineBmp.LockBits(new Rectangle(0, 0, rcImage.Width, 1), ImageLockMode.WriteOnly,
												destLineBmp.PixelFormat);
						if (destData != null)
						{
							Marshal.Copy(destLine, 0, destData.Scan0, destData.Stride);
							destLineBmp.UnlockBits(destData);
						}

						// Draw Rectangle
						Rectangle destLineRect = new Rectangle(rcImage.X, rcImage.Y + i, rcImage.Width, 1);
						Rectangle srcLineRect = new Rectangle(0, 0, rcImage.Width, 1);
						g.DrawImage(destLineBmp, destLineRect, srcLineRect, GraphicsUnit.Pixel);
					}
					catch (Exception)
					{ }
					// Unlock Source Bits
					if (data != null)
					{
						bmp.UnlockBits(data);
					}
				}
				return rcImage;
			}

			/// <summary>
			/// Same sampling with three bytes per pixel. The source is always locked as
			/// Format24bppRgb, which lets this serve both native 24bpp bitmaps and the conversion
			/// path. A width of 1001 gives a stride of 3004, within the 3007-byte buffer.
			/// </summary>
			private static Rectangle Render24bppBigImage(Graphics g, Bitmap bmp, Rectangle rcImage, Bitmap destLineBmp)
			{
				int dwidth = rcImage.Width;
				int dheight = rcImage.Height;

				byte[] srcLine = new byte[bmp.Width * 3 + 4];
				byte[] destLine = new byte[dwidth * 3 + 4];

				for (int i = 0; i < dheight; i++)
				{
					BitmapData data = null;
					// Lock Source Bits
					try
					{
						data = bmp.LockBits(new Rectangle(0, ((i * bmp.Height) / dheight), bmp.Width, 1), System.Drawing.Imaging.ImageLockMode.ReadOnly,
													PixelFormat.Format24bppRgb);
						Marshal.Copy(data.Scan0, srcLine, 0, data.Stride);

						int j;
						for (j = 0; j < dwidth; j++)
						{
							int index = ((j * (bmp.Width - 1)) / dwidth) * 3;
							destLine[j * 3] = srcLine[index];
							destLine[j * 3 + 1] = srcLine[index + 1];
							destLine[j * 3 + 2] = srcLine[index + 2];
						}
						// Lock Dest Bits
						BitmapData destData = destLineBmp.LockBits(new Rectangle(0, 0, rcImage.Width, 1), ImageLockMode.WriteOnly,
												destLineBmp.PixelFormat);
						if (destData != null)
						{
							Marshal.Copy(destLine, 0, destData.Scan0, destData.Stride);
							destLineBmp.UnlockBits(destData);
						}

						// Draw Rectangle
						Rectangle destLineRect = new Rectangle(rcImage.X, rcImage.Y + i, rcImage.Width, 1);
						Rectangle srcLineRect = new Rectangle(0, 0, rcImage.Width, 1);
						g.DrawImage(destLineBmp, destLineRect, srcLineRect, GraphicsUnit.Pixel);
					}
					catch (Exception)
					{ }
					// Unlock Source Bits
					if (data != null)
					{
						bmp.UnlockBits(data);
					}
				}
				return rcImage;
			}
			#endregion
		}

		/// <summary>
		/// Saved and restored through the XML; TypeId below is fixed and is the same for every
		/// instance.
		/// </summary>
		public Guid Id { get; set; }

		/// <summary>
		/// Printer name, used for validation, PrinterSettings.PrinterName and the DocumentName.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// XmlSerializer calls WriteXml on this IXmlSerializable type; an existing file is
		/// overwritten.
		/// </summary>
		public void Save(string fileName)
		{
			XmlSerializer xs = new XmlSerializer(typeof(PrintActionImpl));
			using (StreamWriter writer = new StreamWriter(fileName))
			{
				xs.Serialize(writer, this);
			}
		}

		/// <summary>
		/// Only "Copies" with a boxed int is applied, clamped so that 0 becomes 1; other names,
		/// types and null values are ignored.
		/// </summary>
		public void SetParameter(string name, object value)
		{
			if (value == null || string.IsNullOrEmpty(name))
			{
				return;
			}
			if (name == "Copies" && value.GetType() == typeof(int))
			{
				Copies = System.Math.Max(1, System.Math.Min(MaxCopies, (int)value));
			}
		}

		public Guid TypeId
		{
			get { return new Guid("{4BC1135B-AFE0-483f-8B86-1F5DA1314D55}"); }
		}

		/// <summary>
		/// Only sets the flag, which is read when the current page finishes, and always returns
		/// true. DoAction resets the flag, so calling Cancel before DoAction has no effect.
		/// </summary>
		public bool Cancel()
		{
			shouldCancel = true;
			return shouldCancel;
		}

		private ProgressChangedEventHandler m_ProgressChanged;
		/// <summary>
		/// Lock-free add and remove: CompareExchange stores the combined delegate only if the field
		/// still holds the value read, and otherwise the loop retries with the newer value.
		/// </summary>
		public event ProgressChangedEventHandler ProgressChanged
		{
			add
			{
				ProgressChangedEventHandler temp1 = m_ProgressChanged;
				ProgressChangedEventHandler temp2;
				do
				{
					temp2 = temp1;
					ProgressChangedEventHandler temp3 = (ProgressChangedEventHandler)Delegate.Combine(temp2, value);
					temp1 = Interlocked.CompareExchange(ref m_ProgressChanged, temp3, temp2);
				} while (temp1 != temp2);
			}
			remove
			{
				ProgressChangedEventHandler temp1 = m_ProgressChanged;
				ProgressChangedEventHandler temp2;
				do
				{
					temp2 = temp1;
					ProgressChangedEventHandler temp3 = (ProgressChangedEventHandler)Delegate.Remove(temp2, value);
					temp1 = Interlocked.CompareExchange(ref m_ProgressChanged, temp3, temp2);
				} while (temp1 != temp2);
			}
		}

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Maps element names to handlers that SerializationUtility.ParseTree calls as it walks the
		/// elements inside PrintAction. Copies is read as stored and only clamped later by
		/// DoAction. A DeviceRawData element without a bytecount attribute makes int.Parse throw.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			var parseMappings = new Dictionary<string, XmlElementFoundEventHandler>();
			
			parseMappings.Add("Version", () => {
				reader.ReadStartElement();
				// Version text that cannot be parsed throws here; the value is not stored.
				Version version = new Version(reader.ReadString());
				SerializationUtility.SkipElement(reader);
			});
			parseMappings.Add("Name", () => {
				Name = reader.ReadElementContentAsString();
			});
			parseMappings.Add("Id", () => {
				Id = new Guid(reader.ReadElementContentAsString());
			});
			parseMappings.Add("Copies", () => {
				Copies = reader.ReadElementContentAsInt();
			});
			parseMappings.Add("DeviceRawData", () => {
				int byteCount = int.Parse(reader.GetAttribute("bytecount"), CultureInfo.InvariantCulture);
				DeviceRawData = SerializationUtility.ReadElementContentsAsBaseEncodedBinary(reader, byteCount);
			});
			parseMappings.Add("ShowConfirmationScreen", () => {
				ShowConfirmationScreen = reader.ReadElementContentAsBoolean();
			});
			
			SerializationUtility.ParseTree(reader, parseMappings, "PrintAction");
		}

		/// <summary>
		/// A null writer writes nothing. Element names match the keys in ReadXml, and numbers use
		/// the invariant culture. Id uses the hyphenated "D" form, which new Guid(string) accepts.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			if (writer == null)
			{
				return;
			}

			writer.WriteElementString("Version", "1.0");
			writer.WriteElementString("Name", Name);
			writer.WriteElementString("Copies", Copies.ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString("Id", Id.ToString("D"));

			// A null DeviceRawData is replaced by an empty array on the object itself, so the
			// element is always written.
			if (DeviceRawData == null)
				DeviceRawData = new byte[0];
			SerializationUtility.WriteElementContentsAsBaseEncodedBinary(writer, "DeviceRawData", DeviceRawData);
			SerializationUtility.WriteBooleanElement(writer, "ShowConfirmationScreen", ShowConfirmationScreen);
		}

		#endregion

		#endregion
	}

}
