/*
 * Splits pages of an ImageDatabase into two halves, either top and bottom or left and right.
 * DoCommand stores the caller's insert callback and then runs the subclass split. Each half is
 * saved as a temporary PNG and passed to that callback, and then the entry at index + 2 is
 * removed. CopyImage moves pixels row by row from a source region into a new bitmap.
 */
using System;
using System.Collections.Generic;
using Mivolix.DocumentCaptureCore;
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace DocumentCapture {
    class SplitCommand : IImageCommand {
        protected ImageDatabase imageDatabase;
        protected int[] items;
        private Action<int, string, bool, Dictionary<string, object>> InsertPage;

        // 画像を入れる
        protected void InsertImage(int index, IBitmapImage bmp, Dictionary<string, object> prop) {
            // Each half goes to its own temporary PNG file. The callback receives that path, true,
            // and the copied properties.
            string tempFile = ProjectUtility.GetTempFileName();
            ProjectUtility.SaveAsPng(bmp, tempFile);
            InsertPage(index, tempFile, true, prop);
        }

        // イメージをある点からコピーする
        protected static void CopyImage(IBitmapImage destImage, IBitmapImage srcImage, DcRectangle rectangle) {
            if (destImage.BackBufferStride == 0 || srcImage.BackBufferStride == 0)
                throw new System.OperationCanceledException(); // SplitImageAfterAutoCropを外で行った時にここを通る

            // The row buffer starts at four bytes per pixel and grows to the destination stride if
            // that is larger. For example, width 100 gives 400 bytes, and a 404-byte stride
            // replaces the buffer with a 404-byte one.
            byte[] rowData = new byte[destImage.PixelWidth * 4]; // BGRAで決め打ち
            for (int y = 0; y < rectangle.Height; ++y) {
                if (rowData.Length < destImage.BackBufferStride) {
                    rowData = new byte[destImage.BackBufferStride]; // BGRAで決め打ち
                }
                // Each pass reads the source row at X, Y + y and writes it to row y, column 0, of
                // the destination. The destination must therefore be at least rectangle.Width by
                // rectangle.Height.
                srcImage.CopyPixels(new DcRectangle(rectangle.X, rectangle.Y + y, rectangle.Width, 1), rowData, srcImage.BackBufferStride, 0, srcImage.PixelFormat);
                destImage.WritePixels(new DcRectangle(0, y, rectangle.Width, 1), rowData, destImage.BackBufferStride); // BGRAで決め打ち
            }
        }
        protected virtual void DoSplitCommand() {
        }
        public void DoCommand(Action<int, string, bool, Dictionary<string, object>> insertPage) {
            // The callback must be stored first because InsertImage calls it during
            // DoSplitCommand.
            InsertPage = insertPage;
            DoSplitCommand();
        }
    }
    class VerticalSplitCommand : SplitCommand {
        public VerticalSplitCommand(ImageDatabase database, int[] items) {
            imageDatabase = database;
            this.items = items;
        }

        protected override void DoSplitCommand() {
            // Positions are turned into Ids before any split because the inserts and removals can
            // shift positions. Each index is then looked up afresh for its Id.
            List<Guid> ids = new List<Guid>();
            for (int i = 0; i < items.Length; i++) {
                ids.Add((Guid)imageDatabase.GetImageProperty(items[i], "Id"));
            }
            foreach (Guid id in ids) {
                var bmp = imageDatabase.GetImage(id);
                if (bmp.PixelHeight < 2)
                    continue; // このイメージの画像は分けない

                int index = imageDatabase.FindIndex(id);
                var properties = new Dictionary<string, object>();
                // All properties of the original page are copied once and passed with both halves.
                foreach (string key in imageDatabase.GetImagePropertyKeys(index)) {
                    properties[key] = imageDatabase.GetImageProperty(index, key);
                }
                int h = 0;
                // The top half gets the integer half of the height and the bottom half gets the
                // rest, so a 101-pixel page splits into 50 and 51 rows.
                using (var up = DcBitmapFactory.CreateBitmap(bmp.PixelWidth, bmp.PixelHeight / 2, bmp.HorizontalResolution, bmp.VerticalResolution,
                                                  bmp.PixelFormat)) {
                    h = up.PixelHeight; // 切る位置ってのはこれ
                    CopyImage(up, bmp, new DcRectangle(0, 0, bmp.PixelWidth, h));
                    InsertImage(index, up, properties);
                }

                using (var down = DcBitmapFactory.CreateBitmap(bmp.PixelWidth, bmp.PixelHeight - h, bmp.HorizontalResolution, bmp.VerticalResolution,
                                                  bmp.PixelFormat)) {
                    CopyImage(down, bmp, new DcRectangle(0, h, bmp.PixelWidth, down.PixelHeight));
                    // The halves are inserted at index and index + 1. Index + 2 is where the
                    // original page ends up when both inserts land in this database.
                    InsertImage(index + 1, down, properties);
                    this.imageDatabase.RemoveAt(index + 2);
                }
            }
        }
    }
    class HorizontalSplitCommand : SplitCommand {
        public HorizontalSplitCommand(ImageDatabase database, int[] items) {
            imageDatabase = database;
            this.items = items;
        }

        protected override void DoSplitCommand() {
            List<Guid> ids = new List<Guid>();
            for (int i = 0; i < items.Length; i++) {
                ids.Add((Guid)imageDatabase.GetImageProperty(items[i], "Id"));
            }

            foreach (Guid id in ids) {
                var bmp = imageDatabase.GetImage(id);
                int index = imageDatabase.FindIndex(id);
                if (bmp.PixelWidth < 2)
                    continue; // このイメージの画像は分けない

                var properties = new Dictionary<string, object>();
                foreach (string key in imageDatabase.GetImagePropertyKeys(index)) {
                    properties[key] = imageDatabase.GetImageProperty(index, key);
                }
                int w = 0;
                // The left half gets the integer half of the width and the right half gets the
                // rest, so a 7-pixel-wide page becomes 3 and 4 pixels.
                using (var left = DcBitmapFactory.CreateBitmap(bmp.PixelWidth / 2, bmp.PixelHeight, bmp.HorizontalResolution, bmp.VerticalResolution,
                                           bmp.PixelFormat)) {
                    w = left.PixelWidth;
                    CopyImage(left, bmp, new DcRectangle(0, 0, w, bmp.PixelHeight));
                    InsertImage(index, left, properties);
                }

                using (var right = DcBitmapFactory.CreateBitmap(bmp.PixelWidth - w, bmp.PixelHeight, bmp.HorizontalResolution, bmp.VerticalResolution,
                                            bmp.PixelFormat)) {
                    CopyImage(right, bmp, new DcRectangle(w, 0, right.PixelWidth, bmp.PixelHeight));
                    InsertImage(index + 1, right, properties);
                    // As in the vertical split, the entry two places past the original position is
                    // removed after both inserts.
                    this.imageDatabase.RemoveAt(index + 2);
                }
            }
        }
    }
}
