/*
 * Loads per-model scanner capability settings from two INI files and exposes them as read-only
 * properties. Initialize reads the section named after the model from DCPALL.ini in the
 * application folder. It then reads the same section from DCP.ini in a per-model folder under
 * common application data, overwriting the values only when that file's DataVersion is higher.
 * Flags keep their field defaults when neither file has the section, and the Premium value counts
 * only if it decodes back to the model name. CreateDCPIniManager pairs construction with
 * Initialize.
 */
using System;
using System.IO;
using DocumentCapture;
using Mivolix.DocumentCaptureCore;

namespace DocumentCaptureCore
{
    /// <summary>
    /// DCPALL.iniを管理するクラス（フラットファイルから取り出したいパラメータをメンバに記憶して使いやすくする）
    /// </summary>
    public sealed class DCPIniManager
    {
        /// <summary>
        /// default.jsonを使用するかどうか
        /// </summary>
        private int defaultSetting;

        /// <summary>
        /// default.jsonのパスの格納先
        /// </summary>
        private string commonSettingJsonPath = "";

        /// <summary>
        /// プレミアムモデルかどうか
        /// </summary>
        private bool supportKofaxOCR;

        /// <summary>
        /// ShowInitialPanel機能が有効かどうか
        /// </summary>
        private bool supportShowPanelFunction;

        /// <summary>
        /// 強化版OCR機能が有効かどうか
        /// </summary>
        private bool supportEnhancedOCR = true;

        /// <summary>
        /// Officeファイルの保存・プレビューをアプリ内で行うかどうか
        /// </summary>
        private bool internalOfficeSupport = true;

        /// <summary>
        /// コンストラクタ。
        /// インスタンス作成と初期化を行ったインスタンスを取得するにはこのクラスのメソッドCreateDCPIniManagerを使用する
        /// </summary>
        public DCPIniManager()
        {
        }

        /// <summary>
        /// スキャナのモデルIDを指定してDCPIniManagerクラスのインスタンスを作成後、初期化する
        /// </summary>
        /// <param name="modelId">スキャナのモデルID</param>
        /// <returns>初期化を行ったDCPIniManagerクラスのインスタンスを返す</returns>
        public static DCPIniManager CreateDCPIniManager(int modelId)
        {
            DCPIniManager dcpIniMgr = new DCPIniManager();
            dcpIniMgr.Initialize(modelId);

            return dcpIniMgr;
        }

        /// <summary>
        /// スキャナのモデルIDを指定して、ES2共通のDCP.iniからDCPALL.iniが管理するパラメータを読み込んで初期化する
        /// </summary>
        /// <param name="modelId">スキャナのモデルID</param>
        public void Initialize(int modelId)
        {
            // Formats the id as four upper-case hex digits after the prefix, e.g. 4660 gives
            // "ES1234"; that string names both the INI section and the per-model folder.
            string model = "ES" + String.Format("{0:X4}", modelId); //DCP_Initializeを参考に

            Initialize(model);
        }

