using System;
using System.Globalization;
using DocumentCaptureCore;
using Microsoft.Win32;

namespace DocumentCapture
{
    /// <summary>
    /// デバイス情報（ScanModule.ini のデバイス名セクション、またはレジストリから作成する）
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        /// デバイス情報を格納しているレジストリキー（値の名前は ScanModule.ini のキーと同じ）
        /// </summary>
        private const string RegistryKeyBase = @"SOFTWARE\MIVOLIX\Document Capture\ScanModule";

        /// <summary>ドライバ情報</summary>
        public DriverProperty DriverInfo { get; set; }

        /// <summary>モデルID</summary>
        public int ModelId { get; private set; }

        /// <summary>接続ポート（ジョブランナーのコマンドラインから渡される）</summary>
        public string DevicePort { get; set; }

        /// <summary>接続情報（"USB"、"Virtual" またはネットワークアドレス）</summary>
        public string ConnectInfo { get; set; }

        /// <summary>USB接続かどうか</summary>
        public bool isConnectUSB => string.IsNullOrEmpty(ConnectInfo) || ConnectInfo == "USB";

        /// <summary>スキャナ能力</summary>
        public ScannerCapability Capability { get; set; }

        /// <summary>機器ごとの設定</summary>
        public DeviceSettings DeviceStting { get; set; }

        /// <summary>デバイスの状態</summary>
        public DeviceStatus DeviceStatus { get; set; }

        /// <summary>イベント種別</summary>
        public ScannerEventType EventType { get; set; }

        /// <summary>イベント数</summary>
        public int EventCount { get; set; }

        /// <summary>DEVINF.def で使う別名</summary>
        public string DevInfAlias { get; set; }

        /// <summary>機種ごとのフォルダにデータを持つかどうか</summary>
        public bool ModelDependency { get; set; }

        /// <summary>DCPでの最大解像度（0は指定なし）</summary>
        public int DCPMaxResolution { get; set; }

        /// <summary>Document Captureに対応しているかどうか</summary>
        public bool DCUSupport { get; set; }

        /// <summary>対応する最小のアプリバージョン</summary>
        public Version MinimunSupportAppVer { get; set; } = new Version(0, 0, 0);

        /// <summary>デフォルトのSSF2ファイルパス</summary>
        public string DefaultSSF2FilePath { get; set; }

        /// <summary>マージ済みのデフォルトSSF2ファイルパス</summary>
        public string MergedDefaultSSF2FilePath { get; set; }

        /// <summary>スキャナ（MFPでない）かどうか</summary>
        public bool IsScanner { get; set; }

        /// <summary>ShowPanel機能に対応しているかどうか</summary>
        public bool IsSupportShowPanelFunction { get; set; }

        /// <summary>SimpleScanボタン割り当ての既定値</summary>
        public bool SimpleScanButtonAssignDefaultEnabled { get; set; }

        /// <summary>ライセンス販売対象モデルかどうか</summary>
        public bool IsLicenseSaleTargetModel { get; set; }

        /// <summary>Officeファイルの保存・プレビューをアプリ内で行うかどうか</summary>
        public bool IsInternalOfficeSupported { get; set; }

        /// <summary>強化版OCRに対応しているかどうか</summary>
        public bool IsSupportEnhancedOCR { get; set; }

        /// <summary>Office形式の保存に対応しているかどうか</summary>
        public bool OfficeSupported { get; set; }

        /// <summary>サーチャブルPDFに対応しているかどうか</summary>
        public bool SearchablePDFSupport { get; set; }

        /// <summary>OCR文字列のファイル名に対応しているかどうか</summary>
        public bool OCRFileNameSupport { get; set; }

        /// <summary>テキスト強調に対応しているかどうか</summary>
        public bool TextEnhanceSupport { get; set; }

        /// <summary>2in1ドックモデルかどうか</summary>
        public bool IsTwoInOneDockModel { get; set; }

        /// <summary>大判モデルかどうか（1=大判）</summary>
        public int IsLargeFormatModel { get; set; }

