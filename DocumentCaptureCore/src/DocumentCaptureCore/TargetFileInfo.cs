namespace DocumentCaptureCore
{
	using System.Collections.Generic;
	using Mivolix.Action;

	/// <summary>
	/// Information of the file to be dealt with, from the Job point of view
	/// </summary>
	public class TargetFileInfo : IFileInfo
	{
		private string fileName;
		/// <summary>
		/// Made on the first SetProperty only, so a file that has never been given a property keeps
		/// this null.
		/// </summary>
		private Dictionary<string, object> propDict;

		/// <summary>
		/// The names under which the action plug-ins read the file's folder relative to the save
		/// folder, which the job sets as "RelativeDir": FTP, Google Drive and SharePoint, WebDAV.
		/// </summary>
		private static readonly string[] RelativeDirNames = { "TARGET_DIR", "Path", "SaveFolderPath" };

		/// <summary>
		/// Initializes a new instance of the <see cref="TargetFileInfo"/> class.
		/// </summary>
		/// <param name="file">The file to be handled</param>
		public TargetFileInfo(string file)
		{
			this.fileName = file;
		}

		/// <summary>
		/// Gets the name of the Target file
		/// </summary>
		public string FileName
		{
			get
			{
				return this.fileName;
			}
		}

		/// <summary>
		/// Get property value
		/// </summary>
		/// <param name="name">Name of the property</param>
		/// <returns>Value of the property</returns>
		public object GetProperty(string name)
		{
			// An unknown name and a never-set dictionary both give null, the same as a stored null
			// value.
			if (System.Array.IndexOf(RelativeDirNames, name) >= 0)
			{
				name = "RelativeDir";
			}

			if (this.propDict != null)
			{
				if (this.propDict.ContainsKey(name))
				{
					return this.propDict[name];
				}
			}

			return null;
		}

		/// <summary>
		/// Set property value
		/// </summary>
		/// <param name="key">Property name</param>
		/// <param name="value">value to set on Property</param>
		public void SetProperty(string key, object value)
		{
			if (this.propDict == null)
			{
				this.propDict = new Dictionary<string, object>();
			}

			// The indexer replaces any earlier value under the same key instead of throwing.
			this.propDict[key] = value;
		}
	}
}