        /// <summary>
        /// スキャナのモデル名を指定して、ES2共通のDCP.iniからDCPALL.iniが管理するパラメータを読み込んで初期化する
        /// </summary>
        /// <param name="modelId">スキャナのモデル名</param>
        public void Initialize(string modelId)
        {
            // Both start at 0, so when the application file lacks the section, the common file
            // wins if its DataVersion is 1 or more; equal versions keep the application file's
            // values.
            int sourceVersion = 0; //この関数は、データバージョンで上書きしてくか決めます。
            int ES2commonVersion = 0; //この関数は、データバージョンで上書きしてくか決めます。

            //まず、製品フォルダ内にあるDCPALL.iniを読み込む。
            string sourceIniPath = Path.Combine(Utility.GetApplicationPath(), "DCPALL.ini");

            if (File.Exists(sourceIniPath))
            {
                IniDocument sourceDoc = new IniDocument();
                sourceDoc.Load(sourceIniPath);
                if (sourceDoc.HasSection(modelId) == true)
                {
                    // Enhanced OCR and internal Office flags are not read from this file, so they
                    // stay true unless the common file overrides them.
                    sourceVersion = sourceDoc.GetValueAsInt(modelId, "DataVersion", 0);
                    defaultSetting = sourceDoc.GetValueAsInt(modelId, "DefaultSetting", 0);
                    // Set whenever the section exists, independent of DefaultSetting, and always
                    // points into the application folder.
                    commonSettingJsonPath = Path.Combine(Utility.GetApplicationPath(), "CustomSetting.json");

                    //KofaxOCR機能は、モデルIDごとに有効・無効の設定を持つ。
                    string value = sourceDoc.GetValueAsString(modelId, "Premium", "");
                    // A malformed Premium value can make Decrypt throw FormatException, which
                    // leaves Initialize without being caught here.
                    supportKofaxOCR = Decrypt(modelId, value);
                    supportShowPanelFunction = (sourceDoc.GetValueAsInt(modelId, "SupportShowPanelFunction", 0) == 1);

                }

            }

            //次に、共通フォルダにあるDCP.iniを読み込む。
            string ES2commonIniFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                                       "mivolix\\Mivolix Scan 2\\Models",
                                                       modelId,
                                                       "DCP.ini");
            if (File.Exists(ES2commonIniFilePath))
            {
                IniDocument ES2commonDoc = new IniDocument();
                ES2commonDoc.Load(ES2commonIniFilePath);
                if (ES2commonDoc.HasSection(modelId) == true)
                {
                    ES2commonVersion = ES2commonDoc.GetValueAsInt(modelId, "DataVersion", 0);
                    // Strictly greater: a common file with the same DataVersion is ignored
                    // entirely.
                    if (sourceVersion < ES2commonVersion)//共通フォルダにあるDCP.iniの方が新しいバージョンなら、その情報で上書きする
                    {
                        defaultSetting = ES2commonDoc.GetValueAsInt(modelId, "DefaultSetting", 0);
                        commonSettingJsonPath = Path.Combine(Utility.GetApplicationPath(), "CustomSetting.json");

                        //KofaxOCR機能は、モデルIDごとに有効・無効の設定を持つ。
                        string value = ES2commonDoc.GetValueAsString(modelId, "Premium", "");
                        supportKofaxOCR = Decrypt(modelId, value);
                        supportShowPanelFunction = (ES2commonDoc.GetValueAsInt(modelId, "SupportShowPanelFunction", 0) == 1);
                        // Defaults of 1 make both flags true when the key is absent.
                        supportEnhancedOCR = (ES2commonDoc.GetValueAsInt(modelId, "SupportEnhancedOCR", 1) == 1);
                        internalOfficeSupport = (ES2commonDoc.GetValueAsInt(modelId, "InternalOfficeSupported", 1) == 1);
                    }
                }
            }
        }

        /// <summary>
        /// 文字列の復号
        /// </summary>
        /// <param name="modelId">モデルID名</param>
        /// <param name="value">復号化する文字列</param>
        /// <returns>復号化に成功したらtrue。失敗したらfalse</returns>
        private bool Decrypt(string modelId, string value)
        {
            //復号化
            string xor = "EPSONEPSONEPSON";
            // The value is hyphen-separated hex numbers, one per model-name character; an empty
            // value splits into one empty piece.
            string[] strings = value.Split('-');
            // Rejects a piece count different from the model name length or reaching the mask
            // length of 15, so model names of 15 or more characters always fail.
            if ((strings.Length != modelId.Length) || (strings.Length >= xor.Length))
            {
                return false;
            }
            for (int i = 0; i < strings.Length; i++)
            {
                // Each piece is parsed as hex and XORed with the mask character at the same index;
                // the result must equal the model character there, and the first mismatch returns
                // false.
                char c = (char)Convert.ToInt32(strings[i], 16);
                char c2 = xor[i];
                char c1 = modelId[i];
                char c3 = (char)(c ^ c2);
                if (c1 != c3)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// DefaultSetting
        /// </summary>
        public int DefaultSetting
        {
            // 0 when neither file defines the model section.
            get { return defaultSetting; }
        }

        /// <summary>
        /// Kofax OCRを利用可能かどうか
        /// </summary>
        public bool SupportKofaxOCR
        {
            get { return supportKofaxOCR; }
        }

        /// <summary>
        /// デフォルトファイルのパス
        /// </summary>
        public string CommonSettingJsonPath
        {
            // Empty until a file with the model section is found.
            get { return commonSettingJsonPath; }
        }

        /// <summary>
        /// ShowPanel機能が利用できるかどうか
        /// </summary>
        public bool SupportShowPanelFunction
        {
            get { return supportShowPanelFunction; }
        }

        /// <summary>
        /// 強化版OCRが利用できるかどうか
        /// </summary>
        public bool SupportEnhancedOCR
        {
            get { return supportEnhancedOCR; }
        }

        /// <summary>
        /// Officeファイルの保存・プレビューをアプリ内で行うかどうか
        /// </summary>
        public bool InternalOfficeSupport
        {
            get { return internalOfficeSupport; }
        }
    }
}
