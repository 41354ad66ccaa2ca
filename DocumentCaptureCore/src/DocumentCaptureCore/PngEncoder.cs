namespace DocumentCaptureCore
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.IO;
	using Mivolix.DocumentCaptureCore;
	using Mivolix.DocumentCaptureCore.ImagingCore;
	using Mivolix.Imaging.IO;

	/// <summary>
	/// Encoder for PNG
	/// </summary>
	internal class PngEncoder : IFileEncoder
	{
		/// <summary>
		/// Set by Cancel and read only at the start of each file's try block, so a file already
		/// being written finishes first.
		/// </summary>
		private bool cancelRequested;
		private List<IImageFile> files = new List<IImageFile>();

		///////////////////////////////////////////////////////////////////////
		#region IFileEncoder interface implementation

		/// <summary>
		/// Register the image file to save when the Save method is called. 
		/// This method should be called as many time as there is image file to save.
		/// </summary>
		/// <param name="imageFile">PNG image to save</param>
		public void AddFile(IImageFile imageFile)
		{
			// Index in this list is the index passed to CreateFileName, so add order decides file
			// names.
			files.Add(imageFile);
		}

		/// <summary>
		/// Cancel request
		/// </summary>
		public void Cancel()
		{
			this.cancelRequested = true;
		}

		/// <summary>
		/// Notify progress
		/// </summary>
		public event ProgressChangedEventHandler ProgressChanged;

		/// <summary>
		/// Save registered images.
		/// </summary>
		/// <param name="nameSource">Generator of file name 
		/// that will be used to save images.</param>
		/// <param name="nameStore">Store to keep the file name generated</param>
		public void Save(IFileNameGenerator nameSource, IFileNameStore nameStore)
		{
			// The loop runs to the end of the list; a cancel request stops it between files.
			for (int index = 0; index < files.Count; index++) {
				string fname = string.Empty;
				try {
					// Create output file name
					fname = nameSource.CreateFileName(index);
				} catch (SkipFileSaveException sfse) {
					DCPLog.Info(sfse?.Message);
					continue;
				} catch (OperationCanceledException) {
					// Rethrown here so cancellation is not wrapped in the IOException below.
					throw;
				}

				try {
					if (this.cancelRequested) {
						break;
					}

					if (string.IsNullOrEmpty(fname)) {
						// Any failure inside this block, this empty-name case included, becomes an
						// IOException with source "PNG Error" and ends the whole save.
						throw new Exception();
					}

					// Retrieve the bitmap
					var bmp = this.files[index].GetBitmap();
					var encoderParam = new Dictionary<string, string>();

					// The extension is added here, so name generators return names without ".png".
					fname += ".png";
					// Encoder
					DcBitmapEncoder.Save(bmp, fname, ImageFileType.Png, encoderParam);

					// Notification
					ProgressChanged?.Invoke(null, new ProgressChangedEventArgs(index * 100 / files.Count, fname));

					// Adding to the store
					nameStore.AddFileName(fname);
				} catch (Exception ex) {
					throw new IOException("PNG Error", ex) { Source = "PNG Error" };
				}
			}
		}

		/// <summary>
		/// Set encoding property
		/// </summary>
		/// <param name="key">Property name</param>
		/// <param name="value">Property value</param>
		public void SetEncoderProperty(string key, object value)
		{
		}
		#endregion
	}
}