        /// <summary>高度なインデックス機能に対応しているかどうか</summary>
        public bool IsAdvancedIndexFunctionSupported { get; set; }

        /// <summary>
        /// モデルIDを設定する
        /// </summary>
        public void SetModelId(int modelId)
        {
            ModelId = modelId;
        }

        /// <summary>
        /// 文字列表現（ドライバ名）
        /// </summary>
        public override string ToString()
        {
            return DriverInfo?.Name;
        }

        /// <summary>
        /// ScanModule.ini のドライバ名セクションからデバイス情報を作成する
        /// </summary>
        /// <param name="driverName">ドライバ名</param>
        /// <param name="ini">ScanModule.ini</param>
        /// <returns>デバイス情報</returns>
        public static DeviceInfo Create(string driverName, IniDocument ini)
        {
            return Create(driverName, (key, def) => ini.GetValueAsString(driverName, key, def));
        }

        /// <summary>
        /// レジストリからデバイス情報を作成する。キーがない場合は例外を投げる。
        /// </summary>
        /// <param name="driverName">ドライバ名</param>
        /// <returns>デバイス情報</returns>
        public static DeviceInfo CreateFromRegistry(string driverName)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(RegistryKeyBase + "\\" + driverName))
            {
                if (key == null)
                {
                    throw new ArgumentException("No device information in the registry", nameof(driverName));
                }
                return Create(driverName, (name, def) => Convert.ToString(key.GetValue(name, def), CultureInfo.InvariantCulture));
            }
        }

        private static DeviceInfo Create(string driverName, Func<string, string, string> read)
        {
            int Int(string key, int def)
            {
                int value;
                return int.TryParse(read(key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : def;
            }
            bool Flag(string key, bool def) => Int(key, def ? 1 : 0) != 0;

            var di = new DeviceInfo
            {
                DriverInfo = new DriverProperty(driverName, Int("MajorNum", 3), Int("MinorNum", 0), Flag("IsMivolixScan2", false)),
                ModelId = Int("ModelID", 0),
                ConnectInfo = read("ConnectInfo", null),
                DeviceStatus = (DeviceStatus)Int("DeviceStatus", (int)DeviceStatus.Online),
                EventType = (ScannerEventType)Int("EventType", 0),
                EventCount = Int("EventCount", 0),
                DevInfAlias = read("DevInfAlias", string.Empty),
                ModelDependency = Flag("ModelDependency", false),
                DCPMaxResolution = Int("DCPMaxResolution", 0),
                DCUSupport = Flag("DCUSupport", false),
                DefaultSSF2FilePath = read("DefaultSSF2", string.Empty),
                IsScanner = Flag("IsScanner", true),
                SimpleScanButtonAssignDefaultEnabled = Flag("SimpleScanButtonAssign", false),
                IsLicenseSaleTargetModel = Flag("LicenseSaleTarget", false),
                OfficeSupported = Flag("OfficeSupport", true),
                SearchablePDFSupport = Flag("SearchablePDFSupport", true),
                OCRFileNameSupport = Flag("OCRFileNameSupport", true),
                TextEnhanceSupport = Flag("TextEnhanceSupport", false),
                IsTwoInOneDockModel = Flag("TwoInOneDock", false),
                IsLargeFormatModel = Int("LargeFormat", 0),
                IsAdvancedIndexFunctionSupported = Flag("AdvancedIndexFunction", false),
            };

            Version version;
            if (Version.TryParse(read("MinSupportAppVer", null) ?? string.Empty, out version))
            {
                di.MinimunSupportAppVer = version;
            }

            // ShowPanel / 強化版OCR / 内蔵Officeの可否は機種ごとの DCPALL.ini・DCP.ini に従う
            var dcpIni = DCPIniManager.CreateDCPIniManager(di.ModelId);
            di.IsSupportShowPanelFunction = dcpIni.SupportShowPanelFunction;
            di.IsSupportEnhancedOCR = dcpIni.SupportEnhancedOCR;
            di.IsInternalOfficeSupported = dcpIni.InternalOfficeSupport;
            return di;
        }
    }
}
