/*
 * Keeps application-wide window, toolbar, logging, notice and licence preferences in one XML file
 * in the user's roaming application-data folder. The lazily created Instance holds the live
 * values. LoadFromXmlFile replaces that object with a freshly deserialized one when the file
 * exists, and SaveToXmlFile writes the current Instance back over the file. Call LoadFromXmlFile
 * before reading Instance, or callers see only defaults. Per-action option maps go through
 * SerializableDictionary, because XmlSerializer cannot handle Dictionary types directly.
 * LoadFromXmlFile swallows every exception, while SaveToXmlFile swallows only I/O, serialization
 * and security exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Security;
using Newtonsoft.Json.Linq;


namespace DocumentCaptureCore
{
    /// <summary>
    /// Dictionary that XmlSerializer can store through IXmlSerializable. Each entry becomes an item
    /// element holding a key element and a value element, and each of those wraps the serializer
    /// output for its type.
    /// </summary>
    [Serializable]
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue>
        : Dictionary<TKey, TValue>, IXmlSerializable
    {
        #region Constants
        /// <summary>
        /// ReadXml and WriteXml must use these same element names, or saved files will no longer
        /// load.
        /// </summary>
        private const string ItemKey = "item";
        private const string DictKey = "key";
        private const string ValueKey = "value";
        #endregion
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create the dictionary before
        /// calling ReadXml.
        /// </summary>
        public SerializableDictionary()
        {
            
        }

        /// <summary>
        /// Expects the reader on the container element for the property, and leaves it just past
        /// that element's end.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // A self-closing container such as <ActionOptions/> has no end element, so this must
            // be read before Read moves the reader off it.
            bool wasEmpty = reader.IsEmptyElement;

            //  Move past container.
            reader.Read();

            // For an empty container, nothing is added, and the end-element read below must be
            // skipped because there is none.
            if (wasEmpty)
                return;

            // Each pass consumes exactly one item element, and the loop stops at the container's
            // closing tag.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement(ItemKey);

                reader.ReadStartElement(DictKey);
                // The key serializer reads a root element named after the type. A string key
                // "scan" is stored as <key><string>scan</string></key>.
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement(ValueKey);
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                // Add throws on a duplicate key. During LoadFromXmlFile this exception is caught,
                // and the settings already held are kept.
                Add(key, value);

                reader.ReadEndElement();
                // Skips whitespace and comments, so the loop test sees either the next item or the
                // container's end.
                reader.MoveToContent();
            }

            //  Consume the second end element.
            reader.ReadEndElement();
        }

        /// <summary>
        /// The caller has already opened the container element and closes it afterwards, so only
        /// item elements are written here.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            foreach (TKey key in Keys)
            {
                writer.WriteStartElement(ItemKey);

                //  Write key.
                writer.WriteStartElement(DictKey);
                // Serialize writes a full root element for the key type inside <key>, which is the
                // shape ReadXml's Deserialize call expects.
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                //  Write value;
                writer.WriteStartElement(ValueKey);
                // The value is looked up by key for each entry; pairs come out in the order Keys
                // enumerates them.
                TValue value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }
    }

    /// <summary>
    /// Per-action display and behaviour flags, stored as the values of the option dictionaries.
    /// XmlSerializer builds each one with the constructor and then sets only the elements present
    /// in the file. Any missing element therefore keeps its default: Visible, ShouldDeleteFile and
    /// ShowTransferTool are true, and LastSelectedId is empty.
    /// </summary>
    public class ActionOption
    {
        // オプションの表示状態
        private bool visible;
        public bool Visible
        {
            get { return this.visible; }
            set { this.visible = value; }
        }

        // オプションの並び順
        private int orderHint;
        public int OrderHint
        {
            get { return this.orderHint; }
            set { this.orderHint = value; }
        }

        // キャプチャー後元ファイルの削除フラグ保持
        private bool shouldDeleteFile = true;
        public bool ShouldDeleteFile
        {
            get { return this.shouldDeleteFile; }
            set { this.shouldDeleteFile = value; }
        }

        // 本体搬送設定を表示するかどうか
        private bool showTransferTool = true;
        public bool ShowTransferTool
        {
            get { return this.showTransferTool; }
            set { this.showTransferTool = value; }
        }

        // 最後に選択したKeywordTypeのId
        private string lastSelectedId = string.Empty;
        public string LastSelectedId
        {
            get { return this.lastSelectedId; }
            set { this.lastSelectedId = value; }
        }

        public ActionOption()
        {
            Visible = true;
        }
    }

    /// <summary>
    /// XmlSerializer writes every public read/write instance property. Any property absent from a
    /// loaded file keeps its initial value: false, 0 or null, the first enum member, or
    /// DateTime.MinValue.
    /// </summary>
    [Serializable]
    public class AppGlobalSettings : INotifyPropertyChanged
    {

        public enum LaunchMode
        {
            JobScan,
            SimpleScan
        }
        const string DefaultFileName = "savelog.csv";

        public bool IsScanPreviewMaximized
        {
            get; set;
        }
        public int TaskLauncherMode
        {
            get; set;
        }

        // Lite Upgrade Plan用に追加
        public int SimpleModeWindowWidth
        {
            get; set;
        }
        // Lite Upgrade Plan用に追加
        public int SimpleModeWindowHeight
        {
            get; set;
        }
        // スキャン開始ツールバー
        public bool ScanToolbarVisible
        {
            get; set;
        }
        // ジョブツールバー
        public bool JobToolbarVisible
        {
            get; set;
        }
        // アクションツールバー
        public bool ActionToolbarVisible
        {
            get; set;
        }
        // イメージプレビューツールバー
        public bool ImageToolbarVisible
        {
            get; set;
        }
        // ステータスバー
        public bool StatusBarVisible
        {
            get; set;
        }
        //最大化したかどうかを取得する
        public bool IsMaximized
        {
            get; set;
        }
        // DCのウインドウの幅保管ようにResize cpmpleteEvt時に保存するようにする
        public int WindowWidth
        {
            get; set;
        }
        // DCのウインドウの高さ保管ようにResize cpmpleteEvt時に保存するようにする
        public int WindowHeight
        {
            get; set;
        }
        public int ScanUIMode
        {
            get; set;
        }

        /// <summary>
        /// Salt and hash are stored and restored as plain strings; nothing here computes or checks
        /// them.
        /// </summary>
        public string JobSettingsSalt
        {
            get; set;
        }
        public string JobSettingsHash
        {
            get; set;
        }
        // Lite Upgrade Plan用に追加
        // パスワードによる制限を行うかどうか
        private bool isJobSettingProtected = false;
        /// <summary>
        /// This is the only property that raises PropertyChanged. All other properties change
        /// without notification.
        /// </summary>
        public bool IsJobSettingProtected
        {
            get { return isJobSettingProtected; }
            set
            {
                isJobSettingProtected = value;
                // The null check covers the case with no subscribers. The event itself is not
                // written to the XML.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this,
                        new PropertyChangedEventArgs(nameof(IsJobSettingProtected))
                    );
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsScanAreaCollapseInSimpleMode
        {
            get; set;
        }

        public bool IsJobAreaCollaseInSimpleMode
        {
            get; set;
        }
        // ログファイルを出力するかどうかのフラグ
        private bool shouldOutputLog = false;
        public bool ShouldOutputLog
        {
            get { return this.shouldOutputLog; }
            set { this.shouldOutputLog = value; }
        }

        // ユーザーが選択したProfileのGUID
        #region member
        private string selectedScanProfileId;
        #endregion

        // ユーザーが選択したUUID
        private string selectedJobId;
        public string SelectedJobId
        {
            get { return this.selectedJobId; }
            set { this.selectedJobId = value; }
        }

        private SerializableDictionary<string, ActionOption> actionSettings = new SerializableDictionary<string, ActionOption>();
        /// <summary>
        /// Empty on a fresh profile and where a file has no such element. SimpleModeActionOptions
        /// and ConnectorLatestVersionInfo stay null until assigned or loaded.
        /// </summary>
        public SerializableDictionary<string, ActionOption> ActionOptions
        {
            get { return actionSettings; }
            set { actionSettings = value; }
        }

        private SerializableDictionary<string, ActionOption> simpleModeActionSettings;
        public SerializableDictionary<string, ActionOption> SimpleModeActionOptions
        {
            get { return simpleModeActionSettings; }
            set { simpleModeActionSettings = value; }
        }

        // Custom log folder path
        private string customLogFolder;
        public string CustomLogFolder
        {
            get { return this.customLogFolder; }
            set { this.customLogFolder = value; }
        }

        // Log location mode (0: UserFolder, 1: DocumumentFolder, 2: Custom)
        private int logLocationMode;
        public int LogLocationMode
        {
            get { return this.logLocationMode; }
            set { this.logLocationMode = value; }
        }

        // task launcher mode(0: default, 1: simple)
        private int appMode;
        public int AppUIMode
        {
            get { return this.appMode; }
            set { this.appMode = value; }
        }

        // save latest selected scanner for start editing page
        private string lastSelectedScanner;
        public string LastSelectedScanner
        {
            get
            {
                return this.lastSelectedScanner;
            }
            set
            {
                this.lastSelectedScanner = value;
            }
        }

        //httpsServerのコネクター情報
        private SerializableDictionary<string, string> connectorLatestVersionInfo;
        public SerializableDictionary<string, string> ConnectorLatestVersionInfo
        {
            get { return this.connectorLatestVersionInfo; }
            set { this.connectorLatestVersionInfo = value; }
        }
        //Ajustable windows height 最大サイズ小さくする為、追加した。
        //WindoWSサイズが最大MAX,最小高さが576hに以下になった場合はプレビューの表示サイズが小さく
        //なりすぎる為、ジョブ欄の選択肢の表示数で余白ができてしまうようになった為、
        //プレビューの細かさレベルを変更できるようにした。
        public int ScanPreviewCustomLayoutRowCount
        {
            get; set;
        }
        public int ScanPreviewCustomLayoutColumnCount
        {
            get; set;
        }

        // スキャンタブで行った設定がコネクタに反映されていない可能性を通知するかどうか
        public bool DisableFWUpdateWarning
        {
            get; set;
        }

        //標準モードで操作説明を表示するかどうか
        public bool ShowInstructionInStdMode
        {
            get; set;
        }

        //ログファイル名
        private string logFileName;

        public string LogFileName
        {
            get { return this.logFileName; }
            set { this.logFileName = value; }
        }


        //2021/07/01 スキャン設定情報をキャプチャースクラッチャへ渡す為のメッセージボックスを表示するかどうか
        //メッセージボックスで「開かない」を選択した設定を戻す為に利用
        public bool ShowScanSettingInformation
        {
            get; set;
        }

        // JobOrganizerのバージョンをチェックするかどうか
        public bool ShowOfficeUpdateNotice
        {
            get; set;
        }
        /// <summary>
        /// 致命的なエラー発生時の対応通知画面を表示するかの設定
        /// </summary>
        public bool ShowJobCreateNotice
        {
            get; set;
        }
        /// <summary>
        /// OCRコンポーネントProダウンロードの必要性通知画面を表示するかの設定
        /// </summary>
        public bool ShowOCRComponentProDownloadNotice
        {
            get;set;
        }
        /// <summary>
        /// IssueのジョブがパスワードだったときからJob編集画面表示までの間の認証不要通知画面を表示するかの設定
        /// </summary>
        public bool ShowJobAuthenticationNotice
        {
            get; set;
        }
        //Onlyユーザは手動使用になる為、その設定を記録しておき、
        //毎回起動時に行わないようにするか判断できるようにする 
        /// <summary>
        /// コネクターの新規バージョンありの確認最終日
        /// </summary>
        public DateTime LastConnectorVersionConfirmDate
        {
            get; set;
        }

        /// <summary>
        /// 通知を行って、アップデート対象のコネクターがある場合はtrue、無い場合はfalse。
        /// </summary>
        public bool IsNotifyCanUpdateConnector
        {
            get; set;
        }
        /// <summary>
        /// 通知を行って、OpenIdでログインしている場合にメインと他のコネクターで認証が通らないため、
        /// アップデートは申し込み時に予約インストールするフラグを保存
        /// </summary>
        public bool IsResrvedUpdateInstall
        {
            get; set;
        }

        /// <summary>
        /// 配布版専用のライセンスキー
        /// </summary>
        public string DistributedLicenseKey
        {
            get; set;
        }

        /// <summary>
        /// 配布版専用のライセンス更新を通知したかどうか
        /// </summary>
        public bool IsDistributedLicenseNotified
        {
            get;set;
        }

        /// <summary>
        /// The static singleton is kept out of the serialized output, so the file never nests a
        /// copy of the settings.
        /// </summary>
        [NonSerialized]
        private static AppGlobalSettings _instance;
        [XmlIgnore]
        public static AppGlobalSettings Instance
        {
            // The first read creates a default object. Values read before LoadFromXmlFile succeeds
            // are therefore defaults.
            get
            {
                if (_instance == null)
                {
                    _instance = new AppGlobalSettings();
                }
                return _instance;
            }
            // LoadFromXmlFile uses this setter to swap in the deserialized object.
            set { _instance = value; }
        }

        private bool isSimpleScanEnabled;

        /// <summary>
        /// 標準モード・詳細モードでスキャンアプリケーション組み込みライセンス利用可能時
        /// かつレジストリまたはファイルから初期化に失敗したライセンスを利用している場合は再登録を促す。
        /// </summary>
        public bool UnavailableLicense { get; set; }

        /// <summary>
        /// データをXMLファイルからロードする
        /// </summary>
        public static void LoadFromXmlFile()
        {
            // GetSettingPath runs before the try block and may create the folder. An exception it
            // throws reaches the caller instead of being swallowed.
            string path = GetSettingPath();
            try
            {
                // With no file, Instance stays as it is, usually the default object.
                if (!File.Exists(path)) return;
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    var serializer = new XmlSerializer(typeof(AppGlobalSettings));
                    // Instance is assigned only after deserialization has fully succeeded, so any
                    // failure keeps the previous object. Code that kept the old object, or
                    // subscribed to its PropertyChanged, does not see the new one.
                    AppGlobalSettings.Instance = (AppGlobalSettings)serializer.Deserialize(fs);
                }
            }
            catch (IOException)
            {
                // ファイル入出力に関する何らかのエラーが発生
                //   ・設定ファイルがロックされていた
                //   ・パスが不正
                //   ・デバイスなど、ファイルシステム以外への出力指定時のエラー
                //   など
            }
            catch (SerializationException)
            {
                // 逆シリアライズに失敗
            }
            catch (SecurityException)
            {
                // 設定ファイルへのリードが許可されていない
            }
            catch
            {
                //他に書き込めない場合の対策
            }
        }

        /// <summary>
        /// データをXMLファイルに保存する
        /// </summary>
        public static void SaveToXmlFile()
        {
            try
            {
                // FileMode.Create truncates an existing file or creates a new one. The file always
                // reflects the whole current Instance, even the lazily created defaults if nothing
                // was loaded.
                using (FileStream fs = new FileStream(
                    GetSettingPath(), FileMode.Create, FileAccess.Write)
                )
                {
                    var serializer = new XmlSerializer(typeof(AppGlobalSettings));
                    serializer.Serialize(fs, AppGlobalSettings.Instance);
                }
            }
            catch (IOException)
            {
                // ファイル入出力に関する何らかのエラーが発生
                //   ・設定ファイルがロックされていた
                //   ・パスが不正
                //   ・デバイスなど、ファイルシステム以外への出力指定時のエラー
                //   など
            }
            catch (SerializationException)
            {
                // シリアライズ時のエラー
            }
            catch (SecurityException)
            {
                // 設定ファイルへのライトが許可されていない
            }
        }

        /// <summary>
        /// Also creates the settings folder as a side effect, through GetSettingPath.
        /// </summary>
        public static bool IsSettingExists()
        {
            string path = GetSettingPath();
            return File.Exists(path);
        }


        /// <summary>
        /// Builds the fixed settings-file path and makes sure its folder exists. Every caller may
        /// therefore create the directory even when no file is ever written.
        /// </summary>
        private static string GetSettingPath()
        {
            // ApplicationData is the per-user roaming folder, so each Windows user account keeps
            // its own settings.
            string path = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                @"Mivolix\Document Capture");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            // The file name is appended with a Windows-style separator, giving <roaming>\<vendor
            // folder>\Document Capture\Document Capture.config.
            path = path + @"\Document Capture.config";
            return path;
        }
        public int ScanPreviewMaximizedWindowWidth { get; set; }
        public int ScanPreviewMaximizedWindowHeight { get; set; }
        public int IsAcceptedGA { get; set; }
        public string AnalyticsUserID { get; set; }

        /// <summary>
        /// XmlSerializer stores the enum by member name, such as JobScan. A file holding an unknown
        /// name fails to deserialize, and LoadFromXmlFile then keeps the previous settings.
        /// </summary>
        public LaunchMode DefaultLaunchMode { get; set; }
        // simplefeatureがリリースされるまで標準モードまでで利用するスキャンアクションのIDを保持
        public string DefaultSimpleScanActionId { get; set; }
    }
}
