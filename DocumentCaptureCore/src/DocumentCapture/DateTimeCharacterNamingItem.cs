/*
 * Renders a stored timestamp as text for a naming item: one of several date layouts, then
 * optionally a separator and a time layout, and saves and loads those layout choices in an
 * INI-style section. The constructors fix the timestamp and layouts. When no date layout is given,
 * one is chosen from the current UI culture. UpdateTime and the UseCurrentTime flag can replace
 * the timestamp later. ToString checks that flag first, then builds the date text, and appends the
 * separator and time text only when a time layout other than None is set. Save and Load store the
 * three layouts and the folder flag as integers under fixed keys.
 */
namespace DocumentCapture
{
	using System;
	using System.Globalization;


	public class DateTimeCharacterNamingItem : INamingSchemeItem, ICloneable
	{
		public DateTimeCharacterNamingItem(DateTime dateTime)
		{
			this.dateTime = dateTime;
			// The date layout comes from the UI culture. The time layout stays at the enum's
			// default value, and the separator stays Hyphen from its field initializer.
			dateFormat = GetDefaultDateFormat();
			UseCurrentTime = false;
		}

		public DateTimeCharacterNamingItem(DateTime dateTime, DocumentCapture.DateFormat format)
		{
			this.dateTime = dateTime;
			dateFormat = format;
			timeFormat = DocumentCapture.TimeFormat.None;
			UseCurrentTime = false;
		}

		public DateTimeCharacterNamingItem(DateTime dateTime, DateFormat format, TimeFormat timeFormat, DateSeparatorFormat dateSeparatorFormat)
		{
			this.dateTime = dateTime;
			dateFormat = format;
			this.timeFormat = timeFormat;
			this.dateSeparatorFormat = dateSeparatorFormat;
			UseCurrentTime = false;
		}

		/// <summary>
		/// デフォルトコンストラクタ
		/// </summary>
		public DateTimeCharacterNamingItem()
		{
			// The clock is read once, here, so the stored time does not advance unless UpdateTime
			// or UseCurrentTime refreshes it.
			dateTime = DateTime.Now;
			dateFormat = GetDefaultDateFormat();
			UseCurrentTime = false;
		}

		public DateTimeCharacterNamingItem(DateTime dateTime, bool isDirectory)
		{
			this.dateTime = dateTime;
			dateFormat = GetDefaultDateFormat();
			this.isDirectory = isDirectory;
			UseCurrentTime = false;
		}

		/// <summary>ロケールによって初期値を変更する</summary>
		public static DateFormat GetDefaultDateFormat()
		{
			// yyyyMMdd
			CultureInfo ci = CultureInfo.CurrentUICulture;
			// These checks run in order, so Japanese, Korean and any Chinese UI culture get the
			// year-first layout before the US check is reached.
			if (ci.ThreeLetterISOLanguageName == "jpn" ||
				ci.ThreeLetterISOLanguageName == "kor" ||
				ci.TwoLetterISOLanguageName == "zh")
			{
				return DateFormat.YYYYMMDD;
			}

			// MMddyyyy
			if (ci.LCID == 1033/*英語(アメリカ)*/)
			{
				// Only LCID 1033 (English, United States) gets month-first; other English
				// cultures, such as en-GB, fall through to day-first.
				return DateFormat.MMDDYYYY;
			}

			// デフォルト ddMMyyyy
			return DateFormat.DDMMYYYY;
		}

		public DateTimeCharacterNamingItem(
			DateTime dateTime,
			bool isDirectory,
			DocumentCapture.DateFormat dateFormat,
			DocumentCapture.TimeFormat timeFormat,
			DocumentCapture.DateSeparatorFormat dateSeparatorFormat)
		{
			this.dateTime = dateTime;
			this.isDirectory = isDirectory;
			this.dateFormat = dateFormat;
			this.timeFormat = timeFormat;
			this.dateSeparatorFormat = dateSeparatorFormat;
			UseCurrentTime = false;
		}

		#region ToString
		/// <summary>
		/// 文字列表現を返す
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// The refreshed time is written into the field, so it stays after this call and is
			// what Clone or a later ToString with the flag off will see.
			if(UseCurrentTime)
				dateTime = System.DateTime.Now;
			string date = GetDateString();
			
			string sep = GetDateSeparatorString();
			// The separator is placed only between date and time, so it has no effect when the
			// time layout is None. Example: YYYY_MM_DD with Underline and HHdotMMdotSS at 09:05:07
			// gives the dashed date, then "_09.05.07".
			if (TimeFormat != TimeFormat.None)
				return date + sep + GetTimeString();
			return date;
		}

		/// <summary>DateSeparatorを取得する</summary>
		private string GetDateSeparatorString()
		{
			// Any separator value other than the three handled cases keeps this hyphen.
			string sep = "-";
			switch(dateSeparatorFormat)
			{
				case DateSeparatorFormat.Hyphen:		sep = "-"; break;
				case DateSeparatorFormat.Underline:		sep = "_"; break;
				case DateSeparatorFormat.None:			sep = ""; break;
			}
			return sep;
		}

