/*
 * Modal dialog that edits an OcrSetting object. Assigning the OcrSetting property copies its
 * values into the controls, and clicking OK writes the controls back into that same object, so the
 * caller sees the changes through the reference it passed in. The user picks either a fixed
 * OCR-A/OCR-B font mode, which enables the character-type group, or a language mode, which enables
 * a language list. The language list is filled only when a registry key, an engine DLL under its
 * registered install path and a second DLL beside the running assembly are all found. More
 * languages appear when the registered major version is 3 or higher, and the localized display
 * names decide the list order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using System.Reflection;

namespace DocumentCapture
{
    /// <summary>
    /// OCRÝ’è‡Ì“üÍƒtƒH[ƒ€
    /// </summary>
    public class OCRSettingsForm : Form
    {
        private System.ComponentModel.IContainer components;
        private RadioButton ocrAfontRadio;
        private RadioButton ocrBfontRadio;
        private Button okButton;
        private Button cancelButton;
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        private CheckBox symbolCheck;
        private CheckBox smallAlphaCheck;
        private CheckBox capitalAlphabetCheck;
        private CheckBox numericCheck;
        private CheckBox allSupportedCharacterCheck;
        private CheckBox showConfirmationCheck;
        private ComboBox ocrLanguageCombo;
        private RadioButton ocrLanguageRadio;
        private Label label1;
        private NumericUpDown maxTextLength;
        private TableLayoutPanel tableLayoutPanel1;
        /// <summary>
        /// Replaced wholesale by the OcrSetting setter. Until that setter runs, the controls show
        /// the designer defaults rather than this instance's values.
        /// </summary>
        private OcrSetting ocrSettings = new OcrSetting();
        
        /// <summary>
        /// OCRÝ’è‡Ì“üÍƒtƒH[ƒ€ƒRƒ“ƒXƒgƒ‰ƒNƒ^
        /// </summary>
        public OCRSettingsForm()
        {
            // Controls must exist before InitOcrLanguage touches the radio and combo, and the
            // ApplyResources calls inside InitializeComponent are what can turn on
            // RightToLeftLayout, which is checked next.
            InitializeComponent();
            InitOcrLanguage();

            if (this.RightToLeftLayout == true)
            {
                //µ‰º‚ğ”½“]‚³‚¹‚é
                AdjustRightToLeftLayout();
            }
        }
        /// <summary>
        /// Mirrors each child horizontally inside its group box: new Left = box width − (old Left +
        /// child width). In a 300-wide box, a child at Left 20 with width 100 moves to Left 180, so
        /// its right edge ends up 20 from the box's right edge. Running it twice restores the
        /// original positions.
        /// </summary>
        private void AdjustRightToLeftLayout()
        {
            //groupBox1‚ÌŒp³‚·‚éƒRƒ“ƒgƒ[ƒ‹‚ÌÀ•W‚ğ’²®‚·‚é
            for (int i = 0; i < this.groupBox1.Controls.Count; i++)
            {
                this.groupBox1.Controls[i].Left = this.groupBox1.Width - (this.groupBox1.Controls[i].Left + this.groupBox1.Controls[i].Width);
            }
            //groupBox2‚ÌŒp³‚·‚éƒRƒ“ƒgƒ[ƒ‹‚ÌÀ•W‚ğ’²®‚·‚é
            for (int i = 0; i < this.groupBox2.Controls.Count; i++)
            {
                this.groupBox2.Controls[i].Left = this.groupBox2.Width - (this.groupBox2.Controls[i].Left + this.groupBox2.Controls[i].Width);
            }
        }

        /// <summary>
        /// Maps the UI culture's two-letter language code to an OCR language. Chinese cultures
        /// share one two-letter code, so they fall through to the default branch, where the numeric
        /// LCID separates traditional from simplified. Every other unmatched culture ends up as
        /// English.
        /// </summary>
        private static OcrLanguage GetCurrentLanguage()
        {
            switch (Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName)
            {
                case "fr": return OcrLanguage.LNG_1BYTE_FR;
                case "ja": return OcrLanguage.LNG_2BYTE_JP;
                case "nl": return OcrLanguage.LNG_1BYTE_NL;
                case "de": return OcrLanguage.LNG_1BYTE_DE;
                case "it": return OcrLanguage.LNG_1BYTE_IT;
                case "ko": return OcrLanguage.LNG_2BYTE_KO;
                case "pt": return OcrLanguage.LNG_1BYTE_PT;
                case "ru": return OcrLanguage.LNG_1BYTE_RU;
                case "es": return OcrLanguage.LNG_1BYTE_ES;
                case "uk": return OcrLanguage.LNG_1BYTE_UK;
                case "pl": return OcrLanguage.LNG_1BYTE_PL;
                case "cs": return OcrLanguage.LNG_1BYTE_CS;
                case "sk": return OcrLanguage.LNG_1BYTE_SK;
                case "ro": return OcrLanguage.LNG_1BYTE_RO;
                case "hu": return OcrLanguage.LNG_1BYTE_HU;
                case "fi": return OcrLanguage.LNG_1BYTE_FI;
                case "sv": return OcrLanguage.LNG_1BYTE_SV;
                case "no": return OcrLanguage.LNG_1BYTE_NO;
                case "da": return OcrLanguage.LNG_1BYTE_DA;
                case "tr": return OcrLanguage.LNG_1BYTE_TR;
                case "el": return OcrLanguage.LNG_1BYTE_EL;
                default:
                    int lcid = Thread.CurrentThread.CurrentUICulture.LCID;
                    if (lcid == 0x0404 || lcid == 0x0C04)
                        return OcrLanguage.LNG_2BYTE_ZHT;
                    if (lcid == 0x0804)
                        return OcrLanguage.LNG_2BYTE_ZHS;
                    return OcrLanguage.LNG_1BYTE_EN;
            }
        }

        /// <summary>
        /// Shows the language radio and combo only when the engine is detected, then fills the
        /// combo from OcrLanguages. The culture's language is preselected; when it is not in the
        /// list, for example Polish with a version-2 engine, English is selected instead. Each
        /// IsOcrComponentAvailable call, including the one made while OcrLanguages is enumerated,
        /// reads the registry and file system again.
        /// </summary>
        private void InitOcrLanguage()
        {
            ocrLanguageRadio.Visible = IsOcrComponentAvailable();
            ocrLanguageCombo.Visible = IsOcrComponentAvailable();
            ocrLanguageCombo.Items.Clear();
            var langs = new List<OcrLanguage>(OcrLanguages);
            // Sorting by the localized names with string.CompareTo uses the current culture, so
            // the order follows the UI language rather than the enum order.
            langs.Sort((a, b) => GetString(a).CompareTo(GetString(b)));
            foreach (OcrLanguage lang in langs)
                ocrLanguageCombo.Items.Add(lang);

            int index = ocrLanguageCombo.Items.IndexOf(GetCurrentLanguage());
            if (index >= 0 && index < ocrLanguageCombo.Items.Count)
                ocrLanguageCombo.SelectedIndex = index;
            else
                ocrLanguageCombo.SelectedItem = OcrLanguage.LNG_1BYTE_EN;
        }

        /// <summary>
        /// Lazily evaluated list of selectable languages. It is empty when the engine is not
        /// detected, holds 13 languages for a major-version-2 engine, and holds 11 more when
        /// IsV3OcrComponentAvailable also holds. Because it is an iterator, the checks run each
        /// time it is enumerated, not when the property is read.
        /// </summary>
        private IEnumerable<OcrLanguage> OcrLanguages
        {
            get
            {
                if (IsOcrComponentAvailable())
                {
                    yield return OcrLanguage.LNG_2BYTE_JP;
                    yield return OcrLanguage.LNG_2BYTE_ZHS;
                    yield return OcrLanguage.LNG_2BYTE_ZHT;
                    yield return OcrLanguage.LNG_2BYTE_KO;
                    yield return OcrLanguage.LNG_1BYTE_EN;
                    yield return OcrLanguage.LNG_1BYTE_FR;
                    yield return OcrLanguage.LNG_1BYTE_IT;
                    yield return OcrLanguage.LNG_1BYTE_DE;
                    yield return OcrLanguage.LNG_1BYTE_ES;
                    yield return OcrLanguage.LNG_1BYTE_PT;
                    yield return OcrLanguage.LNG_1BYTE_NL;
                    yield return OcrLanguage.LNG_1BYTE_RU;
                    yield return OcrLanguage.LNG_1BYTE_UK;

                    if (IsV3OcrComponentAvailable())
                    {
                        yield return OcrLanguage.LNG_1BYTE_PL;
                        yield return OcrLanguage.LNG_1BYTE_CS;
                        yield return OcrLanguage.LNG_1BYTE_SK;
                        yield return OcrLanguage.LNG_1BYTE_RO;
                        yield return OcrLanguage.LNG_1BYTE_HU;
                        yield return OcrLanguage.LNG_1BYTE_FI;
                        yield return OcrLanguage.LNG_1BYTE_SV;
                        yield return OcrLanguage.LNG_1BYTE_NO;
                        yield return OcrLanguage.LNG_1BYTE_DA;
                        yield return OcrLanguage.LNG_1BYTE_TR;
                        yield return OcrLanguage.LNG_1BYTE_EL;
                    }
                }
            }
        }
        /// <summary>
        /// Returns true only when four conditions hold: the HKLM key exists, its InstallPath folder
        /// holds the engine DLL, its VerNum parses as a Version with major 2 or more, and the
        /// second DLL sits in the executing assembly's directory. Any exception is swallowed and
        /// counts as unavailable. This covers a missing key or value, and a VerNum such as "2" that
        /// Version cannot parse because it needs at least major.minor ("2.0" works).
        /// </summary>
        private bool IsOcrComponentAvailable()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MIVOLIX\MIVOLIX Scan OCR"))
                {
                    if (File.Exists(Path.Combine(
                        (string)key.GetValue("InstallPath"), "Ocrsys.dll")))
                    {
                        Version version = new Version(
                            (string)key.GetValue("VerNum"));
                        if (version.Major >= 2)
                        {
                            string ydOcr = Path.Combine(
                                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                "YdOcrEngine.dll");
                            if (File.Exists(ydOcr))
                                return true;
                        }
                    }
                }
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// Same checks as IsOcrComponentAvailable, but it requires major version 3 or more: VerNum
        /// "3.1" passes and "2.9" fails. It gates the extra languages in OcrLanguages.
        /// </summary>
        private bool IsV3OcrComponentAvailable()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MIVOLIX\MIVOLIX Scan OCR"))
                {
                    if (File.Exists(Path.Combine(
                        (string)key.GetValue("InstallPath"), "Ocrsys.dll")))
                    {
                        Version version = new Version(
                            (string)key.GetValue("VerNum"));
                        if (version.Major >= 3)
                        {
                            string ydOcr = Path.Combine(
                                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                "YdOcrEngine.dll");
                            if (File.Exists(ydOcr))
                                return true;
                        }
                    }
                }
            }
            catch
            {
            }
            return false;
        }


        /// <summary>
        /// †Ïsˆµ‚¢‚ÌŠm”F‚ğs‚¤‚©‚Ç‚¤‚©‚Ìİ’è’l
        /// </summary>
        public bool ShowConfirmationDialog
        {
            // Reads and writes the checkbox directly, so it reflects what the user sees rather
            // than the stored OcrSetting until OK copies it over.
            get { return showConfirmationCheck.Checked; }
            set { showConfirmationCheck.Checked = value; }
        }

        /// <summary>
        /// OCR‚Ìİ’è€–Ú
        /// </summary>
        public OcrSetting OcrSetting
        {
            get { return ocrSettings; }
            // Stores the reference, not a copy, and immediately loads its values into the
            // controls; okButton_Click later mutates this same object. Set it before showing the
            // dialog, or the controls keep their designer defaults.
            set
            {
                ocrSettings = value;
                UpdateInfo();
            }
        }

        /// <summary>
        /// OCRİ’è‚Ìó‘Ô‚ğ•\¦‚·‚éƒtƒH[ƒ€—v‘f‚ğİ’è
        /// </summary>
        private void UpdateInfo()
        {
            ShowConfirmationDialog = OcrSetting.ShowConfirmationDialog;
            // The radio chosen here may be overridden below. The language radio is checked last,
            // so it wins in MultiLang mode.
            ocrAfontRadio.Checked = OcrSetting.FontType == OcrFontType.OCRA;

            // Each box is checked when its flag is fully present in TargetCharacter. The All box
            // is checked only when TargetCharacter equals exactly the union of the four flags, so
            // any extra bit leaves it unchecked. Changing the All box raises its CheckedChanged
            // handler, which locks or unlocks the four boxes.
            capitalAlphabetCheck.Checked = (OcrSetting.TargetCharacter & OcrTargetCharacter.CapitalAlphabet) == OcrTargetCharacter.CapitalAlphabet;
            smallAlphaCheck.Checked = (OcrSetting.TargetCharacter & OcrTargetCharacter.SmallAlphabet) == OcrTargetCharacter.SmallAlphabet;
            numericCheck.Checked = (OcrSetting.TargetCharacter & OcrTargetCharacter.Numeric) == OcrTargetCharacter.Numeric;
            symbolCheck.Checked = (OcrSetting.TargetCharacter & OcrTargetCharacter.Symbol) == OcrTargetCharacter.Symbol;
            if ((OcrTargetCharacter.SmallAlphabet | OcrTargetCharacter.CapitalAlphabet | OcrTargetCharacter.Numeric | OcrTargetCharacter.Symbol) == OcrSetting.TargetCharacter)
            {
                allSupportedCharacterCheck.Checked = true;
            }
            else
            {
                allSupportedCharacterCheck.Checked = false;
            }
            // The NumericUpDown accepts only 1 to 250, so a stored length outside that range
            // throws here, outside the try below.
            maxTextLength.Value = OcrSetting.MaxTextLength;
            try
            {
                // A saved MultiLang mode is shown only when the engine is installed; otherwise the
                // font radios are used.
                if (OcrSetting.OcrMode == OcrMode.MultiLang && IsOcrComponentAvailable())
                {
                    ocrLanguageRadio.Checked = true;
                    // Exceptions from these assignments are swallowed, leaving the affected
                    // controls as they were so the dialog still opens.
                    ocrLanguageCombo.SelectedItem = OcrSetting.Language;
                }
                else if (OcrSetting.FontType == OcrFontType.OCRA)
                {
                    ocrAfontRadio.Checked = true;
                }
                else if (OcrSetting.FontType == OcrFontType.OCRB)
                {
                    ocrBfontRadio.Checked = true;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// OK ƒ{ƒ^ƒ“‚Ì‚Æ‚«‚Ìˆ—
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            // Runs before the dialog closes with DialogResult.OK; Cancel closes without it,
            // leaving the stored setting untouched. FontType is written only when a font radio is
            // checked, so in language mode the previous font type is kept.
            OcrSetting.ShowConfirmationDialog = ShowConfirmationDialog;
            if (ocrAfontRadio.Checked)
            {
                OcrSetting.FontType = OcrFontType.OCRA;
            }
            else if (ocrBfontRadio.Checked)
            {
                OcrSetting.FontType = OcrFontType.OCRB;
            }

            SetCharacterType();

            OcrSetting.MaxTextLength = (int)maxTextLength.Value;

            // Language is written only in language mode; OcrAb mode keeps whatever language was
            // stored before.
            if (ocrLanguageRadio.Checked)
            {
                OcrSetting.Language = (OcrLanguage)ocrLanguageCombo.SelectedItem;
                OcrSetting.OcrMode = OcrMode.MultiLang;
            }
            else
            {
                OcrSetting.OcrMode = OcrMode.OcrAb;
            }
        }


        /// <summary>
        /// With All checked the stored value is the union of the four flags. With
        /// no box checked it is None.
        /// </summary>
        private void SetCharacterType()
        {
            // For example, with All unchecked and only the capital and numeric boxes checked, the
            // result is CapitalAlphabet | Numeric.
            if (allSupportedCharacterCheck.Checked)
            {
                OcrSetting.TargetCharacter = (OcrTargetCharacter.SmallAlphabet | OcrTargetCharacter.CapitalAlphabet | OcrTargetCharacter.Numeric | OcrTargetCharacter.Symbol);
            }
            else
            {
                OcrSetting.TargetCharacter = OcrTargetCharacter.None;
                if (capitalAlphabetCheck.Checked)
                {
                    OcrSetting.TargetCharacter |= OcrTargetCharacter.CapitalAlphabet;
                }
                if (numericCheck.Checked)
                {
                    OcrSetting.TargetCharacter |= OcrTargetCharacter.Numeric;
                }
                if (smallAlphaCheck.Checked)
                {
                    OcrSetting.TargetCharacter |= OcrTargetCharacter.SmallAlphabet;
                }
                if (symbolCheck.Checked)
                {
                    OcrSetting.TargetCharacter |= OcrTargetCharacter.Symbol;
                }
            }
           
        }

        /// <summary>
        /// “ÁíÄˆÒ‚«€—pƒ`ƒFƒbƒNƒ{ƒbƒNƒX‚ÌƒCƒxƒ“ƒg
        /// </summary>
        private void allSupportedCharacterRadio_CheckedChanged(object sender, EventArgs e)
        {
            // Checking All ticks the four boxes and locks them. Unchecking it only unlocks them
            // and leaves all four ticked for the user to clear.
            if (allSupportedCharacterCheck.Checked)
            {
                capitalAlphabetCheck.Checked = true;
                numericCheck.Checked = true;
                smallAlphaCheck.Checked = true;
                symbolCheck.Checked = true;
                capitalAlphabetCheck.Enabled = numericCheck.Enabled = smallAlphaCheck.Enabled = symbolCheck.Enabled = false;
            }
            else
            {
                capitalAlphabetCheck.Enabled = numericCheck.Enabled = smallAlphaCheck.Enabled = symbolCheck.Enabled = true;
            }
        }

        /// <summary>
        /// The combo items are OcrLanguage values, and this handler replaces their display text
        /// with the localized name from GetString. If the conversion throws, the item keeps its
        /// default text.
        /// </summary>
        private void ocrLanguageCombo_Format(object sender, ListControlConvertEventArgs e)
        {
            if (e.DesiredType == typeof(string))
            {
                try
                {
                    e.Value = GetString((OcrLanguage)e.ListItem);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Returns the localized resource string for each of the 24 listed languages and an empty
        /// string for any other value.
        /// </summary>
        private string GetString(OcrLanguage lang)
        {
            switch (lang)
            {
                case OcrLanguage.LNG_1BYTE_DE: return Properties.Resources.String_Lang_DE;
                case OcrLanguage.LNG_1BYTE_EN: return Properties.Resources.String_Lang_EN;
                case OcrLanguage.LNG_1BYTE_ES: return Properties.Resources.String_Lang_ES;
                case OcrLanguage.LNG_1BYTE_FR: return Properties.Resources.String_Lang_FR;
                case OcrLanguage.LNG_1BYTE_IT: return Properties.Resources.String_Lang_IT;
                case OcrLanguage.LNG_1BYTE_NL: return Properties.Resources.String_Lang_NL;
                case OcrLanguage.LNG_1BYTE_PT: return Properties.Resources.String_Lang_PT;
                case OcrLanguage.LNG_1BYTE_RU: return Properties.Resources.String_Lang_RU;
                case OcrLanguage.LNG_1BYTE_UK: return Properties.Resources.String_Lang_UK;
                case OcrLanguage.LNG_2BYTE_JP: return Properties.Resources.String_Lang_JA;
                case OcrLanguage.LNG_2BYTE_KO: return Properties.Resources.String_Lang_KO;
                case OcrLanguage.LNG_2BYTE_ZHS: return Properties.Resources.String_Lang_ZH_CN;
                case OcrLanguage.LNG_2BYTE_ZHT: return Properties.Resources.String_Lang_ZH_TW;
                case OcrLanguage.LNG_1BYTE_PL: return Properties.Resources.String_Lang_PL;
                case OcrLanguage.LNG_1BYTE_CS: return Properties.Resources.String_Lang_CS;
                case OcrLanguage.LNG_1BYTE_SK: return Properties.Resources.String_Lang_SK;
                case OcrLanguage.LNG_1BYTE_RO: return Properties.Resources.String_Lang_RO;
                case OcrLanguage.LNG_1BYTE_HU: return Properties.Resources.String_Lang_HU;
                case OcrLanguage.LNG_1BYTE_FI: return Properties.Resources.String_Lang_FI;
                case OcrLanguage.LNG_1BYTE_SV: return Properties.Resources.String_Lang_SV;
                case OcrLanguage.LNG_1BYTE_NO: return Properties.Resources.String_Lang_NO;
                case OcrLanguage.LNG_1BYTE_DA: return Properties.Resources.String_Lang_DA;
                case OcrLanguage.LNG_1BYTE_TR: return Properties.Resources.String_Lang_TR;
                case OcrLanguage.LNG_1BYTE_EL: return Properties.Resources.String_Lang_EL;
            }
            return string.Empty;
        }

        /// <summary>
        /// The three radios share groupBox1, so one selection change raises CheckedChanged on both
        /// the newly checked and the unchecked radio. Each handler recomputes the same state from
        /// scratch, so their order does not matter. Font mode enables the character-type group and
        /// disables the combo; language mode does the reverse.
        /// </summary>
        private void ocrLanguageRadio_CheckedChanged(object sender, EventArgs e)
        {
            groupBox2.Enabled = IsOcrABFontMode();
            ocrLanguageCombo.Enabled = !IsOcrABFontMode();
        }

        /// <summary>
        /// False means neither font radio is checked, which in this group leaves the language radio
        /// as the selection.
        /// </summary>
        private bool IsOcrABFontMode()
        {
            //“Ç‚İæ‚èƒ‚[ƒh‚ÌŒŸ’è
            return ocrAfontRadio.Checked || ocrBfontRadio.Checked;
        }

        /// <summary>
        /// Same enabling rule as ocrLanguageRadio_CheckedChanged.
        /// </summary>
        private void ocrBfontRadio_CheckedChanged(object sender, EventArgs e)
        {
            groupBox2.Enabled = IsOcrABFontMode();
            ocrLanguageCombo.Enabled = !IsOcrABFontMode();
        }

        /// <summary>
        /// Same enabling rule as ocrLanguageRadio_CheckedChanged.
        /// </summary>
        private void ocrAfontRadio_CheckedChanged(object sender, EventArgs e)
        {
            groupBox2.Enabled = IsOcrABFontMode();
            ocrLanguageCombo.Enabled = !IsOcrABFontMode();
        }

        /// <summary>
        /// g—p‚³‚ê‚Ä‚¢‚éƒŠƒ\[ƒX‚ğŠJ•ú‚·‚é‚½‚ß
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only on explicit disposal, not on the finalizer path.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Builds the designer layout; text, sizes and positions come from the form's resources, so
        /// localized builds can move controls. Before OcrSetting is assigned, the defaults are
        /// OCR-B checked, all four character boxes and All checked, and a length of 30 within
        /// 1–250. OK and Cancel carry DialogResult values, so either one closes the dialog; only OK
        /// also runs okButton_Click.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OCRSettingsForm));
            this.ocrAfontRadio = new System.Windows.Forms.RadioButton();
            this.ocrBfontRadio = new System.Windows.Forms.RadioButton();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.ocrLanguageCombo = new System.Windows.Forms.ComboBox();
            this.ocrLanguageRadio = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.symbolCheck = new System.Windows.Forms.CheckBox();
            this.smallAlphaCheck = new System.Windows.Forms.CheckBox();
            this.capitalAlphabetCheck = new System.Windows.Forms.CheckBox();
            this.numericCheck = new System.Windows.Forms.CheckBox();
            this.allSupportedCharacterCheck = new System.Windows.Forms.CheckBox();
            this.showConfirmationCheck = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.maxTextLength = new System.Windows.Forms.NumericUpDown();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.maxTextLength)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ocrAfontRadio
            // 
            resources.ApplyResources(this.ocrAfontRadio, "ocrAfontRadio");
            this.ocrAfontRadio.Name = "ocrAfontRadio";
            this.ocrAfontRadio.UseVisualStyleBackColor = true;
            this.ocrAfontRadio.CheckedChanged += new System.EventHandler(this.ocrAfontRadio_CheckedChanged);
            // 
            // ocrBfontRadio
            // 
            resources.ApplyResources(this.ocrBfontRadio, "ocrBfontRadio");
            this.ocrBfontRadio.Checked = true;
            this.ocrBfontRadio.Name = "ocrBfontRadio";
            this.ocrBfontRadio.TabStop = true;
            this.ocrBfontRadio.UseVisualStyleBackColor = true;
            this.ocrBfontRadio.CheckedChanged += new System.EventHandler(this.ocrBfontRadio_CheckedChanged);
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.ocrLanguageCombo);
            this.groupBox1.Controls.Add(this.ocrLanguageRadio);
            this.groupBox1.Controls.Add(this.ocrAfontRadio);
            this.groupBox1.Controls.Add(this.ocrBfontRadio);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // ocrLanguageCombo
            // 
            resources.ApplyResources(this.ocrLanguageCombo, "ocrLanguageCombo");
            this.ocrLanguageCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ocrLanguageCombo.FormattingEnabled = true;
            this.ocrLanguageCombo.Name = "ocrLanguageCombo";
            this.ocrLanguageCombo.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.ocrLanguageCombo_Format);
            // 
            // ocrLanguageRadio
            // 
            resources.ApplyResources(this.ocrLanguageRadio, "ocrLanguageRadio");
            this.ocrLanguageRadio.Name = "ocrLanguageRadio";
            this.ocrLanguageRadio.TabStop = true;
            this.ocrLanguageRadio.UseVisualStyleBackColor = true;
            this.ocrLanguageRadio.CheckedChanged += new System.EventHandler(this.ocrLanguageRadio_CheckedChanged);
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this.symbolCheck);
            this.groupBox2.Controls.Add(this.smallAlphaCheck);
            this.groupBox2.Controls.Add(this.capitalAlphabetCheck);
            this.groupBox2.Controls.Add(this.numericCheck);
            this.groupBox2.Controls.Add(this.allSupportedCharacterCheck);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // symbolCheck
            // 
            resources.ApplyResources(this.symbolCheck, "symbolCheck");
            this.symbolCheck.Checked = true;
            this.symbolCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            this.symbolCheck.Name = "symbolCheck";
            this.symbolCheck.UseVisualStyleBackColor = true;
            // 
            // smallAlphaCheck
            // 
            resources.ApplyResources(this.smallAlphaCheck, "smallAlphaCheck");
            this.smallAlphaCheck.Checked = true;
            this.smallAlphaCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            this.smallAlphaCheck.Name = "smallAlphaCheck";
            this.smallAlphaCheck.UseVisualStyleBackColor = true;
            // 
            // capitalAlphabetCheck
            // 
            resources.ApplyResources(this.capitalAlphabetCheck, "capitalAlphabetCheck");
            this.capitalAlphabetCheck.Checked = true;
            this.capitalAlphabetCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            this.capitalAlphabetCheck.Name = "capitalAlphabetCheck";
            this.capitalAlphabetCheck.UseVisualStyleBackColor = true;
            // 
            // numericCheck
            // 
            resources.ApplyResources(this.numericCheck, "numericCheck");
            this.numericCheck.Checked = true;
            this.numericCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            this.numericCheck.Name = "numericCheck";
            this.numericCheck.UseVisualStyleBackColor = true;
            // 
            // allSupportedCharacterCheck
            // 
            resources.ApplyResources(this.allSupportedCharacterCheck, "allSupportedCharacterCheck");
            this.allSupportedCharacterCheck.Checked = true;
            this.allSupportedCharacterCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            this.allSupportedCharacterCheck.Name = "allSupportedCharacterCheck";
            this.allSupportedCharacterCheck.UseVisualStyleBackColor = true;
            this.allSupportedCharacterCheck.CheckedChanged += new System.EventHandler(this.allSupportedCharacterRadio_CheckedChanged);
            // 
            // showConfirmationCheck
            // 
            resources.ApplyResources(this.showConfirmationCheck, "showConfirmationCheck");
            this.showConfirmationCheck.Name = "showConfirmationCheck";
            this.showConfirmationCheck.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // maxTextLength
            // 
            resources.ApplyResources(this.maxTextLength, "maxTextLength");
            this.maxTextLength.Maximum = new decimal(new int[] {
            250,
            0,
            0,
            0});
            this.maxTextLength.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.maxTextLength.Name = "maxTextLength";
            this.maxTextLength.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.cancelButton, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.okButton, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // OCRSettingsForm
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.maxTextLength);
            this.Controls.Add(this.showConfirmationCheck);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OCRSettingsForm";
            this.ShowInTaskbar = false;
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.maxTextLength)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
