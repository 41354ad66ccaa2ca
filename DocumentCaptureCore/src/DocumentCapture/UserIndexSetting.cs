/*
 * Keeps an ordered list of index filter settings (barcode, OCR, passport and TD1 document) and
 * persists it to an INI file through IniDocument. Load and Save use either the top-level
 * "UserIndex" section with "UserIndex.ItemN" item sections, or the same names prefixed by a parent
 * section. Each item reads and writes its own keys in its section, and only the item count and
 * TypeId are handled here. GetValidIndexNumber and Delete(Guid, int) work on the per-type index
 * number that each item reports through GetIndex, not on list positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;
using Mivolix.DocumentCaptureCore.ImagingCore;
namespace DocumentCapture
{
	public class UserIndexSetting
	{
		private const string SaveKey = "UserIndex";
		private const string ItemCountKey = "ItemCount";
		private const string TypeIdKey = "TypeId";
		/// <summary>
		/// Upper bounds for the free-number search in GetValidIndexNumber: numbers 0–9 normally,
		/// 0–19 once a passport or TD1 item of the requested type exists.
		/// </summary>
		private const int IndexMaxSize = 10;
		private const int IndexMaxSizeForMRZ = 20;

		public int FilterCount
		{
			get { return items.Count; }
		}

		/// <summary>
		/// List order is the order used by GetItem, the Move methods and the ItemN section
		/// numbering on save.
		/// </summary>
		private List<IImageFilterSetting> items = new List<IImageFilterSetting>();

		public UserIndexSetting()
		{
		}

		public UserIndexSetting(String fileName)
		{
			Load(fileName);
		}

		/// <summary>
		/// Copyコンストラクタ
		/// </summary>
		/// <param name="userIndexSetting">コピー元のインスタンス</param>
		public UserIndexSetting(UserIndexSetting userIndexSetting)
		{
			for (int i = 0; i < userIndexSetting.FilterCount; i++)
			{
				// Each item is copied with Clone and cast back, so the new instance does not share
				// the source's list.
				items.Add((IImageFilterSetting)(userIndexSetting.GetItem(i)).Clone());
			}
		}

		/// <summary>
		/// フィルタを追加する
		/// </summary>
		/// <param name="filter">フィルタ</param>
		public void AddFilter(IImageFilterSetting filter)
		{
			if (filter != null)
			{
				// Null filters are ignored instead of being added.
				items.Add(filter);
			}
		}

		/// <summary>
		/// フィルタの一覧を取得する
		/// </summary>
		/// <returns>フィルタの一覧</returns>
		public IEnumerable<IImageFilterSetting> Items
		{
			get { return items; }
		}

		/// <summary>
		/// 指定位置のフィルタを取得する
		/// </summary>
		/// <param name="index">位置</param>
		/// <returns>取得したフィルタ</returns>
		public IImageFilterSetting GetItem(int index)
		{
			// An out-of-range index yields null instead of an exception.
			if (index < 0 || index >= items.Count)
			{
				return null;
			}

			return items[index];
		}

		/// <summary>
		/// 指定位置のフィルタの対象領域を取得する
		/// </summary>
		/// <param name="index">位置</param>
		/// <returns>取得した領域、フィルタが無い場合はサイズが0の領域</returns>
		public DcRectangleF GetRectangle(int index)
		{
			// A default rectangle is returned for an out-of-range index or an item of none of the
			// four handled types.
			DcRectangleF rect = new DcRectangleF();
			if (index < 0 || index >= items.Count)
			{
				return rect;
			}

			IImageFilterSetting item = items[index];
			// The type checks are independent, so if an item matched more than one, the last
			// matching assignment would win.
			if (item is BarcodeFilterSetting)
			{
				rect = ((item as BarcodeFilterSetting).BarcodeSettings.TargetArea);
			}

			if (item is OcrFilterSetting)
			{
				rect = ((item as OcrFilterSetting).OcrSettings.TargetArea);
			}

			if(item is PassportFilterSetting)
			{
				rect = ((item as PassportFilterSetting).PassportSettings.TargetArea);
			}

			if (item is TD1DocFilterSetting)
			{
				rect = ((item as TD1DocFilterSetting).TD1DocSettings.TargetArea);
			}

			return rect;
		}

		/// <summary>
		/// 利用可能な最初インデックス位置を取得する
		/// </summary>
		/// <returns>利用可能なインデックス、見つからない場合は-1</returns>
		public int GetValidIndexNumber(Guid type)
		{
			// Finds the lowest number not used by items of the given type; e.g. barcode items
			// numbered 0, 1 and 3 give 2, and all of 0–9 taken gives -1.
			int index = -1;
			bool mrz = false;
			List<int> numbers = new List<int>();
			foreach (var item in items)
			{
				if (item.TypeId == type)
				{
					if (item is BarcodeFilterSetting)
					{
						BarcodeFilterSetting setting = item as BarcodeFilterSetting;
						numbers.Add(setting.GetIndex());
					}

					if (item is OcrFilterSetting)
					{
						OcrFilterSetting setting = item as OcrFilterSetting;
						numbers.Add(setting.GetIndex());
					}

					if (item is PassportFilterSetting)
					{
						PassportFilterSetting setting = item as PassportFilterSetting;
						numbers.Add(setting.GetIndex());
						mrz = true;
					}

					if (item is TD1DocFilterSetting)
					{
						TD1DocFilterSetting setting = item as TD1DocFilterSetting;
						numbers.Add(setting.GetIndex());
						mrz = true;
					}
				}
			}

			// A single passport or TD1 item among the matches widens the search range from 10 to
			// 20 numbers.
			if (mrz)
			{
				for (int i = 0; i < IndexMaxSizeForMRZ; i++)
				{
					if (!numbers.Contains(i))
					{
						index = i;
						break;
					}
				}
			}
			else
			{
				for (int i = 0; i < IndexMaxSize; i++)
				{
					if (!numbers.Contains(i))
					{
						index = i;
						break;
					}
				}
			}
			return index;
		}

		/// <summary>
		/// 指定のものを削除する
		/// </summary>
		/// <param name="index"></param>
		public void Delete(int index)
		{
			if (index < 0 || index >= items.Count)
			{
				return;
			}

			items.RemoveAt(index);
		}

		/// <summary>
		/// 指定のTYPEの指定のindex番号のフィルタを削除する
		/// </summary>
		/// <param name="type"></param>
		/// <param name="number"></param>
		public void Delete(Guid type, int number)
		{
			// Only the first item of the type whose number matches is removed; with no match the
			// list is unchanged.
			IImageFilterSetting filterToRemove = null;

			foreach (var item in items)
			{
				if (item.TypeId == type)
				{
					if ((item is BarcodeFilterSetting) && ((item as BarcodeFilterSetting).GetIndex() == number))
					{
						filterToRemove = item;
						break;
					}

					if ((item is OcrFilterSetting) && ((item as OcrFilterSetting).GetIndex() == number))
					{
						filterToRemove = item;
						break;
					}

					if ((item is PassportFilterSetting) && ((item as PassportFilterSetting).GetIndex() == number))
					{
						filterToRemove = item;
						break;
					}

					if ((item is TD1DocFilterSetting) && ((item as TD1DocFilterSetting).GetIndex() == number))
					{
						filterToRemove = item;
						break;
					}
				}
			}

			if (filterToRemove != null)
			{
				items.Remove(filterToRemove);
			}

			return;
		}

		/// <summary>
		/// 指定の位置のものを一つ上に移動する
		/// </summary>
		/// <param name="index">指定位置</param>
		public void MoveUpIndex(int index)
		{
			// index must be between 1 and Count-1, otherwise the List indexer throws
			// ArgumentOutOfRangeException.
			IImageFilterSetting tmp = items[index];
			items[index] = items[index - 1];
			items[index - 1] = tmp; ;
		}

		/// <summary>
		/// 指定の位置のものを一つ下に移動する
		/// </summary>
		/// <param name="index">指定位置</param>
		public void MoveDownIndex(int index)
		{
			// index must be between 0 and Count-2, otherwise the List indexer throws
			// ArgumentOutOfRangeException.
			IImageFilterSetting tmp = items[index];
			items[index] = items[index + 1];
			items[index + 1] = tmp; ;
		}

		/// <summary>
		/// 指定ファイルから読み込む
		/// </summary>
		/// <param name="fileName">ファイル名</param>
		public void Load(String fileName)
		{
			IniDocument ini = new IniDocument();
			ini.Load(fileName);
			// A missing ItemCount counts as 0, which leaves the list empty after the Clear below.
			int itemCount = ini.GetValueAsInt(UserIndexSetting.SaveKey, UserIndexSetting.ItemCountKey, 0);
			items.Clear();

			for (int i = 0; i < itemCount; i++)
			{
				string section = "UserIndex.Item" + i.ToString(CultureInfo.InvariantCulture);
				// A missing TypeId becomes Guid.Empty and the slot is skipped; a value that is not
				// a GUID makes the Guid constructor throw FormatException.
				Guid type = new Guid(ini.GetValueAsString(section, UserIndexSetting.TypeIdKey, Guid.Empty.ToString()));
				if (type != Guid.Empty)
				{
					IImageFilterSetting item = null;
					// Types the factory returns null for are skipped, so later items move up in
					// list position.
					item = SeparationFilterFactory.Create(type);
					if (item != null)
					{
						// The item reads its own keys from the same file under this section name.
						item.Load(fileName, section);
						items.Add(item);
					}
				}

			}
		}

		/// <summary>
		/// IniDocumentの親セクションの下からUserIndex設定を読み込む
		/// </summary>
		/// <param name="fileName"></param>
		internal void Load(string fileName, string parentSection)
		{
			IniDocument ini = new IniDocument();
			ini.Load(fileName);
			// Same procedure as Load(string), with every section name prefixed by parentSection;
			// e.g. parent "A" reads the count from "A.UserIndex" and items from
			// "A.UserIndex.Item0" and onward.
			string userIndexSection = parentSection + ".UserIndex";
			int itemCount = ini.GetValueAsInt(userIndexSection, UserIndexSetting.ItemCountKey, 0);
			items.Clear();

			for (int i = 0; i < itemCount; i++)
			{
				string section = parentSection + ".UserIndex.Item" + i.ToString(CultureInfo.InvariantCulture);
				Guid type = new Guid(ini.GetValueAsString(section, UserIndexSetting.TypeIdKey, Guid.Empty.ToString()));
				if (type != Guid.Empty)
				{
					IImageFilterSetting item = null;
					item = SeparationFilterFactory.Create(type);
					if (item != null)
					{
						item.Load(fileName, section);
						items.Add(item);
					}
				}
			}
		}

		/// <summary>
		/// 指定のファイルに保存する
		/// </summary>
		/// <param name="fileName">ファイル名</param>
		public void Save(String fileName)
		{
			IniDocument ini = new IniDocument();
			// The existing file is loaded first so other sections are kept when the count is
			// written back.
			ini.Load(fileName);
			ini.SetValueAsInt(UserIndexSetting.SaveKey, UserIndexSetting.ItemCountKey, items.Count);
			// The count is saved before the loop, so this IniDocument is finished with the file
			// before each item writes its own section to it.
			ini.Save(fileName);

			for (int i = 0; i < items.Count; i++)
			{
				string section = "UserIndex.Item" + i.ToString(CultureInfo.InvariantCulture);
				items[i].Save(fileName, section);
			}
		}

		/// <summary>
		/// IniDocumentの親セクションの下にUserIndex設定を保存する
		/// </summary>
		/// <param name="file"></param>
		internal void Save(string file, string parentSetction)
		{
			IniDocument ini = new IniDocument();
			ini.Load(file);
			// Mirrors Save(string) under parentSetction, matching the section names Load(string,
			// string) reads.
			string userIndexSection = parentSetction + ".UserIndex";
			ini.SetValueAsInt(userIndexSection, UserIndexSetting.ItemCountKey, items.Count);
			ini.Save(file);

			for (int i = 0; i < items.Count; i++)
			{
				string section = parentSetction + ".UserIndex.Item" + i.ToString(CultureInfo.InvariantCulture);
				items[i].Save(file, section);
			}
		}

		/// <summary>
		/// Calls Clear on the settings object of each barcode, OCR, passport and TD1 item, matched
		/// by its TypeId against each type's static id.
		/// </summary>
		public void RemoveTempImages()
		{
			foreach (var item in items)
			{
				if (item.TypeId == BarcodeFilterSetting.GetTypeId())
				{
					(item as BarcodeFilterSetting)?.BarcodeSettings.Clear();
				}

				if (item.TypeId == OcrFilterSetting.GetTypeId())
				{
					(item as OcrFilterSetting)?.OcrSettings.Clear();
				}

				if (item.TypeId == PassportFilterSetting.GetTypeId())
				{
					(item as PassportFilterSetting)?.PassportSettings.Clear();
				}

				if (item.TypeId == TD1DocFilterSetting.GetTypeId())
				{
					(item as TD1DocFilterSetting)?.TD1DocSettings.Clear();
				}
			}
		}
	}
}
