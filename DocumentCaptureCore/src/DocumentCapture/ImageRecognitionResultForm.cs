/*
 * A Windows Forms dialog that runs a barcode or OCR recognition filter over the pages of an image
 * database and lets the user review each hit, adjust the search area and correct the recognized
 * text. The filter is loaded by reflection from a DLL beside the executing assembly, chosen by
 * RecognitionMode. Setting ImageDb resets the state, builds one target rectangle (in inches) and
 * one corrected-text slot per page, and recognizes the first page. Page and hit navigation, the
 * mouse drag and the recognition button all go through RecognizeAll or UpdateDetectionAreaInfo,
 * which store the current hit in fields that the two Paint handlers draw. RecognitionMode and the
 * matching setting must be assigned before ImageDb, and Initialize must be called after a mode
 * change so the matching filter is loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using Mivolix.Imaging.Filter;
using Mivolix.DocumentCaptureCore.ImagingCore;

using DocumentCaptureCore;
using DocumentCaptureCore.Properties;

namespace DocumentCapture
{
    /// <summary>
    /// Holds one filter instance, the per-page target areas and corrected texts, and the current
    /// page and hit indices; the fields are declared at the end of the class.
    /// </summary>
    class ImageRecognitionResultForm : Form
    {
        /// <summary>
        /// The filter is created while recogMode still has its default of Barcode, so the barcode
        /// filter is loaded here unless Initialize is called later.
        /// </summary>
        public ImageRecognitionResultForm()
        {
            /*　ファイルパスが残るので、OBRFilterやOCRFilterがOpenしているファイルを閉じる */
            GC.Collect();
            InitializeComponent();
            CreateFilter();
        }

        /// <summary>
        /// Only drops the reference to the filter; Dispose calls this on both of its paths.
        /// </summary>
        private void DisposeFilter()
        {
            filter = null;
        }

        /// <summary>
        /// Reloads the filter for the current RecognitionMode; the mode setter itself only changes
        /// the title, so this call is what switches between the barcode and OCR filters.
        /// </summary>
        public void Initialize()
        {
            CreateFilter();
        }

        /// <summary>
        /// フィルタ生成
        /// </summary>
        private void CreateFilter()
        {
            // Only a successful load assigns filter, so any failure caught below leaves the
            // previous filter in place, or null on the first call.
            try
            {
                // The filter DLLs are looked up in the same folder as the assembly that contains
                // this form.
                string moduleFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                if (RecognitionMode == RecognitionMode.Barcode)
                {
                    Assembly assem = Assembly.LoadFile(Path.Combine(moduleFolder, "OBRFilter.dll"));
                    // Assembly.CreateInstance returns null when the type name is not found, so
                    // filter can end up null without an exception.
                    filter = (IImageFilter)assem.CreateInstance("Mivolix.Imaging.Filter.OBRFilter");
                }
                else
                {
                    Assembly assem = Assembly.LoadFile(Path.Combine(moduleFolder, "OCRFilter.dll"));
                    filter = (IImageFilter)assem.CreateInstance("Mivolix.Imaging.Filter.OCRFilter");
                }
            }
            catch (FileLoadException)
            {
                /* ファイル ロードのロードに失敗したとき */
            }
            catch (BadImageFormatException)
            {
                /* DLLファイルが不鮮明のとき */
            }
            catch (FileNotFoundException)
            {
                /* ファイルが無いとき */
            }
            catch (InvalidOperationException)
            {
                /* Bitmapファイルが取り込めない時 */
            }
            catch (InvalidCastException)
            {
                /* コンポーネントを作成したが、データ型がキャストできないの時 */
            }
            catch (Exception)
            {
                // Any exception not listed above is rethrown with its original stack trace.
                throw;
            }
        }

        /// <summary>
        /// バーコード検出設定。
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public BarcodeSetting BarcodeSetting { get; set; }

        /// <summary>
        /// OCR検出設定。
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public OcrSetting OcrSetting { get; set; }

        /// <summary>
        /// Name of the image property that correctButton writes the text under; when null or empty,
        /// nothing is written to the database.
        /// </summary>
        public string ImageDatabaseKey { get; set; }

        /// <summary>
        /// When true, correctButton also writes an "IsSeparator" flag that is true whenever the
        /// corrected text is not empty.
        /// </summary>
        public bool IsSeparator { get; set; }


        /// <summary>
        /// The default matches the barcode filter that the constructor creates.
        /// </summary>
        RecognitionMode recogMode = RecognitionMode.Barcode;

        /// <summary>
        /// 検出モード。
        /// </summary>
        public RecognitionMode RecognitionMode
        {
            get { return recogMode; }
            // Changes only the stored mode and the window title; it neither reloads the filter nor
            // reruns recognition.
            set
            {
                recogMode = value;
                if (recogMode == RecognitionMode.Barcode)
                {
                    this.Text = Resources.Barcode_Detection_Title;
                }
                else
                {
                    this.Text = Resources.OCR_Detection_Title;
                }
            }
        }

        /// <summary>
        /// イメージデータベース
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IImageDatabase ImageDb
        {
            get { return imageDb; }
            set
            {
                // A new database always starts on the first page with no drag in progress.
                dragging = false;
                imageDb = value;
                pageIndex = 0;
                ptBegin = ptEnd = PointF.Empty;
                // Starts as true so that a null database still reaches RecognizeAll and the button
                // updates below.
                bool detectAll = true;
                if (imageDb != null)
                {
                    UpdatePageInfo();

                    // Both lists are rebuilt with exactly ItemCount entries, so pageIndex can
                    // index them for every page; the paint and drag code checks pageIndex against
                    // targetArea.Count.
                    targetArea.Clear();
                    correctedText.Clear();
                    DcRectangleF tmpTargetRect;
                    // The setting for the current mode must already be assigned, because its
                    // DetectAllArea flag and TargetArea are read here.
                    if (recogMode == RecognitionMode.Barcode)
                    {
                        detectAll = BarcodeSetting.DetectAllArea;
                        tmpTargetRect = BarcodeSetting.TargetArea;
                    }
                    else
                    {
                        detectAll = OcrSetting.DetectAllArea;
                        tmpTargetRect = OcrSetting.TargetArea;
                    }
                    for (int i = 0; i < imageDb.ItemCount; i++)
                    {
                        correctedText.Add(string.Empty);
                        if (detectAll)
                        {
                            // The whole page in inches: for example, 2480 by 3508 pixels at 300
                            // dpi gives about 8.27 by 11.69. The horizontal resolution divides
                            // both the width and the height.
                            DcSize imageSize = imageDb.GetImageSize(i);
                            float dpi = ImageDb.GetResolutionX(i);
                            targetArea.Add(new RectangleF(0, 0, imageSize.Width / dpi, imageSize.Height / dpi));
                        }
                        else
                        {
                            // Otherwise every page gets the same configured rectangle, with its
                            // fields converted to float.
                            targetArea.Add(new RectangleF((float)tmpTargetRect.X, (float)tmpTargetRect.Y, (float)tmpTargetRect.Width, (float)tmpTargetRect.Height));
                        }
                    }
                }

                // Recognition runs on page 0 at once, so the first hit is shown as soon as the
                // database is assigned.
                this.RecognizeAll(detectAll);
                UpdatePageButton();
            }
        }

        /// <summary>
        /// Shows a one-based position such as page 3 of 10; when the database is empty, the label
        /// keeps its previous text.
        /// </summary>
        private void UpdatePageInfo()
        {
            if (imageDb.ItemCount > 0)
            {
                pageInfoToolStripLabel.Text = Resources.Page_Label +
                    (pageIndex + 1).ToString(CultureInfo.CurrentCulture) + "/" + ImageDb.ItemCount.ToString(CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Converts the current page to a GDI+ bitmap on every paint. On OutOfMemoryException it
        /// purges the cache of a concrete ImageDatabase and forces a collection. Any failure, not
        /// only the out-of-memory one, leaves done false and leads to a single retry.
        /// </summary>
        private void pageImagePicture_Paint(object sender, PaintEventArgs e)
        {
            if (ImageDb != null && pageIndex >= 0 && pageIndex < targetArea.Count)
            {
                Image img = DcBitmapFactory.ToDrawingBitmap(ImageDb.GetImage(pageIndex));
                bool done = false;
                try
                {
                    DrawPageImage(e, img);
                    done = true;
                }
                catch (OutOfMemoryException)
                {
                    var imageDatabase = ImageDb as ImageDatabase;
                    if (imageDatabase != null)
                    {
                        imageDatabase.PurgeCache();
                    }

                    ForceGC();
                }
                catch (Exception)
                {
                    // Do nothing
                }
                finally
                {
                    // The bitmap is disposed whether drawing succeeded or not, so the retry
                    // converts the page again.
                    if (img != null)
                    {
                        img.Dispose();
                    }
                }

                // The second attempt ignores every failure, and the picture box then shows only
                // its background.
                if (!done)
                {
                    try
                    {
                        img = DcBitmapFactory.ToDrawingBitmap(ImageDb.GetImage(pageIndex));
                        using (img)
                        {
                            DrawPageImage(e, img);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Fits the page into the picture box less ItemMargin and centers it. It then draws the
        /// drag frame, the current target rectangle and the polygon of the current hit on top.
        /// </summary>
        private void DrawPageImage(PaintEventArgs e, Image img)
        {
            if (img == null)
            {
                return;
            }

            // ItemMargin is subtracted from each dimension, which leaves at least 8 pixels free on
            // each side.
            Size tbSize = GetThumbnailSize(img.Size, pageImagePicture.ClientSize.Width - ItemMargin,
                    pageImagePicture.ClientSize.Height - ItemMargin);
            int offsetX = (pageImagePicture.ClientSize.Width - tbSize.Width) / 2;
            int offsetY = (pageImagePicture.ClientSize.Height - tbSize.Height) / 2;
            Rectangle tbRect = new Rectangle(offsetX, offsetY, tbSize.Width, tbSize.Height);

            e.Graphics.DrawImage(img, tbRect, new Rectangle(0, 0, img.Width, img.Height), GraphicsUnit.Pixel);

            // Scale from image pixels to thumbnail pixels, taken from the width only; the
            // thumbnail keeps the aspect ratio, so the height scale matches up to rounding.
            float scaleFactor = (float)tbSize.Width / (float)img.Width;
            double imgWidthInInch = (double)img.Width / (double)img.HorizontalResolution;
            double imgHeightInInch = (double)img.Height / (double)img.VerticalResolution;

            // The drag frame is written into targetArea before the rectangle below reads it, so
            // the rectangle drawn already reflects the current drag.
            if (dragging)
            {
                DrawDragFrame(img, offsetX, offsetY, scaleFactor, imgWidthInInch, imgHeightInInch);
            }

            // The page area is converted from inches to pixels (Left * Width / widthInInch is Left
            // * dpi) and then to thumbnail pixels: 1 inch at 300 dpi and a scale of 0.25 gives 75.
            int targetX = (int)(targetArea[pageIndex].Left * img.Width / imgWidthInInch * scaleFactor);
            int targetWidth = (int)(targetArea[pageIndex].Width * img.Width / imgWidthInInch * scaleFactor);
            int targetY = (int)(targetArea[pageIndex].Top * img.Height / imgHeightInInch * scaleFactor);
            int targetHeight = (int)(targetArea[pageIndex].Height * img.Height / imgHeightInInch * scaleFactor);




            // A 4 px white line under a 2 px red line on the same rectangle gives a frame that
            // stays visible on both dark and light pages.
            using (Pen outlinePen = new Pen(Color.White, 4.0f))
            {
                outlinePen.Alignment = System.Drawing.Drawing2D.PenAlignment.Center;

                e.Graphics.DrawRectangle(outlinePen, offsetX + targetX, offsetY + targetY,
                targetWidth, targetHeight);

                using (Pen pen = new Pen(Color.FromArgb(255, 40, 0), 2.0f))
                {
                    pen.Alignment = System.Drawing.Drawing2D.PenAlignment.Center;

                    e.Graphics.DrawRectangle(pen, offsetX + targetX, offsetY + targetY,
                    targetWidth, targetHeight);
                }
            }



            // The hit polygon is drawn only while there is a current hit; its points are in image
            // pixels and are scaled by the thumbnail width ratio.
            if (!detectedRect.IsEmpty && detectedArea.Length != 0)
            {
                int count = 0;
                int xx, yy;
                Point pointTmp = Point.Empty;   // 矩形の各点を保持
                // Each point after the first is joined to the one before it, using the same
                // white-under-color style as the target frame.
                foreach (Point pt in detectedArea)
                {
                    xx = pt.X * tbSize.Width / img.Width;
                    yy = pt.Y * tbSize.Width / img.Width;

                    if (count > 0)
                    {
                        using (Pen outlinePen = new Pen(Color.White, 4.0f))
                        {
                            outlinePen.Alignment = System.Drawing.Drawing2D.PenAlignment.Center;
                            e.Graphics.DrawLine(outlinePen, pointTmp, new Point(offsetX + xx, offsetY + yy));
                            using (Pen pen = new Pen(Color.Blue, 2.0f))
                            {
                                pen.Alignment = System.Drawing.Drawing2D.PenAlignment.Center;
                                e.Graphics.DrawLine(pen, pointTmp, new Point(offsetX + xx, offsetY + yy));
                            }
                        }
                    }
                    pointTmp = new Point(offsetX + xx, offsetY + yy);
                    count++;
                }

                // (0,n-1)番目の点から(0,0)番目の点までを繋いでおく
                xx = detectedArea[0].X * tbSize.Width / img.Width;
                yy = detectedArea[0].Y * tbSize.Width / img.Width;
                // Uses the same white-then-blue pen pair as the other edges of the polygon.
                using (Pen outlinePen = new Pen(Color.White, 4.0f))
                {
                    outlinePen.Alignment = System.Drawing.Drawing2D.PenAlignment.Center;
                    e.Graphics.DrawLine(outlinePen, pointTmp, new Point(offsetX + xx, offsetY + yy));
                    using (Pen pen = new Pen(Color.Blue, 2.0f))
                    {
                        pen.Alignment = System.Drawing.Drawing2D.PenAlignment.Center;
                        e.Graphics.DrawLine(pen, pointTmp, new Point(offsetX + xx, offsetY + yy));
                    }
                }
            }
        }

        /// <summary>
        /// Turns the two drag points into a rectangle in page inches and stores it as the current
        /// page's target area. It is called from DrawPageImage while a drag is in progress.
        /// </summary>
        private void DrawDragFrame(Image img, int x, int y, float scaleFactor, double cxInInch, double cyInInch)
        {
            if (pageIndex < 0 || pageIndex >= targetArea.Count)
            {
                return;
            }

            // Min and Max make the rectangle independent of the drag direction, and subtracting
            // the thumbnail offset gives coordinates relative to the drawn page.
            int leftInPixel = (int)Math.Min(ptBegin.X, ptEnd.X) - x;
            int topInPixel = (int)Math.Min(ptBegin.Y, ptEnd.Y) - y;
            int rightInPixel = (int)Math.Max(ptBegin.X, ptEnd.X) - x;
            int bottomInPixel = (int)Math.Max(ptBegin.Y, ptEnd.Y) - y;

            // Dividing by the scale gives image pixels, and dividing by the dpi gives inches: for
            // example, x 175 at offset 100 and scale 0.25 gives 300 px, which is 1 inch at 300
            // dpi.
            double leftInInch = leftInPixel / scaleFactor / img.HorizontalResolution;
            double rightInInch = rightInPixel / scaleFactor / img.HorizontalResolution;
            double topInInch = topInPixel / scaleFactor / img.VerticalResolution;
            double bottomInInch = bottomInPixel / scaleFactor / img.VerticalResolution;

            // Clamps each edge to the page, so a drag that goes past the image stays within 0 and
            // the page size.
            leftInInch = Math.Min(cxInInch, Math.Max(0.0, leftInInch));
            rightInInch = Math.Min(cxInInch, Math.Max(0.0, rightInInch));
            topInInch = Math.Min(cyInInch, Math.Max(0.0, topInInch));
            bottomInInch = Math.Min(cyInInch, Math.Max(0.0, bottomInInch));

            // Recognition is not rerun here; the new area is used the next time RecognizeAll runs
            // with detectAll false, for example from the recognition button.
            targetArea[pageIndex] = new RectangleF((float)leftInInch, (float)topInInch,
                (float)(rightInInch - leftInInch), (float)(bottomInInch - topInInch));

            // Only the crop preview is invalidated here, because the page picture is already being
            // painted.
            areaImagePicture.Invalidate();
        }

        /// <summary>
        /// Uses the smaller of the two ratios so the image fits both limits; it can also enlarge
        /// small images. For example, 2000 by 3000 into 584 by 784 uses 0.2613 and gives 522 by 784
        /// after truncation.
        /// </summary>
        private static Size GetThumbnailSize(Size imgSize, int w, int h)
        {
            float rateX = w / (float)imgSize.Width;
            float rateY = h / (float)imgSize.Height;

            float rate = Math.Min(rateX, rateY);

            float nw = imgSize.Width * rate;
            float nh = imgSize.Height * rate;

            return new Size((int)nw, (int)nh);
        }

        private void previousPageToolStripButton_Click(object sender, EventArgs e)
        {
            MovePrevPage();
        }

        /// <summary>
        /// The detect-all flag of the setting that matches the current mode; the setting must not
        /// be null.
        /// </summary>
        private bool DetectAll
        {
            get
            {
                bool detectAll;

                if (recogMode == RecognitionMode.Barcode)
                {
                    detectAll = BarcodeSetting.DetectAllArea;
                }
                else
                {
                    detectAll = OcrSetting.DetectAllArea;
                }
                return detectAll;
            }
        }

        /// <summary>
        /// Moves only when not on the first page. It then reruns recognition with the setting's
        /// detect-all flag, so a dragged area on the new page is not used until the recognition
        /// button is pressed.
        /// </summary>
        private void MovePrevPage()
        {
            if (imageDb != null && imageDb.ItemCount > 0)
            {
                if (0 < pageIndex)
                {
                    pageIndex--;
                    this.RecognizeAll(DetectAll);
                    this.UpdatePageView();
                }
            }

            // The drag state is cleared even when the page did not change.
            ptBegin = ptEnd = PointF.Empty;
            dragging = false;
            UpdatePageButton();
            UpdatePageInfo();

            // Restores the text saved by the correct button for this page; otherwise the text from
            // recognition stays.
            if (pageIndex >= 0 && pageIndex < correctedText.Count && !string.IsNullOrEmpty(correctedText[pageIndex]))
            {
                resultText.Text = correctedText[pageIndex];
            }
        }

        /// <summary>
        /// Both boxes depend on pageIndex and the current hit, so both are repainted.
        /// </summary>
        private void UpdatePageView()
        {
            pageImagePicture.Invalidate();
            areaImagePicture.Invalidate();
        }

        private void nextPageToolStripButton_Click(object sender, EventArgs e)
        {
            MoveNextPage();
        }

        /// <summary>
        /// Mirror of MovePrevPage: it moves only when not on the last page, then resets the drag
        /// and restores any corrected text.
        /// </summary>
        private void MoveNextPage()
        {
            if (imageDb != null && imageDb.ItemCount > 0)
            {
                if (pageIndex < imageDb.ItemCount - 1)
                {
                    pageIndex++;
                    this.RecognizeAll(DetectAll);
                    this.UpdatePageView();
                }
            }

            ptBegin = ptEnd = PointF.Empty;
            dragging = false;
            UpdatePageButton();
            UpdatePageInfo();

            if (pageIndex >= 0 && pageIndex < correctedText.Count && !string.IsNullOrEmpty(correctedText[pageIndex]))
            {
                resultText.Text = correctedText[pageIndex];
            }
        }

        /// <summary>
        /// Next is enabled only below the last page and previous only above the first; with no
        /// database or no pages, both are disabled.
        /// </summary>
        private void UpdatePageButton()
        {
            nextPageToolStripButton.Enabled = imageDb != null && imageDb.ItemCount > 0 && imageDb.ItemCount - 1 > pageIndex;

            previousPageToolStripButton.Enabled = imageDb != null && imageDb.ItemCount > 0 && 0 < pageIndex;
        }

        /// <summary>
        /// The thumbnail size and offsets depend on the client size, so a resize needs a full
        /// repaint.
        /// </summary>
        private void pageImagePicture_SizeChanged(object sender, EventArgs e)
        {
            pageImagePicture.Invalidate();
        }

        /// <summary>
        /// Uses the same convert, recover and retry-once pattern as the page picture's Paint
        /// handler.
        /// </summary>
        private void areaImagePicture_Paint(object sender, PaintEventArgs e)
        {
            if (ImageDb != null && pageIndex >= 0 && pageIndex < targetArea.Count)
            {
                Image img = DcBitmapFactory.ToDrawingBitmap(ImageDb.GetImage(pageIndex));
                bool done = false;
                try
                {
                    DrawAreaImage(e, img);
                    done = true;
                }
                catch (OutOfMemoryException)
                {
                    var imageDatabase = ImageDb as ImageDatabase;
                    if (imageDatabase != null)
                    {
                        imageDatabase.PurgeCache();
                    }

                    ForceGC();
                }
                catch (Exception)
                {
                    // Do nothing
                }
                finally
                {
                    if (img != null)
                    {
                        img.Dispose();
                    }
                }

                if (!done)
                {
                    try
                    {
                        img = DcBitmapFactory.ToDrawingBitmap(ImageDb.GetImage(pageIndex));
                        using (img)
                        {
                            DrawAreaImage(e, img);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// The second collection reclaims objects that were freed only after their finalizers ran.
        /// </summary>
        private static void ForceGC()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// Crops the page to the current hit plus a margin, or, when there is no hit, to the page's
        /// target area. It then fits the crop into the area picture box, centered.
        /// </summary>
        private void DrawAreaImage(PaintEventArgs e, Image img)
        {
            if (img == null)
            {
                return;
            }

            // Page size in inches, using the bitmap's own horizontal and vertical resolutions.
            float cxInInch = img.Width / (float)img.HorizontalResolution;
            float cyInInch = img.Height / (float)img.VerticalResolution;

            // Converts the target area from inches back to image pixels.
            int targetX = (int)(targetArea[pageIndex].Left * img.Width / cxInInch);
            int targetWidth = (int)(targetArea[pageIndex].Width * img.Width / cxInInch);
            int targetY = (int)(targetArea[pageIndex].Top * img.Height / cyInInch);
            int targetHeight = (int)(targetArea[pageIndex].Height * img.Height / cyInInch);

            // A current hit takes priority over the target area for the crop.
            if (!detectedRect.IsEmpty)
            {
                // Adds 10% of the width and 20% of the height on each side: a 200 by 50 hit at
                // (100,100) becomes (80,90) with a size of 240 by 70.
                int marginW = (int)(detectedRect.Width * 0.1);
                int marginH = (int)(detectedRect.Height * 0.2);

                Rectangle newRect = detectedRect;
                // The left and top edges are clamped at 0, and the width and height are capped at
                // the image size.
                newRect.X = Math.Max(newRect.Left - marginW, 0);
                newRect.Y = Math.Max(newRect.Top - marginH, 0);
                newRect.Width = Math.Min(img.Width, newRect.Width + (marginW * 2));
                newRect.Height = Math.Min(img.Height, newRect.Height + (marginH * 2));

                targetX = newRect.Left;
                targetWidth = newRect.Width;
                targetY = newRect.Y;
                targetHeight = newRect.Height;
            }

            Size tbSize = GetThumbnailSize(new Size(targetWidth, targetHeight),
            areaImagePicture.ClientSize.Width, areaImagePicture.ClientSize.Height);

            int offsetX = (areaImagePicture.ClientSize.Width - tbSize.Width) / 2;
            int offsetY = (areaImagePicture.ClientSize.Height - tbSize.Height) / 2;

            Rectangle tbRect = new Rectangle(offsetX, offsetY, tbSize.Width, tbSize.Height);

            // The source rectangle is given in image pixels.
            e.Graphics.DrawImage(img, tbRect,
                new Rectangle(targetX, targetY, targetWidth, targetHeight), GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Total free space in pixels kept around the page thumbnail, split between the two sides.
        /// </summary>
        private const int ItemMargin = 16;

        /// <summary>
        /// Starts a drag with both points at the click, so the first frame has zero size.
        /// </summary>
        private void pageImagePicture_MouseDown(object sender, MouseEventArgs e)
        {
            ptBegin = e.Location;
            ptEnd = e.Location;
            dragging = true;
        }

        /// <summary>
        /// Each move triggers a repaint, and the repaint writes the new rectangle into targetArea
        /// through DrawDragFrame.
        /// </summary>
        private void pageImagePicture_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragging)
            {
                ptEnd = e.Location;
                pageImagePicture.Invalidate();
            }
        }

        /// <summary>
        /// Ends the drag; targetArea keeps the rectangle from the last repaint.
        /// </summary>
        private void pageImagePicture_MouseUp(object sender, MouseEventArgs e)
        {
            dragging = false;
            ptBegin = PointF.Empty;
        }

        /// <summary>
        /// Passes false so that the filter searches the current page's target area, whether it was
        /// dragged or taken from the configured area.
        /// </summary>
        private void recognitionButton_Click(object sender, EventArgs e)
        {
            RecognizeAll(false);
        }

        /// <summary>
        /// Runs the filter on the current page and shows the first hit. areaIndex is reset because
        /// results from an earlier run no longer apply.
        /// </summary>
        private void RecognizeAll(bool detectAll)
        {
            /* processImage */
            areaIndex = 0;
            // Without a database, recognition is skipped but the hit buttons are still updated.
            if (ImageDb != null)
            {
                IBitmapImage img = ImageDb.GetImage(pageIndex);
                // When there is no image or no filter, the previous result fields and text stay as
                // they are.
                if (img != null && filter != null)
                {
                    // Parameters are set again before each run, because the page and its target
                    // area may have changed.
                    SetupFilterParam(detectAll);

                    try
                    {
                        /*Bitmapに変換可能なイメージファイルでないとダメ */
                        /* Error process */
                        filter.ProcessImage(img);

                    }
                    catch (System.NotSupportedException)
                    {
                        /* 実行時に Filter がこのメソッドを実装していないとき */
                    }
                    catch (System.Exception)
                    {
                        /* ImageProcessImageError.Image or ImageList is null */
                        /* ImageProcessImageError.UseFileData is null */
                        /* ImageProcessImageError.ResolutionError */
                        /* ImageProcessImageError.NoParameter */
                        /* ImageProcessImageError.BrokenSetting */
                        /* ImageProcessImageError.IllegalOperation */
                        /* ImageProcessImageError.UnsupportedLanguage */
                    }
                    // Shows the hit count, and the text is replaced when the count is zero.
                    detectedAreaToolStripLabel.Text = Resources.DetecteArea_Label + filter.PropertyCount.ToString(CultureInfo.CurrentCulture);
                    if (filter.PropertyCount == 0)
                    {
                        detectedAreaToolStripLabel.Text = Resources.String_NoDetectionArea;
                    }
                    if (filter.PropertyCount > 0)
                    {
                        // Shows the first hit, with its text cut to MaxTextLength characters.
                        IImageProperty prop = filter.GetProperty(0);
                        try
                        {
                            resultText.Text = (string)prop.GetData("Text");
                            if (resultText.Text.Length > MaxTextLength)
                            {
                                resultText.Text = resultText.Text.Substring(0, MaxTextLength);
                            }
                        }
                        catch
                        {
                            /* ImageDataError.NoSuchKey  */
                            /* ImageDataError.NullKey */
                        }
                        // Read outside the try block, so a failure to get the rectangle is passed
                        // on to the caller.
                        detectedRect = (Rectangle)prop.GetData("Rectangle");
                        object detectedAreaTmp = prop.GetData("DetectedArea");
                        // The polygon is replaced only when the property holds a Point array;
                        // otherwise the previous polygon stays.
                        if (detectedAreaTmp is Point[])
                        {
                            detectedArea = (Point[])detectedAreaTmp;
                        }
                    }
                    else
                    {
                        // With no hits, the text, rectangle and polygon are all cleared, so both
                        // paint paths draw only the page and the target area.
                        resultText.Text = string.Empty;
                        detectedRect = Rectangle.Empty;
                        detectedArea = new Point[0];
                    }
                    // The crop preview is not invalidated here; UpdateDetectionAreaInfo below does
                    // that when there is at least one hit.
                    pageImagePicture.Invalidate();
                }
                // Because areaIndex is 0, this loads hit 0 again and changes the label to the
                // position form, such as 1 of n.
                UpdateDetectionAreaInfo();
            }
            // Requires filter to be non-null, because the button state reads its PropertyCount.
            UpdateAreaToolButtons();
        }

        /// <summary>
        /// Pushes the current mode's setting into the filter as named properties before each
        /// ProcessImage call.
        /// </summary>
        private void SetupFilterParam(bool detectAll)
        {
            // The multi-language engine settings are applied first, before the area and character
            // flags.
            SetOcrMode();
            if (detectAll)
            {
                filter.SetFilterProperty("DetectAllArea_Enabled", true);
            }
            else
            {
                // The filter receives the target area as a RectangleF in inches.
                filter.SetFilterProperty("DetectAllArea_Enabled", false);
                filter.SetFilterProperty("TargetArea", targetArea[pageIndex]);
            }

            if (recogMode == RecognitionMode.Barcode)
            {
                // All types is true only when TargetType equals exactly the combination of these
                // seven flags; each flag is also sent on its own below.
                filter.SetFilterProperty("AllType_Enabled",
                    (BarcodeType.CODABAR | BarcodeType.CODE128 | BarcodeType.CODE39 | BarcodeType.UPC |
                     BarcodeType.ITF | BarcodeType.QR | BarcodeType.PDF417) == this.BarcodeSetting.TargetType);

                filter.SetFilterProperty("CODABAR_Enabled",
                    (this.BarcodeSetting.TargetType & BarcodeType.CODABAR) != 0);
                filter.SetFilterProperty("CODE128_Enabled",
                    (this.BarcodeSetting.TargetType & BarcodeType.CODE128) != 0);
                filter.SetFilterProperty("CODE39_Enabled",
                    (this.BarcodeSetting.TargetType & BarcodeType.CODE39) != 0);
                filter.SetFilterProperty("ITF_Enabled",
                    (this.BarcodeSetting.TargetType & BarcodeType.ITF) != 0);
                filter.SetFilterProperty("PDF417_Enabled",
                    (this.BarcodeSetting.TargetType & BarcodeType.PDF417) != 0);
                filter.SetFilterProperty("QR_Enabled",
                    (this.BarcodeSetting.TargetType & BarcodeType.QR) != 0);
                filter.SetFilterProperty("UPC_Enabled",
                    (this.BarcodeSetting.TargetType & BarcodeType.UPC) != 0);
            }
            else if (recogMode == RecognitionMode.OCR)
            {
                // OCR-A selects OCR mode 0, and every other font selects 1.
                if (OcrSetting.FontType == OcrFontType.OCRA)
                {
                    filter.SetFilterProperty("OcrMode", 0);
                }
                else
                {
                    filter.SetFilterProperty("OcrMode", 1);
                }
                // Same pattern for characters: all types only when exactly these four flags are
                // set, then each flag on its own.
                filter.SetFilterProperty("AllCharacterType_Enabled",
                    (OcrTargetCharacter.SmallAlphabet | OcrTargetCharacter.CapitalAlphabet |
                     OcrTargetCharacter.Numeric | OcrTargetCharacter.Symbol) == this.OcrSetting.TargetCharacter);
                filter.SetFilterProperty("NumericCharacter_Enabled",
                    (this.OcrSetting.TargetCharacter & OcrTargetCharacter.Numeric) != 0);
                filter.SetFilterProperty("SmallAlphabetType_Enabled",
                    (this.OcrSetting.TargetCharacter & OcrTargetCharacter.SmallAlphabet) != 0);
                filter.SetFilterProperty("CapitalAlphabetCharacter_Enabled",
                    (this.OcrSetting.TargetCharacter & OcrTargetCharacter.CapitalAlphabet) != 0);
                filter.SetFilterProperty("SymbolCharacter_Enabled",
                    (this.OcrSetting.TargetCharacter & OcrTargetCharacter.Symbol) != 0);
            }
        }

        /// <summary>
        /// Applies only in OCR mode with MultiLang; the language is sent as its integer value, and
        /// any failure is ignored.
        /// </summary>
        private void SetOcrMode()
        {
            if (recogMode == RecognitionMode.OCR && OcrSetting.OcrMode == OcrMode.MultiLang)
            {
                try
                {
                    filter.SetFilterProperty("EngineMode", "MultiLanguageOcr");
                    filter.SetFilterProperty("Language", (int)(this.OcrSetting.Language));
                }
                catch
                {
                }
            }
        }

        private void previousAreaToolStripButton_Click(object sender, EventArgs e)
        {
            MoveToPrevArea();
        }

        /// <summary>
        /// Goes back one hit when the current hit is not the first, then refreshes the displayed
        /// text, rectangle and label.
        /// </summary>
        private void MoveToPrevArea()
        {
            if (imageDb != null && imageDb.ItemCount > 0)
            {
                if (filter != null)
                {
                    if (areaIndex > 0)
                    {
                        areaIndex--;
                        if (filter.PropertyCount > areaIndex)
                        {
                            UpdateDetectionAreaInfo();
                        }
                    }
                }
            }

            UpdateAreaToolButtons();
        }

        /// <summary>
        /// Previous is enabled when 0 &lt; areaIndex &lt; count and next when areaIndex &lt; count
        /// - 1; with zero hits both are disabled. The filter must not be null.
        /// </summary>
        private void UpdateAreaToolButtons()
        {
            previousAreaToolStripButton.Enabled = areaIndex > 0 && areaIndex < filter.PropertyCount;

            nextAreaToolStripButton.Enabled = areaIndex < filter.PropertyCount - 1;
        }

        /// <summary>
        /// Loads hit areaIndex from the filter into the text box, detectedRect and detectedArea,
        /// shows its position such as 2 of 5, and repaints both boxes.
        /// </summary>
        private void UpdateDetectionAreaInfo()
        {
            if (areaIndex >= 0 && filter.PropertyCount > areaIndex)
            {
                IImageProperty prop = filter.GetProperty(areaIndex);
                try
                {
                    resultText.Text = (string)prop.GetData("Text");
                    if (resultText.Text.Length > MaxTextLength)
                    {
                        resultText.Text = resultText.Text.Substring(0, MaxTextLength);
                    }
                }
                catch
                {
                    /* 例外が起こるのは、ImageDataError.NoSuchKey  */
                    /* ImageDataError.NullKey */
                }
                detectedRect = (Rectangle)prop.GetData("Rectangle");

                detectedAreaToolStripLabel.Text = Resources.DetecteArea_Label +
                    (areaIndex + 1).ToString(CultureInfo.CurrentCulture) + "/" + filter.PropertyCount.ToString(CultureInfo.CurrentCulture);

                object detectedAreaTmp = prop.GetData("DetectedArea");
                if (detectedAreaTmp is Point[])
                {
                    detectedArea = (Point[])detectedAreaTmp;
                }

                pageImagePicture.Invalidate();
                areaImagePicture.Invalidate();
            }
        }

        private void nextAreaToolStripButton_Click(object sender, EventArgs e)
        {
            MoveToNextArea();
        }

        /// <summary>
        /// Goes forward one hit while hits remain, then refreshes the display the same way as
        /// MoveToPrevArea.
        /// </summary>
        private void MoveToNextArea()
        {
            if (imageDb != null && imageDb.ItemCount > 0)
            {
                if (filter != null)
                {
                    if (areaIndex < filter.PropertyCount - 1)
                    {
                        areaIndex++;
                        if (filter.PropertyCount > areaIndex)
                        {
                            UpdateDetectionAreaInfo();
                        }
                    }
                }
            }

            UpdateAreaToolButtons();
        }

        private void ImageRecognitionResultForm_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is set, so these keys reach the form even when a child control has focus.
            // Up/Down and PageUp/PageDown change pages, and Left/Right change hits unless the
            // result text box has focus.
            switch (e.KeyCode)
            {
                case Keys.PageUp:
                case Keys.Up:
                    MovePrevPage();
                    break;

                case Keys.PageDown:
                case Keys.Down:
                    MoveNextPage();
                    break;

                case Keys.Left:
                    if (!resultText.Focused)
                    {
                        MoveToPrevArea();
                    }
                    break;

                case Keys.Right:
                    if (!resultText.Focused)
                    {
                        MoveToNextArea();
                    }
                    break;
            }
        }

        /// <summary>
        /// Saves the edited text for this page so that page navigation can restore it, and also
        /// writes it to the database when a key is set.
        /// </summary>
        private void correctButton_Click(object sender, EventArgs e)
        {
            if (pageIndex >= 0 && pageIndex < correctedText.Count)
            {
                correctedText[pageIndex] = resultText.Text;
            }

            if (ImageDb != null && !string.IsNullOrEmpty(ImageDatabaseKey))
            {
                imageDb.SetImageProperty(pageIndex, ImageDatabaseKey, resultText.Text);
                if (IsSeparator)
                {
                    // The flag is true when the corrected text is not empty and false when it is
                    // empty.
                    imageDb.SetImageProperty(pageIndex, "IsSeparator", !string.IsNullOrEmpty(resultText.Text));
                }
            }
        }

        /// <summary>
        /// Opens a different help topic for each recognition mode.
        /// </summary>
        private void helpButton_Click(object sender, EventArgs e)
        {
            if (RecognitionMode == DocumentCapture.RecognitionMode.Barcode)
            {
                HelpUtility.ShowHelp(this, 17664);
            }
            else
            {
                HelpUtility.ShowHelp(this, 17920);
            }
        }

        /// <summary>
        /// Uses the TextBox limit as the only store; recognition results are cut to it.
        /// </summary>
        public int MaxTextLength
        {
            get { return this.resultText.MaxLength; }
            // Clamped to the range 1 to 1024: 0 becomes 1 and 5000 becomes 1024.
            set { this.resultText.MaxLength = Math.Min(1024, Math.Max(1, value)); }
        }

        #region Windows フォーム デザイナで生成されたコード 

        /// <summary>
        /// Components are disposed only when disposing is true, but the filter reference is dropped
        /// on both paths.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            DisposeFilter();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Windows フォーム デザイナのサポートに必要なメソッドです。
        /// このメソッドの内容をコード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImageRecognitionResultForm));
            this.pageViewLabel = new System.Windows.Forms.Label();
            this.pageImagePicture = new System.Windows.Forms.PictureBox();
            this.detectAreaLabel = new System.Windows.Forms.Label();
            this.pageToolStrip = new System.Windows.Forms.ToolStrip();
            this.nextPageToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.previousPageToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.pageInfoToolStripLabel = new System.Windows.Forms.ToolStripLabel();
            this.pagePanel = new System.Windows.Forms.Panel();
            this.resultText = new System.Windows.Forms.TextBox();
            this.detectTextLabel = new System.Windows.Forms.Label();
            this.areaPanel = new System.Windows.Forms.Panel();
            this.areaImagePicture = new System.Windows.Forms.PictureBox();
            this.areaToolStrip = new System.Windows.Forms.ToolStrip();
            this.detectedAreaToolStripLabel = new System.Windows.Forms.ToolStripLabel();
            this.nextAreaToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.previousAreaToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.acceptButton = new System.Windows.Forms.Button();
            this.recognitionButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.correctButton = new System.Windows.Forms.Button();
            this.helpButton = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.pageImagePicture)).BeginInit();
            this.pageToolStrip.SuspendLayout();
            this.pagePanel.SuspendLayout();
            this.areaPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.areaImagePicture)).BeginInit();
            this.areaToolStrip.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // pageViewLabel
            // 
            resources.ApplyResources(this.pageViewLabel, "pageViewLabel");
            this.pageViewLabel.Name = "pageViewLabel";
            // 
            // pageImagePicture
            // 
            this.pageImagePicture.BackColor = System.Drawing.Color.DimGray;
            resources.ApplyResources(this.pageImagePicture, "pageImagePicture");
            this.pageImagePicture.Name = "pageImagePicture";
            this.pageImagePicture.TabStop = false;
            this.pageImagePicture.SizeChanged += new System.EventHandler(this.pageImagePicture_SizeChanged);
            this.pageImagePicture.Paint += new System.Windows.Forms.PaintEventHandler(this.pageImagePicture_Paint);
            this.pageImagePicture.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pageImagePicture_MouseDown);
            this.pageImagePicture.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pageImagePicture_MouseMove);
            this.pageImagePicture.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pageImagePicture_MouseUp);
            // 
            // detectAreaLabel
            // 
            resources.ApplyResources(this.detectAreaLabel, "detectAreaLabel");
            this.detectAreaLabel.Name = "detectAreaLabel";
            // 
            // pageToolStrip
            // 
            resources.ApplyResources(this.pageToolStrip, "pageToolStrip");
            this.pageToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.pageToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.nextPageToolStripButton,
            this.previousPageToolStripButton,
            this.pageInfoToolStripLabel});
            this.pageToolStrip.Name = "pageToolStrip";
            // 
            // nextPageToolStripButton
            // 
            this.nextPageToolStripButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.nextPageToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.nextPageToolStripButton, "nextPageToolStripButton");
            this.nextPageToolStripButton.Name = "nextPageToolStripButton";
            this.nextPageToolStripButton.Click += new System.EventHandler(this.nextPageToolStripButton_Click);
            // 
            // previousPageToolStripButton
            // 
            this.previousPageToolStripButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.previousPageToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.previousPageToolStripButton, "previousPageToolStripButton");
            this.previousPageToolStripButton.Name = "previousPageToolStripButton";
            this.previousPageToolStripButton.Click += new System.EventHandler(this.previousPageToolStripButton_Click);
            // 
            // pageInfoToolStripLabel
            // 
            this.pageInfoToolStripLabel.Name = "pageInfoToolStripLabel";
            resources.ApplyResources(this.pageInfoToolStripLabel, "pageInfoToolStripLabel");
            // 
            // pagePanel
            // 
            resources.ApplyResources(this.pagePanel, "pagePanel");
            this.pagePanel.Controls.Add(this.pageImagePicture);
            this.pagePanel.Controls.Add(this.pageToolStrip);
            this.pagePanel.Name = "pagePanel";
            // 
            // resultText
            // 
            resources.ApplyResources(this.resultText, "resultText");
            this.resultText.Name = "resultText";
            // 
            // detectTextLabel
            // 
            resources.ApplyResources(this.detectTextLabel, "detectTextLabel");
            this.detectTextLabel.Name = "detectTextLabel";
            // 
            // areaPanel
            // 
            resources.ApplyResources(this.areaPanel, "areaPanel");
            this.areaPanel.Controls.Add(this.areaImagePicture);
            this.areaPanel.Controls.Add(this.areaToolStrip);
            this.areaPanel.Name = "areaPanel";
            // 
            // areaImagePicture
            // 
            this.areaImagePicture.BackColor = System.Drawing.Color.DimGray;
            resources.ApplyResources(this.areaImagePicture, "areaImagePicture");
            this.areaImagePicture.Name = "areaImagePicture";
            this.areaImagePicture.TabStop = false;
            this.areaImagePicture.Paint += new System.Windows.Forms.PaintEventHandler(this.areaImagePicture_Paint);
            // 
            // areaToolStrip
            // 
            resources.ApplyResources(this.areaToolStrip, "areaToolStrip");
            this.areaToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.areaToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.detectedAreaToolStripLabel,
            this.nextAreaToolStripButton,
            this.previousAreaToolStripButton});
            this.areaToolStrip.Name = "areaToolStrip";
            // 
            // detectedAreaToolStripLabel
            // 
            this.detectedAreaToolStripLabel.Name = "detectedAreaToolStripLabel";
            resources.ApplyResources(this.detectedAreaToolStripLabel, "detectedAreaToolStripLabel");
            // 
            // nextAreaToolStripButton
            // 
            this.nextAreaToolStripButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.nextAreaToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.nextAreaToolStripButton, "nextAreaToolStripButton");
            this.nextAreaToolStripButton.Name = "nextAreaToolStripButton";
            this.nextAreaToolStripButton.Click += new System.EventHandler(this.nextAreaToolStripButton_Click);
            // 
            // previousAreaToolStripButton
            // 
            this.previousAreaToolStripButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.previousAreaToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.previousAreaToolStripButton, "previousAreaToolStripButton");
            this.previousAreaToolStripButton.Name = "previousAreaToolStripButton";
            this.previousAreaToolStripButton.Click += new System.EventHandler(this.previousAreaToolStripButton_Click);
            // 
            // acceptButton
            // 
            resources.ApplyResources(this.acceptButton, "acceptButton");
            this.acceptButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.acceptButton.Name = "acceptButton";
            this.acceptButton.UseVisualStyleBackColor = true;
            // 
            // recognitionButton
            // 
            resources.ApplyResources(this.recognitionButton, "recognitionButton");
            this.recognitionButton.Name = "recognitionButton";
            this.recognitionButton.UseVisualStyleBackColor = true;
            this.recognitionButton.Click += new System.EventHandler(this.recognitionButton_Click);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // correctButton
            // 
            resources.ApplyResources(this.correctButton, "correctButton");
            this.correctButton.Name = "correctButton";
            this.correctButton.UseVisualStyleBackColor = true;
            this.correctButton.Click += new System.EventHandler(this.correctButton_Click);
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.recognitionButton, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.helpButton, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.acceptButton, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.cancelButton, 2, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.correctButton, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.resultText, 0, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // ImageRecognitionResultForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.tableLayoutPanel2);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.areaPanel);
            this.Controls.Add(this.detectTextLabel);
            this.Controls.Add(this.pagePanel);
            this.Controls.Add(this.detectAreaLabel);
            this.Controls.Add(this.pageViewLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.KeyPreview = true;
            this.MinimizeBox = false;
            this.Name = "ImageRecognitionResultForm";
            this.ShowInTaskbar = false;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ImageRecognitionResultForm_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.pageImagePicture)).EndInit();
            this.pageToolStrip.ResumeLayout(false);
            this.pageToolStrip.PerformLayout();
            this.pagePanel.ResumeLayout(false);
            this.pagePanel.PerformLayout();
            this.areaPanel.ResumeLayout(false);
            this.areaPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.areaImagePicture)).EndInit();
            this.areaToolStrip.ResumeLayout(false);
            this.areaToolStrip.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Corner points of the current hit in image pixels; an empty array means there is no
        /// polygon to draw.
        /// </summary>
        Point[] detectedArea = new Point[0];
        /// <summary>
        /// Pixel rectangle of the current hit; Empty means there is no hit, and both paint paths
        /// check for it.
        /// </summary>
        Rectangle detectedRect = Rectangle.Empty;

        /// <summary>
        /// Drag points in the page picture's client coordinates, set by the mouse handlers.
        /// </summary>
        PointF ptBegin = PointF.Empty;
        PointF ptEnd = PointF.Empty;
        /// <summary>
        /// One rectangle per page in inches, holding the whole page, the configured area or the
        /// dragged area.
        /// </summary>
        List<RectangleF> targetArea = new List<RectangleF>();
        /// <summary>
        /// One corrected text per page, saved by the correct button; an empty string means none has
        /// been saved.
        /// </summary>
        List<string> correctedText = new List<string>();
        bool dragging;
        /// <summary>
        /// Zero-based index of the page currently shown.
        /// </summary>
        int pageIndex;

        /// <summary>
        /// Index of the current hit among the filter's properties, reset to 0 on each recognition
        /// run.
        /// </summary>
        int areaIndex;
        IImageDatabase imageDb;

        /// <summary>
        /// Loaded by CreateFilter and shared by every recognition and navigation method.
        /// </summary>
        IImageFilter filter;

        IContainer components;
        Label pageViewLabel;
        PictureBox pageImagePicture;
        Label detectAreaLabel;
        ToolStrip pageToolStrip;
        ToolStripButton previousPageToolStripButton;
        ToolStripButton nextPageToolStripButton;
        ToolStripLabel pageInfoToolStripLabel;
        Panel pagePanel;
        TextBox resultText;
        Label detectTextLabel;

        Panel areaPanel;
        ToolStrip areaToolStrip;
        ToolStripButton previousAreaToolStripButton;
        ToolStripButton nextAreaToolStripButton;
        ToolStripLabel detectedAreaToolStripLabel;
        PictureBox areaImagePicture;
        Button acceptButton;
        Button recognitionButton;
        Button cancelButton;
        Button correctButton;
        Button helpButton;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;
    }
}
