using Mivolix.DocumentCaptureCore;
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace DocumentCapture
{
    /// <summary>
    /// ドライバ情報
    /// </summary>
    public class DriverProperty
    {
		/// <summary>
		/// メジャーバージョン
		/// </summary>
		public int MajorVersion
		{
			get;set;
		}
		/// <summary>
		/// ドライバ名
		/// </summary>
		public string Name
		{
			get;set;
		}

		/// <summary>
		/// マイナーバージョンを取得または設定する
		/// </summary>
		/// <value>マイナーバージョン</value>
		public int MinorVersion
		{
			get;set;
		}

		/// <summary>
		/// MivolixScan2かどうか
		/// </summary>
		public bool IsMivolixScan2
		{
			// Only the four-argument constructor sets this, so an instance made with the
			// parameterless constructor always reports false.
			get;
			private set;
		}

		/// <summary>
		/// 文字列表現を取得する
		/// </summary>
		/// <returns>文字列表現</returns>
		public override string ToString()
        {
 			return Name;
        }

		/// <summary>
		/// Leaves Name null and both versions zero, so ToString returns null until Name is set.
		/// </summary>
		public DriverProperty()
		{
		}

		public DriverProperty(string driverName, int majorVer, int minorVer, bool isMivolixScan2)
		{
			Name = driverName;
			MajorVersion = majorVer;
			MinorVersion = minorVer;
			IsMivolixScan2 = isMivolixScan2;
		}
    }
}
