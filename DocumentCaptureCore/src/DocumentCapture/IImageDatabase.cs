using Mivolix.DocumentCaptureCore.ImagingCore;
using Mivolix.Imaging.IO;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DocumentCapture
{
	/// <summary>
	/// Per-image store addressed by a zero-based index below ItemCount; properties are keyed per
	/// index by keyword.
	/// </summary>
	public interface IImageDatabase
	{
		// PUBLIC MEMBERS
		/// <summary>
		/// Stores an image property.
		/// </summary>
		/// <param name="index">An index value.</param>
		/// <param name="keyword">An property keyword.</param>
		/// <param name="value">A property value.</param>
		void SetImageProperty(int index, string keyword, object value);
		/// <summary>
		/// Retrieves an image property.
		/// </summary>
		/// <param name="index">An index value.</param>
		/// <param name="keyword">An property keyword.</param>
		object GetImageProperty(int index, string keyword);
		/// <summary>
		/// Retrieves an image property keys.
		/// </summary>
		/// <param name="index">An index value.</param>
		IEnumerable<string> GetImagePropertyKeys(int index);
		/// <summary>
		/// Drops the keyword properties of every image at once.
		/// </summary>
		void ClearAllImageProperties();

		// PUBLIC PROPERTY

		/// <summary>
		/// Retrieves the number of items in the database.
		/// </summary>
		int ItemCount { get; }
		/// <summary>
		/// Retrieves an image.
		/// </summary>
		/// <param name="imageIndex">An image index.</param>
		/// <returns>An image, if successful; null otherwise.</returns>
		IBitmapImage GetImage(int imageIndex);
		/// <summary>
		/// Retrieves the size of an image.
		/// </summary>
		/// <param name="imageIndex">An image index.</param>
		DcSize GetImageSize(int imageIndex);
		/// <summary>
		/// Retrieves the horizontal resolution, in dots per inch, of an image.
		/// </summary>
		/// <param name="imageIndex">An image index.</param>
		float GetResolutionX(int imageIndex);
		/// <summary>
		/// Retrieves the vertical resolution, in dots per inch, of an image.
		/// </summary>
		/// <param name="imageIndex">An image index.</param>
		float GetResolutionY(int imageIndex);
		/// <summary>
		/// Retrieves the pixel format of an image.
		/// </summary>
		/// <param name="imageIndex">An image index.</param>
		DcPixelFormats GetPixelFormat(int imageIndex);

		// PUBLIC FUNCTION

		/// <summary>
		/// Creates lock object.
		/// </summary>
		IImageDatabaseLock CreateCacheLock();
		/// <summary>
		/// 画像DBのインデックスから画像ファイルを返す
		/// </summary>
		/// <param name="i">画像DBのインデックス</param>
		IImageFile GetImageFile(int i);
		/// <summary>
		/// Awaitable step reporting success as a bool.
		/// </summary>
		Task<bool> FinalizePreJpegCompression();
		/// <summary>
		/// The list gives a new index sequence for the stored images; false reports that it was not
		/// applied.
		/// </summary>
		bool ApplyOrderModifier(List<int> order);
		/// <summary>
		/// Applies the listed modifiers to the stored properties; false reports that it was not
		/// applied.
		/// </summary>
		bool ApplyPropteryModifier(List<ModifierType> order);
	}

	/// <summary>
	/// Disposable, so a using block can bound a held lock.
	/// </summary>
	public interface IImageDatabaseLock : IDisposable
	{
		/// <summary>
		/// Pair each Lock with an Unlock.
		/// </summary>
		void Lock();
		void Unlock();
	}
}