		/// <summary>時刻フォーマットを取得する</summary>
		private string GetTimeString()
		{
			switch (TimeFormat)
			{
				// An unmatched time layout renders like HHMMSS. InvariantCulture keeps the digits
				// and punctuation the same under every culture.
				default:
				case TimeFormat.HHMMSS:				return dateTime.ToString("HHmmss", CultureInfo.InvariantCulture);
				case TimeFormat.HH_MM_SS:			return dateTime.ToString("HH-mm-ss", CultureInfo.InvariantCulture);
				case TimeFormat.HHdotMMdotSS:		return dateTime.ToString("HH.mm.ss", CultureInfo.InvariantCulture);
			}
		}

		/// <summary>日付フォーマットを取得する</summary>
		private string GetDateString()
		{
			switch (dateFormat)
			{
				// An unmatched date layout falls back to yyyyMMdd.
				default:
				case DateFormat.YYYYMMDD:			return dateTime.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
				case DateFormat.YYYY_MM_DD:			return dateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
				case DateFormat.DDMMYYYY:			return dateTime.ToString("ddMMyyyy", CultureInfo.InvariantCulture);
				case DateFormat.DD_MM_YYYY:			return dateTime.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture);
				case DateFormat.MMDDYYYY:			return dateTime.ToString("MMddyyyy", CultureInfo.InvariantCulture);
				case DateFormat.MM_DD_YYYY:			return dateTime.ToString("MM-dd-yyyy", CultureInfo.InvariantCulture);
			}
		}
		#endregion

		#region INamingSchemeItem メンバ

		/// <summary>IsImageMetadata</summary>
		public bool IsImageMetadata
		{
			get
			{
				return false;
			}
		}
		/// <summary>IsDirectory</summary>
		public bool IsDirectory
		{
			get
			{
				return isDirectory;
			}
		}
		/// <summary>TypeId</summary>
		public Guid TypeId
		{
			get
			{
				return typeId;
			}
		}
		public void SetProperty(string key, object value)
		{}
		public void Save(IniDocument document, string sectionName, string fileName)
		{
			// The enums are written as integers, so renumbering their members would change the
			// meaning of saved sections. TypeId is written but Load does not read it back.
			document.SetValueAsString(sectionName, "TypeId", TypeId.ToString());
			document.SetValueAsInt(sectionName, "IsFolder", IsDirectory ? 1 : 0);
			document.SetValueAsInt(sectionName, "DateFormat", (int)dateFormat);
			document.SetValueAsInt(sectionName, "TimeFormat", (int)timeFormat);
			document.SetValueAsInt(sectionName, "DateSeparatorFormat", (int)dateSeparatorFormat);
		}

		public void Load(IniDocument document, string sectionName, string fileName)
		{
			isDirectory = document.GetValueAsInt(sectionName, "IsFolder", 0) != 0;

			int v;
			// A missing key yields the given default. A stored number that is not a defined member
			// leaves the current field unchanged instead of being cast.
			v = document.GetValueAsInt(sectionName, "DateFormat", (int)DateFormat.YYYYMMDD);
			if (Enum.IsDefined(typeof(DateFormat), v))
				dateFormat = (DateFormat)v;

			v = document.GetValueAsInt(sectionName, "TimeFormat", (int)TimeFormat.None);
			if (Enum.IsDefined(typeof(TimeFormat), v))
				timeFormat = (TimeFormat)v;

			v = document.GetValueAsInt(sectionName, "DateSeparatorFormat", (int)DateSeparatorFormat.Hyphen);
			if (Enum.IsDefined(typeof(DateSeparatorFormat), v))
				dateSeparatorFormat = (DateSeparatorFormat)v;
		}

		#endregion
		#region ICloneable メンバ

		/// <summary>複製する</summary>
		public object Clone()
		{
			// The copy gets the same timestamp and layouts. UseCurrentTime is not carried over,
			// because this constructor sets it to false.
			return new DateTimeCharacterNamingItem(dateTime, isDirectory, dateFormat, timeFormat, dateSeparatorFormat);
		}
		#endregion


		/// <summary>現在時刻に更新する</summary>
		internal void UpdateTime()
		{
			dateTime = DateTime.Now;
		}

		public static Guid GetTypeId()
		{
			return typeId;
		}

		/// <summary>設定されている時刻を変更する</summary>
		internal void UpdateTime(DateTime dateTime)
		{
			this.dateTime = dateTime;
		}

		public DateFormat DateFormat { get { return dateFormat; } }
		public TimeFormat TimeFormat { get { return timeFormat; } }
		public DateSeparatorFormat DateSeparatorFormat { get { return dateSeparatorFormat; } }
		/// <summary>
		/// When true, each ToString call replaces the stored timestamp with the current time.
		/// </summary>
		internal bool UseCurrentTime { get; set; }

		private DateTime dateTime;
		private bool isDirectory;

		/// <summary>
		/// This single identifier is shared by every instance and is returned by both TypeId and
		/// GetTypeId.
		/// </summary>
		private static readonly Guid typeId = new Guid("9BE18BDD-6A20-4D8F-AB58-54C3E136ED21");
		private TimeFormat timeFormat;
		private DateSeparatorFormat dateSeparatorFormat = DateSeparatorFormat.Hyphen;
		private DateFormat dateFormat;
	}
}
