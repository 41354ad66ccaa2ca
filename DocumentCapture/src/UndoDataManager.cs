/*
 * Keeps a one-step undo snapshot of an image database: the page order as Guids plus temp-file
 * copies of the targeted pages' images and properties. AddUndoData captures a snapshot and
 * discards the older one. Undo removes pages that are not in the saved order, then writes back the
 * saved images and properties, reinserting missing pages at their recorded position through the
 * caller's callback. ClearQueue and Dispose delete the temp files.
 */
using Mivolix.Imaging.IO;
using System;
using System.IO;
using System.Collections.Generic;
using Mivolix.DocumentCaptureCore.ImagingCore;
using System.ComponentModel;

namespace DocumentCapture
{
	class UndoDataManager : IDisposable
	{
		private List<UndoData> undoDataList = new List<UndoData>();

		private const int MaxUndoCount = 1;

		private void AddUndoData(UndoData data)
		{
			// With a limit of one, each new snapshot evicts the previous one and deletes its temp
			// files.
			if (undoDataList.Count >= MaxUndoCount) {
				undoDataList[0].Delete();
				undoDataList.RemoveAt(0);
			}
			undoDataList.Add(data);
		}

		public bool CanUndo {
			get {
				return undoDataList.Count > 0;
			}
		}

		public void AddUndoData(ImageDatabase imageDatabase, int[] targetData, ProgressChangedEventHandler progressHandler)
		{
			List<Guid> guidList = new List<Guid>();
			for (int i = 0; i < imageDatabase.ItemCount; i++) {
				// An item whose Id cannot be read or cast is skipped silently, which leaves
				// guidList shorter than ItemCount.
				try {
					guidList.Add((Guid)imageDatabase.GetImageProperty(i, "Id"));
				} catch (Exception) { }
			}

			List<IImageFile> files = new List<IImageFile>();
			// Target pages are copied only when every item yielded an Id; otherwise the snapshot
			// keeps a shorter order table and no files.
			if (guidList.Count == imageDatabase.ItemCount) {
				foreach (int index in targetData) {
					files.Add(imageDatabase.GetImageFile(index));
				}
			}
			AddUndoData(new UndoData(guidList.ToArray(), files.ToArray(), progressHandler));
		}


		public void Undo(ImageDatabase imageDatabase, Action<Guid>deletePage, Action<int, string, bool, Dictionary<string, object>> InsertPage)
		{
			if (undoDataList.Count == 0) {
				return;
			}
			// Only the newest snapshot is applied, and it is removed from the list afterwards.
			UndoData data = undoDataList[undoDataList.Count - 1];
			Guid[]itemGuids = data.GetItemGuidTable();
			// Pages added after the snapshot are removed first, so the remaining pages are a
			// subset of the saved order before any reinsertion.
			DeleteUnknownFiles(imageDatabase, itemGuids, deletePage);
			foreach (var id in data.Items) {
				var fileName = data.GetFile(id);
				var property = data.GetProperties(id);
				// A page that still exists has its image and saved properties overwritten in
				// place; a deleted page is reinserted at its saved index, and an id not found in
				// the table is skipped.
				if (imageDatabase.ContainsImage(id)) {
					imageDatabase.SetImage(id, fileName, true);
					foreach (string key in property.Keys) {
						imageDatabase.SetImageProperty(imageDatabase.FindIndex(id), key, property[key]);
					}
				} else {
					int index = FindOriginalPosition(itemGuids, id);
					if (index >= 0) {
						InsertPage(index, fileName, true, property);
					}
				}
			}
			undoDataList.Remove(data);
		}

		class UndoDataInfo
		{
			public string fileName;
			public Dictionary<string, object>propertyDictionary = new Dictionary<string, object>();
		}

		class UndoData
		{
			private Guid[] idTable;
			private Dictionary<Guid, UndoDataInfo> undoData = new Dictionary<Guid, UndoDataInfo>();

