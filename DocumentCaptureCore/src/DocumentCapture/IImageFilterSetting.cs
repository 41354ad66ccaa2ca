using System;
using Mivolix.Imaging.Filter;

namespace DocumentCapture
{
	/// <summary>
	/// Defines a set of features that an image filter setting should have.
	/// </summary>
	public interface IImageFilterSetting : ICloneable
	{
		/// <summary>
		/// Creates a filter.
		/// </summary>
		IImageFilter CreateFilter();
		/// <summary>
		/// Retrieves the plugin's GUID.
		/// </summary>
		Guid TypeId
		{
			// Identifies the filter type, shared by every setting of that type.
			get;
		}
		/// <summary>
		/// Writes the setting of the object on an INI file.
		/// </summary>
		/// <param name="fileName">An INI file name.</param>
		/// <param name="sectionName">An INI section name.</param>
		void Save(string fileName, string sectionName);
		/// <summary>
		/// Reads the setting from an INI file.
		/// </summary>
		/// <param name="fileName">An INI file name.</param>
		/// <param name="sectionName">An INI section name.</param>
		void Load(string fileName, string sectionName);
		/// <summary>
		/// Create a unique index key.
		/// </summary>
		void CreateUniqueIndexKey();
		/// <summary>
		/// Retrieves an index key used to identify the current image filter.
		/// </summary>
		Guid IndexKey
		{
			// Identifies this setting instance, unlike TypeId which is per type;
			// CreateUniqueIndexKey replaces it.
			get;
		}

	}
}