			public UndoData(Guid[] imageDatabaseIdTable, IImageFile[] files, ProgressChangedEventHandler progressHandler)
			{
				this.idTable = imageDatabaseIdTable;
				var finishedCount = 0;
				foreach(IImageFile file in files) {
					// Multi-page files are rendered to a bitmap and saved as a PNG temp file,
					// while others are copied byte for byte. Progress is raised only on this
					// branch: with three files, a multi-page first file reports (0+1)*100/3 = 33.
					if (HasMultiPage(file)) {
						var image = file.GetBitmap();
						if (image == null) {
							throw new InvalidOperationException();
						}
						if (progressHandler != null) {
							progressHandler(this, new ProgressChangedEventArgs((finishedCount + 1) * 100 / files.Length, null));
						}
						finishedCount++;
						string fileName = ProjectUtility.GetTempFileName();
						ProjectUtility.SaveAsPng(image, fileName);
						var info = new UndoDataInfo() { fileName = fileName };
						foreach (var key in file.GetPropertyKeys()) {
							info.propertyDictionary[key] = file.GetProperty(key);
						}
						undoData[(Guid)file.GetProperty("Id")] = info;
					} else {
						string fileName = ProjectUtility.GetTempFileName();
						File.Copy(file.FileName, fileName, true);
						var info = new UndoDataInfo() { fileName = fileName };
						foreach (var key in file.GetPropertyKeys()) {
							info.propertyDictionary[key] = file.GetProperty(key);
						}
						undoData[(Guid)file.GetProperty("Id")] = info;
					}
				}
			}

			/// <summary>
			/// A missing, non-bool or throwing "HasMultiPage" property counts as single-page.
			/// </summary>
			private bool HasMultiPage(IImageFile file)
			{
				try {
					var prop = file.GetProperty("HasMultiPage");
					if (prop is bool) {
						return (bool)prop;
					}
				} catch {
				}
				return false;
			}

			internal void Delete()
			{
				// Files that no longer exist are skipped and IOExceptions are ignored, so deletion
				// is best effort.
				foreach (var info in undoData.Values) {
					try {
						if (File.Exists(info.fileName)) {
							File.Delete(info.fileName);
						}
					} catch(IOException) {
					}
				}
			}

			internal Guid[] GetItemGuidTable()
			{
				return idTable;
			}

			public IEnumerable<Guid>Items {
				get {
					foreach(var key in undoData.Keys) {
						yield return key;
					}
				}
			}

			internal string GetFile(Guid id)
			{
				return undoData[id].fileName;
			}

			internal Dictionary<string, object> GetProperties(Guid id)
			{
				return undoData[id].propertyDictionary;
			}
		}

		/// <summary>
		/// Linear search; -1 means the id was not in the saved order.
		/// </summary>
		private static int FindOriginalPosition(Guid[] itemGuids, Guid id)
		{
			for (int i = 0; i < itemGuids.Length; i++) {
				if (id == itemGuids[i]) {
					return i;
				}
			}
			return -1;
		}

		private static void DeleteUnknownFiles(ImageDatabase imageDatabase, Guid[]itemGuids, Action<Guid> DeletePage)
		{
			var dictionary = new Dictionary<Guid, string>();
			foreach(var g in itemGuids) {
				dictionary[g] = string.Empty;
			}
			int i = 0;
			// The scan restarts at 0 after each deletion because removing a page shifts later
			// indices. With saved ids A,B and current pages A,X,B, X at index 1 is deleted, then
			// A,B are rescanned.
			while (i < imageDatabase.ItemCount) {
				var itemGuid = (Guid)imageDatabase.GetImageProperty(i, "Id");
				if (!dictionary.ContainsKey(itemGuid)) {
					DeletePage(itemGuid);
					i = 0;
				} else {
					i++;
				}
			}
		}


		/// <summary>
		/// Deletes every snapshot's temp files before emptying the list.
		/// </summary>
		public void ClearQueue()
		{
			foreach(var data in undoDataList) {
				data.Delete();
			}
			undoDataList.Clear();
		}

		#region IDisposable メンバ

		public void Dispose()
		{
			ClearQueue();
		}

		#endregion

	}
}
