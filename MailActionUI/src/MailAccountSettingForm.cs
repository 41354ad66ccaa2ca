/*
 * Edits a MailAccountSetting in a modal dialog. The AccountSetting setter loads a setting object
 * into the controls, and the getter, the OK button and the test button copy the control values
 * back into that same object. Choosing an SMTP authentication entry switches between the user and
 * password fields and the OAuth provider fields. The provider combo box drives silent, interactive
 * and sign-out calls to OAuthService, and their results decide which sign-in button is visible.
 * The constructor adjusts fonts and right-to-left layout and fills the MAPI profile list before
 * any setting is loaded, so the setter is meant to run after construction. The test button sends a
 * message to the sender address through MailActionImpl on a worker thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Mivolix.Action;
using Mivolix.Mail;
using Mivolix.Mail.OAuth;

namespace MailActionUI {
  /// <summary>
  /// Reads and writes one MailAccountSetting held in m_Setting. The two enum-to-name dictionaries
  /// let the combo boxes hold display strings while the setting holds enum values.
  /// </summary>
  public class MailAccountSettingForm : Form{
    /// <summary>
    /// Starts as a fresh instance, so reading AccountSetting before it is ever assigned still has
    /// an object to fill.
    /// </summary>
    private MailAccountSetting m_Setting = new MailAccountSetting();
    /// <summary>
    /// True only while the setter writes the host box, so UserName_TextChanged can tell a load from
    /// a user edit.
    /// </summary>
    private bool m_IsSettingValueChanging = false;
    /// <summary>
    /// The combo box items are these display strings. Lookups go from a selected string back to its
    /// key by comparing values with an exact, ordinal ==.
    /// </summary>
    private readonly Dictionary<SmtpAuthMethod, string> m_AuthAuthMethodToName = new Dictionary<SmtpAuthMethod, string>{
      {SmtpAuthMethod.BASIC, Strings.Mail_SMTP_Auth_PLAIN},
      {SmtpAuthMethod.OAUTH2, Strings.Mail_SMTP_Auth_XOAUTH}
    };
    /// <summary>
    /// Holds a single provider, so the OAuth combo box offers only that one entry.
    /// </summary>
    private readonly Dictionary<OAuthProvider, string> m_OAuthProviderToName = new Dictionary<OAuthProvider, string>{
      {OAuthProvider.Google, Strings.Mail_OAuth_Google}
    };

    /// <summary>
    /// InitializeComponent must run first because every later step touches the controls it creates.
    /// The host TextChanged handler is attached last, so text set from the designer resources never
    /// reaches it.
    /// </summary>
    public MailAccountSettingForm() {
      this.InitializeComponent();

      // フォントの切り替え
      Font font = this.ChangeFont(this.Font);
      // Walk the controls only when a different font was chosen.
      if (!font.Equals(this.Font)) {
        this.ChangeFont(this.Controls, font);
      }

      // RTL
      if (this.RightToLeft == RightToLeft.Yes) {
        // Only the group box's direct children are mirrored. The table layout panel with the
        // dialog buttons and the sender address fields, which sit on the form itself, keep their
        // positions.
        RightControlLayout(m_ValueGroupBox);
      }

      

      // Mapiプロファイルの追加
      this.AddMapiProfilse();

      // ユーザー以下のフィールドをユーザー名変更されたらクリアする
      this.m_HostTextBox.TextChanged += new EventHandler(this.UserName_TextChanged);

    }

    /// <summary>
    /// Despite its name, this handler is attached to the host box. It clears only the two text
    /// boxes, and the setting object changes only when the controls are read back.
    /// </summary>
    private void UserName_TextChanged(object sender, EventArgs e) {
      // Clear the credentials only when the host is edited after the settings were confirmed.
      // Programmatic loads raise the flag and are skipped.
      if (m_Setting.hasConfirmedSettings && !this.m_IsSettingValueChanging) {
        // ユーザー
        this.m_UserHostTextBox.Text          = string.Empty;

        // パスワード
        this.m_UserPasswordTextBox.Text      = string.Empty;
      }
    }

    /// <summary>
    /// An exception from any child stops the loop, and the children already moved stay moved.
    /// </summary>
    private static void RightControlLayout(Control target) {
      try {
        for (var i = 0; i < target.Controls.Count; i++) {
          // Mirror each child horizontally inside the group box. For a box 400 wide, a control at
          // Left 10 and 100 wide moves to 400 - (10 + 100) = 290.
          target.Controls[i].Left = target.Width - (target.Controls[i].Left + target.Controls[i].Width);
        }
      }
      catch { }
    }

    /// <summary>フォントを変更する</summary>
    /// <param name="font">変更前フォント</param>
    /// <returns>変更後フォント</returns>
    private Font ChangeFont(Font font) {
      // アクションIFのローカライザーフォント名
      string lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
      // For these UI languages, switch to Microsoft Sans Serif at the same size. Other languages
      // keep the designer font.
      if (lang == "zh" || lang == "tr" || lang == "lv" || lang == "hr" || lang == "ru") {
        // Returns a new Font on each call. The constructor compares it with the form font to
        // decide whether to walk the controls.
        return new Font("Microsoft Sans Serif", font.Size);
      } 

      return font;
    }

    /// <summary>コントロールのフォントを変更する</summary>
    /// <param name="ctlCollection"></param>
    /// <param name="font"></param>
    private void ChangeFont(Control.ControlCollection ctlCollection, Font font) {
      // A null font leaves every control unchanged.
      if (font == null) {
        return;
      }

      // Depth-first walk: each control gets the font, then its children do, so controls inside the
      // group box and the table panel are covered.
      foreach (Control ctl in ctlCollection) {
        ctl.Font = font;
        if (ctl.HasChildren) {
          this.ChangeFont(ctl.Controls, font);
        }
      }
    }

    #region コントロール

    private void AddMapiProfilse() {
      try {
        // If profile enumeration throws NotSupportedException, the list stays empty and the
        // finally block disables MAPI mode.
        m_MapiProfileComboBox.Items.AddRange(MailActionImpl.GetMapiProfileNames());
        // Selecting the first profile gives the setter and GetDisplayActionSetting a non-null
        // SelectedItem even before any setting is loaded.
        if (m_MapiProfileComboBox.Items.Count > 0) {
          m_MapiProfileComboBox.SelectedIndex = 0;
        }
      }
      catch (NotSupportedException) {
      }
      finally {
        // プロファイルが一つでもあればMAPIモードを使用可能にする
        bool enabled = m_MapiProfileComboBox.Items.Count > 0;
        // MAPI can be chosen only when at least one profile exists.
        m_MapiProfileComboBox.Enabled  = enabled;
        this.m_MapiModeRadioButton.Enabled = enabled;
      }
    }

    /// <summary>
    /// 設定値を取得/設定する
    /// </summary>
    public MailAccountSetting AccountSetting {
      // Reading this property overwrites m_Setting with what the controls currently show.
      get {
        // Each read also writes the controls into the object the setter received, so any caller
        // holding that object sees the change too.
        this.GetDisplayActionSetting();

        return this.m_Setting;
      }
      // The order of assignments matters here. The host box is written under the flag. The port
      // must lie within the up-down's Minimum and Maximum, or the assignment throws. The combo box
      // fillers run last and read the newly assigned m_Setting to choose their selection.
      set {
        // Keep the caller's object itself. Later reads write the control values back into it.
        this.m_Setting = value;

        // パスワード
        this.m_UserPasswordTextBox.Text      = this.m_Setting.AuthentificationPassword;

        // ユーザー
        this.m_UserHostTextBox.Text          = this.m_Setting.AuthentificationUserName;

        // SSL
        this.m_UseSslCheckBox.Checked        = this.m_Setting.EnableSsl;

        // 送信元アドレス
        this.m_SenderAddressTextBox.Text     = this.m_Setting.FromAddress;

        // SMTPserver
        this.m_IsSettingValueChanging        = true;
        // Raise the flag around this assignment so UserName_TextChanged does not clear the user
        // name and password that were just loaded above.
        this.m_HostTextBox.Text              = this.m_Setting.SmtpServer;
        // Reset right away, so later user edits of the host clear the credentials again.
        this.m_IsSettingValueChanging        = false;

        // ポート番号
        this.m_PortNumericUpDown.Value       = this.m_Setting.SmtpPort;

        // MAPIプロファイル名
        if (this.m_Setting.MapiProfileName != null && this.m_MapiProfileComboBox.Items.Count > 0) {
          // FindString picks the first item that starts with the text, ignoring case. For example,
          // with items "Work 2" and "Work", a saved "Work" gives index 0 and selects "Work 2".
          int index = this.m_MapiProfileComboBox.FindString(this.m_Setting.MapiProfileName);
          // FindString does a prefix match. If the saved profile is not in the list, fall back to
          // the first profile.
          this.m_MapiProfileComboBox.SelectedIndex = index >= 0 ? index : 0;
        }
        else if (this.m_MapiProfileComboBox.Items.Count > 0) {
          // A null saved name selects the first profile. With no profiles, neither branch runs and
          // the selection is left as it is.
          this.m_MapiProfileComboBox.SelectedIndex = 0;
        }

        // メールモード
        this.SetMode(this.m_Setting.Mode);

        // 認証
        this.AddAuthenditifactionItems();

        // OAuthプロバイダー
        this.AddOAuthProviderItems();
      }
    }

    /// <summary>
    /// アクションの設定表示処理
    /// </summary>
    private void GetDisplayActionSetting() {

      // 認証パスワード
      this.m_Setting.AuthentificationPassword = this.m_UserPasswordTextBox.Text;

      // 認証ユーザ名
      this.m_Setting.AuthentificationUserName = this.m_UserHostTextBox.Text;

      // SSL
      this.m_Setting.EnableSsl = this.m_UseSslCheckBox.Checked;

      // 送信元アドレス
      this.m_Setting.FromAddress = this.m_SenderAddressTextBox.Text;

      // SMTP サーバ
      this.m_Setting.SmtpServer = this.m_HostTextBox.Text;

      // SMTP ポート番号
      this.m_Setting.SmtpPort = (int)this.m_PortNumericUpDown.Value;

      // モード
      this.m_Setting.Mode = this.GetMode();

      // MAPIプロファイル
      if (this.m_MapiProfileComboBox.SelectedItem != null) {
        // With no profile selected, the previously stored profile name is kept.
        this.m_Setting.MapiProfileName = (string)this.m_MapiProfileComboBox.SelectedItem;
      }

      // SMTP認証
      if (this.m_SmtpAuthComboBox.SelectedItem != null) {
        // The reverse lookup by display text needs the exact localized string that
        // AddAuthenditifactionItems put into the list.
        string name = this.m_SmtpAuthComboBox.SelectedItem.ToString();
        // FirstOrDefault returns a default pair when no name matches, so the key falls back to the
        // enum's default value.
        this.m_Setting.SmtpAuthMethod = this.m_AuthAuthMethodToName.FirstOrDefault(pair => pair.Value == name).Key;
      }

      // OAuthプロバイダー
      if (this.m_OAuthProviderComboBox.SelectedItem != null) {
        string name = this.m_OAuthProviderComboBox.SelectedItem?.ToString();
        // Same lookup as above. An unmatched name yields the provider enum's default value.
        this.m_Setting.OAuthProvider = this.m_OAuthProviderToName.FirstOrDefault(pair => pair.Value == name).Key;
      }
    }

    /// <summary>モードラジオボタン状態設定</summary>
    /// <param name="mode">モード</param>
    private void SetMode(MailMode mode) {
      // SetMode and GetMode are not symmetric. A loaded mode other than SMTP or EXTENDED_MAPI
      // shows on the third button and is read back as MAPI, so loading and then reading such a
      // setting changes its Mode.
      switch ( mode ) {
        case MailMode.SMTP:
          this.m_SmtpModeRadioButton.Checked = true;
          break;
        case MailMode.EXTENDED_MAPI:
          this.m_MapiModeRadioButton.Checked = true;
          break;
        // Any other mode (MAPI, the Windows mail program) is shown on the third button.
        default:
          this.m_SmtpAndMapiModeRadioButton.Checked = true;
          break;
      }
    }

    /// <summary>モードラジオボタン状態取得</summary>
    /// <returns>モード</returns>
    private MailMode GetMode() {
      // The buttons are checked in order, and MAPI is returned whenever neither of the first two
      // is checked.
      if ( this.m_SmtpModeRadioButton.Checked ) {
        return MailMode.SMTP;
      }
      else if ( this.m_MapiModeRadioButton.Checked ) {
        return MailMode.EXTENDED_MAPI;
      }
      else {
        return MailMode.MAPI;
      }
    }

    /// <summary>
    /// Runs on every setter call. Clear empties the list before the refill, so the display strings
    /// are not listed twice.
    /// </summary>
    private void AddAuthenditifactionItems() {
      this.m_SmtpAuthComboBox.Items.Clear();
      this.m_SmtpAuthComboBox.Items.AddRange(this.m_AuthAuthMethodToName.Values.ToArray());
      this.m_SmtpAuthComboBox.SelectedIndexChanged += this.SmtpAuthComboBox_SelectedIndexChanged;
      // Setting SelectedItem raises SelectedIndexChanged, so attach the handler first to make
      // UpdateControlStates run for the loaded method. If no entry matches, the default pair's
      // Value is null and nothing is selected.
      this.m_SmtpAuthComboBox.SelectedItem = this.m_AuthAuthMethodToName.FirstOrDefault(this.AccountSettingHasSameSmtpAuthMethod).Value;
    }

    /// <summary>
    /// Called after AddAuthenditifactionItems. When the provider selection triggers
    /// UpdateControlStates, the auth method is therefore already selected.
    /// </summary>
    private void AddOAuthProviderItems() {
      this.m_OAuthProviderComboBox.Items.Clear();
      this.m_OAuthProviderComboBox.Items.AddRange(this.m_OAuthProviderToName.Values.ToArray());
      this.m_OAuthProviderComboBox.SelectedIndexChanged += this.OAuthComboBox_SelectedIndexChanged;
      // Selecting the provider triggers the silent sign-in and the button refresh in
      // OAuthComboBox_SelectedIndexChanged.
      this.m_OAuthProviderComboBox.SelectedItem = this.m_OAuthProviderToName.FirstOrDefault(this.AccountSettingHasSameOAuthProvider).Value;
    }

    private void SmtpAuthComboBox_SelectedIndexChanged(object sender, EventArgs e) {
      // 認証設定に従ってコントロールの状態も切り替える
      UpdateControlStates();
    }

    /// <summary>
    /// Predicate for FirstOrDefault in AddAuthenditifactionItems. It reads m_Setting, so it must
    /// run after the setter has assigned the new object.
    /// </summary>
    private bool AccountSettingHasSameSmtpAuthMethod(KeyValuePair<SmtpAuthMethod, string> pair) {
      return pair.Key == this.m_Setting.SmtpAuthMethod;
    }

    private bool AccountSettingHasSameOAuthProvider(KeyValuePair<OAuthProvider, string> pair) {
      return pair.Key == this.m_Setting.OAuthProvider;
    }

    /// <summary>
    /// This async void handler is not awaited by its caller. After the await, execution continues
    /// on the UI thread through the Windows Forms synchronization context, which lets
    /// UpdateControlStates touch controls. With no selection, name is null and the provider falls
    /// back to the enum default.
    /// </summary>
    private async void OAuthComboBox_SelectedIndexChanged(object sender, EventArgs e) {
      string name = this.m_OAuthProviderComboBox.SelectedItem?.ToString();
      OAuthProvider oauthProvider = this.m_OAuthProviderToName.FirstOrDefault(pair => pair.Value == name).Key;

      // サインインしている場合はサイレントサインインを実行して認証情報を更新しておく
      try {
        // Failures are ignored so the buttons below still reflect the current sign-in state.
        await OAuthService.AttemptSilentSignInAsync(oauthProvider, OAuthUsage.SMTPSend);
      }
      catch { }

      // 認証設定に従ってコントロールの状態も切り替える
      UpdateControlStates();
    }
    

    /// <summary>
    /// Uses the same reverse lookup as the other handlers, so a null selection signs in with the
    /// provider enum's default value.
    /// </summary>
    private async void SignInButton_Click(object sender, EventArgs e) {
      string name = this.m_OAuthProviderComboBox.SelectedItem?.ToString();
      OAuthProvider oauthProvider = this.m_OAuthProviderToName.FirstOrDefault(pair => pair.Value == name).Key;

      try {
        // 対話型でサインインを試みる
        await OAuthService.AttemptInteractiveSignInAsync(oauthProvider, OAuthUsage.SMTPSend);
      }
      catch (Exception ex) {
        // Sign-in errors are reported, but the buttons are refreshed either way.
        ShowMessageBox(ex);
      }

      // The result of the interactive sign-in decides whether Sign-in or Sign-out is shown.
      UpdateControlStatesForOAuth();
    }

    /// <summary>
    /// The button's DialogResult closes the dialog. This handler stores the control values in
    /// m_Setting first.
    /// </summary>
    private void OkButton_Click(object sender, EventArgs e) {
      this.GetDisplayActionSetting();
    }

    /// <summary>認証に関わるコントロールの状態を現在の設定値に合わせて更新する</summary>
    private void UpdateControlStates() {
      // 認証
      string name = this.m_SmtpAuthComboBox.SelectedItem?.ToString();
      KeyValuePair<SmtpAuthMethod, string> pair = this.m_AuthAuthMethodToName.FirstOrDefault(auth => auth.Value == name);
      // An unmatched or empty selection gives the default key. Plain shows the user and password
      // fields, XOAuth shows the provider fields.
      switch ( pair.Key ) {
        // This only changes visibility. Hidden user name and password text stays in the boxes and
        // is still written to the setting by GetDisplayActionSetting.
        case SmtpAuthMethod.BASIC:
          this.m_UserHostTextBox.Visible          = true;
          this.m_UserPasswordTextBox.Visible      = true;
          this.m_UserHostLabel.Visible            = true;
          this.m_UserPasswordLabel.Visible        = true;
          this.m_OAuthProviderLabel.Visible       = false;
          this.m_OAuthProviderComboBox.Visible    = false;
          this.m_SignInButton.Visible             = false;
          this.m_SignOutButton.Visible            = false;
          break;
        case SmtpAuthMethod.OAUTH2:
          this.m_UserHostTextBox.Visible          = false;
          this.m_UserPasswordTextBox.Visible      = false;
          this.m_UserHostLabel.Visible            = false;
          this.m_UserPasswordLabel.Visible        = false;
          this.m_OAuthProviderLabel.Visible       = true;
          this.m_OAuthProviderComboBox.Visible    = true;
          // The sign-in and sign-out buttons are shown only when XOAuth is selected, and only one
          // of them depending on the sign-in state.
          UpdateControlStatesForOAuth();
          break;
      }
    }

    private void UpdateControlStatesForOAuth() {
      // OAuthプロバイダー
      string name = this.m_OAuthProviderComboBox.SelectedItem?.ToString();
      // Sets only the visibility of the sign-in and sign-out buttons. It is reached from
      // UpdateControlStates and after sign-in or sign-out, and leaves the provider label and combo
      // box as they are.
      KeyValuePair<OAuthProvider, string> pair = this.m_OAuthProviderToName.FirstOrDefault(auth => auth.Value == name);
      // サインインしていない場合はサインインボタンを、している場合はサインアウトボタンを表示する
      m_SignInButton.Visible  = !OAuthService.IsSignedIn(pair.Key, OAuthUsage.SMTPSend);
      // IsSignedIn is queried a second time here. When both answers agree, exactly one of the two
      // buttons is visible.
      m_SignOutButton.Visible = OAuthService.IsSignedIn(pair.Key, OAuthUsage.SMTPSend);
    }

    /// <summary>
    /// Unlike sign-in, a failed sign-out shows no message.
    /// </summary>
    private async void SignOutButton_Click(object sender, EventArgs e) {
      string name = this.m_OAuthProviderComboBox.SelectedItem?.ToString();
      OAuthProvider oauthProvider = this.m_OAuthProviderToName.FirstOrDefault(pair => pair.Value == name).Key;

      try {
        await OAuthService.SignOutAsync(oauthProvider, OAuthUsage.SMTPSend);
      }
      catch { }

      // Refresh the buttons even if sign-out failed.
      UpdateControlStatesForOAuth();
    }

    private void ShowMessageBox(Exception exception) {
      // The resource format is filled in order with the XOAuth caption, a line break, and then the
      // exception text.
      String message = String.Format(Strings.Msg_X_New_Line_Y, Strings.Mail_XOAuth, Environment.NewLine, exception.Message);

      // Passing this form as the owner ties the box to the dialog, and GetMessageBoxOptions adds
      // right-to-left flags when needed.
      MessageBox.Show(this, message, Strings.Mail_Sending_Result, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, GetMessageBoxOptions(this));
    }

    private static MessageBoxOptions GetMessageBoxOptions(Control owner) {
      // Zero means no options. Right-to-left reading is used when the form or the UI culture is
      // right-to-left.
      MessageBoxOptions result = 0;
      // Example: a form set to RightToLeft.Yes gets RightAlign | RtlReading whatever the culture.
      // A left-to-right form under an Arabic UI culture gets the same flags from the culture check
      // below.
      if ( owner != null && owner.RightToLeft == RightToLeft.Yes ) {
        result = (MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
      }
      else {
        if ( CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ) {
          result |= MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;
        }
      }
      return result;
    }

    #endregion

    #region テストメール送信

    /// <summary>
    /// async void handler. DoAction runs on a thread-pool thread, and the code after the await
    /// resumes on the UI thread.
    /// </summary>
    private async void Test_Click(object sender, EventArgs e) {
        try
        {
            var module = new MailActionImpl();
            // The getter first copies the current control values into m_Setting, so the test uses
            // unsaved edits.
            module.Setting = this.AccountSetting;
            // 件名
            module.Subject = Strings.Mail_Test_Email_Title;
            // 本文
            module.Body = Strings.Mail_Test_Email_Title2;
            // 宛先(送信元アドレス)
            ContactInfo recipient = new ContactInfo();
            // The test message is sent to the sender's own address.
            recipient.MailAddress = this.AccountSetting.FromAddress;
            // All three AccountSetting reads in this method happen before the await, so they see
            // the same control values.
            recipient.Name = this.AccountSetting.FromAddress;
            // Exactly one recipient is added: the sender address, with that address also used as
            // the display name.
            module.AddRecipient(recipient);
            // テストの送信
            await Task.Run(() => module.DoAction());
            // Reached only when DoAction returns normally. A throwing DoAction skips this box and
            // goes to the catch blocks.
            MessageBox.Show(string.Format(Strings.Bubble_XOAuth_Test_Mail_Send, recipient.MailAddress), Strings.Mail_Test_Email_Send, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, GetMessageBoxOptions(this));
        }
        catch (ActionException actionException)
        {
            // Only ActionException messages are shown. Any other exception ends the test with no
            // message.
            MessageBox.Show(this, actionException.Message, Strings.Mail_Test_Email_Send, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, GetMessageBoxOptions(this));
        }
        catch (Exception)
        {
        }
    }

    #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

    /// <summary>
    /// Designer-created controls. The ones placed in m_ValueGroupBox are the ones
    /// RightControlLayout mirrors for right-to-left layouts.
    /// </summary>
    private Button m_CancelButton;
    private Button m_OkButton;
    private Label m_SenderAddresLlabel;
    private TextBox m_SenderAddressTextBox;
    private RadioButton m_SmtpModeRadioButton;
    private RadioButton m_MapiModeRadioButton;
    private RadioButton m_SmtpAndMapiModeRadioButton;
    private ComboBox m_MapiProfileComboBox;
    private Label m_MapiProfileLabel;
    private Label m_HostLabel;
    private TextBox m_HostTextBox;
    private Label m_PortLabel;
    private NumericUpDown m_PortNumericUpDown;
    private CheckBox m_UseSslCheckBox;
    private Label m_SslLabel;
    private GroupBox m_ValueGroupBox;
    private TextBox m_UserPasswordTextBox;
    private Label m_UserPasswordLabel;
    private TextBox m_UserHostTextBox;
    private Label m_UserHostLabel;
    /// <summary>
    /// Holds the test, OK and cancel buttons in one row, in that column order.
    /// </summary>
    private TableLayoutPanel tableLayoutPanel1;
    private Button m_TestButton;
    private ComboBox m_SmtpAuthComboBox;
    private Label m_SmtpAuthLabel;
    private Label m_OAuthProviderLabel;
    private ComboBox m_OAuthProviderComboBox;
    private Button m_SignOutButton;
    private Button m_SignInButton;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing ) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      // The base Control disposal also disposes the child controls added in InitializeComponent.
      base.Dispose( disposing );
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MailAccountSettingForm));
      this.m_CancelButton = new System.Windows.Forms.Button();
      this.m_OkButton = new System.Windows.Forms.Button();
      this.m_SenderAddresLlabel = new System.Windows.Forms.Label();
      this.m_SenderAddressTextBox = new System.Windows.Forms.TextBox();
      this.m_SmtpModeRadioButton = new System.Windows.Forms.RadioButton();
      this.m_MapiModeRadioButton = new System.Windows.Forms.RadioButton();
      this.m_SmtpAndMapiModeRadioButton = new System.Windows.Forms.RadioButton();
      this.m_MapiProfileComboBox = new System.Windows.Forms.ComboBox();
      this.m_MapiProfileLabel = new System.Windows.Forms.Label();
      this.m_HostLabel = new System.Windows.Forms.Label();
      this.m_HostTextBox = new System.Windows.Forms.TextBox();
      this.m_PortLabel = new System.Windows.Forms.Label();
      this.m_PortNumericUpDown = new System.Windows.Forms.NumericUpDown();
      this.m_UseSslCheckBox = new System.Windows.Forms.CheckBox();
      this.m_SslLabel = new System.Windows.Forms.Label();
      this.m_ValueGroupBox = new System.Windows.Forms.GroupBox();
      this.m_SignOutButton = new System.Windows.Forms.Button();
      this.m_SignInButton = new System.Windows.Forms.Button();
      this.m_OAuthProviderLabel = new System.Windows.Forms.Label();
      this.m_OAuthProviderComboBox = new System.Windows.Forms.ComboBox();
      this.m_SmtpAuthComboBox = new System.Windows.Forms.ComboBox();
      this.m_SmtpAuthLabel = new System.Windows.Forms.Label();
      this.m_UserPasswordTextBox = new System.Windows.Forms.TextBox();
      this.m_UserHostTextBox = new System.Windows.Forms.TextBox();
      this.m_UserHostLabel = new System.Windows.Forms.Label();
      this.m_UserPasswordLabel = new System.Windows.Forms.Label();
      this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
      this.m_TestButton = new System.Windows.Forms.Button();
      ((System.ComponentModel.ISupportInitialize)(this.m_PortNumericUpDown)).BeginInit();
      this.m_ValueGroupBox.SuspendLayout();
      this.tableLayoutPanel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // m_CancelButton
      // 
      resources.ApplyResources(this.m_CancelButton, "m_CancelButton");
      this.m_CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.m_CancelButton.Name = "m_CancelButton";
      this.m_CancelButton.UseVisualStyleBackColor = true;
      // 
      // m_OkButton
      // 
      resources.ApplyResources(this.m_OkButton, "m_OkButton");
      this.m_OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.m_OkButton.Name = "m_OkButton";
      this.m_OkButton.UseVisualStyleBackColor = true;
      this.m_OkButton.Click += new System.EventHandler(this.OkButton_Click);
      // 
      // m_SenderAddresLlabel
      // 
      resources.ApplyResources(this.m_SenderAddresLlabel, "m_SenderAddresLlabel");
      this.m_SenderAddresLlabel.Name = "m_SenderAddresLlabel";
      // 
      // m_SenderAddressTextBox
      // 
      resources.ApplyResources(this.m_SenderAddressTextBox, "m_SenderAddressTextBox");
      this.m_SenderAddressTextBox.Name = "m_SenderAddressTextBox";
      // 
      // m_SmtpModeRadioButton
      // 
      resources.ApplyResources(this.m_SmtpModeRadioButton, "m_SmtpModeRadioButton");
      this.m_SmtpModeRadioButton.Name = "m_SmtpModeRadioButton";
      this.m_SmtpModeRadioButton.UseVisualStyleBackColor = true;
      // 
      // m_MapiModeRadioButton
      // 
      resources.ApplyResources(this.m_MapiModeRadioButton, "m_MapiModeRadioButton");
      this.m_MapiModeRadioButton.Name = "m_MapiModeRadioButton";
      this.m_MapiModeRadioButton.UseVisualStyleBackColor = true;
      // 
      // m_SmtpAndMapiModeRadioButton
      // 
      resources.ApplyResources(this.m_SmtpAndMapiModeRadioButton, "m_SmtpAndMapiModeRadioButton");
      this.m_SmtpAndMapiModeRadioButton.Checked = true;
      this.m_SmtpAndMapiModeRadioButton.Name = "m_SmtpAndMapiModeRadioButton";
      this.m_SmtpAndMapiModeRadioButton.TabStop = true;
      this.m_SmtpAndMapiModeRadioButton.UseVisualStyleBackColor = true;
      // 
      // m_MapiProfileComboBox
      // 
      this.m_MapiProfileComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.m_MapiProfileComboBox.FormattingEnabled = true;
      resources.ApplyResources(this.m_MapiProfileComboBox, "m_MapiProfileComboBox");
      this.m_MapiProfileComboBox.Name = "m_MapiProfileComboBox";
      // 
      // m_MapiProfileLabel
      // 
      resources.ApplyResources(this.m_MapiProfileLabel, "m_MapiProfileLabel");
      this.m_MapiProfileLabel.Name = "m_MapiProfileLabel";
      // 
      // m_HostLabel
      // 
      resources.ApplyResources(this.m_HostLabel, "m_HostLabel");
      this.m_HostLabel.Name = "m_HostLabel";
      // 
      // m_HostTextBox
      // 
      resources.ApplyResources(this.m_HostTextBox, "m_HostTextBox");
      this.m_HostTextBox.Name = "m_HostTextBox";
      // 
      // m_PortLabel
      // 
      resources.ApplyResources(this.m_PortLabel, "m_PortLabel");
      this.m_PortLabel.Name = "m_PortLabel";
      // 
      // m_PortNumericUpDown
      // 
      resources.ApplyResources(this.m_PortNumericUpDown, "m_PortNumericUpDown");
      this.m_PortNumericUpDown.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
      this.m_PortNumericUpDown.Name = "m_PortNumericUpDown";
      this.m_PortNumericUpDown.Value = new decimal(new int[] {
            25,
            0,
            0,
            0});
      // 
      // m_UseSslCheckBox
      // 
      resources.ApplyResources(this.m_UseSslCheckBox, "m_UseSslCheckBox");
      this.m_UseSslCheckBox.Name = "m_UseSslCheckBox";
      this.m_UseSslCheckBox.UseVisualStyleBackColor = true;
      // 
      // m_SslLabel
      // 
      resources.ApplyResources(this.m_SslLabel, "m_SslLabel");
      this.m_SslLabel.Name = "m_SslLabel";
      // 
      // m_ValueGroupBox
      // 
      this.m_ValueGroupBox.Controls.Add(this.m_SignOutButton);
      this.m_ValueGroupBox.Controls.Add(this.m_SignInButton);
      this.m_ValueGroupBox.Controls.Add(this.m_OAuthProviderLabel);
      this.m_ValueGroupBox.Controls.Add(this.m_OAuthProviderComboBox);
      this.m_ValueGroupBox.Controls.Add(this.m_SmtpAuthLabel);
      this.m_ValueGroupBox.Controls.Add(this.m_SmtpAuthComboBox);
      this.m_ValueGroupBox.Controls.Add(this.m_HostTextBox);
      this.m_ValueGroupBox.Controls.Add(this.m_PortNumericUpDown);
      this.m_ValueGroupBox.Controls.Add(this.m_UserPasswordTextBox);
      this.m_ValueGroupBox.Controls.Add(this.m_UserHostTextBox);
      this.m_ValueGroupBox.Controls.Add(this.m_UseSslCheckBox);
      this.m_ValueGroupBox.Controls.Add(this.m_UserHostLabel);
      this.m_ValueGroupBox.Controls.Add(this.m_UserPasswordLabel);
      this.m_ValueGroupBox.Controls.Add(this.m_MapiModeRadioButton);
      this.m_ValueGroupBox.Controls.Add(this.m_SmtpModeRadioButton);
      this.m_ValueGroupBox.Controls.Add(this.m_SslLabel);
      this.m_ValueGroupBox.Controls.Add(this.m_SmtpAndMapiModeRadioButton);
      this.m_ValueGroupBox.Controls.Add(this.m_MapiProfileComboBox);
      this.m_ValueGroupBox.Controls.Add(this.m_MapiProfileLabel);
      this.m_ValueGroupBox.Controls.Add(this.m_PortLabel);
      this.m_ValueGroupBox.Controls.Add(this.m_HostLabel);
      resources.ApplyResources(this.m_ValueGroupBox, "m_ValueGroupBox");
      this.m_ValueGroupBox.Name = "m_ValueGroupBox";
      this.m_ValueGroupBox.TabStop = false;
      // 
      // m_SignOutButton
      // 
      resources.ApplyResources(this.m_SignOutButton, "m_SignOutButton");
      this.m_SignOutButton.Name = "m_SignOutButton";
      this.m_SignOutButton.UseVisualStyleBackColor = true;
      this.m_SignOutButton.Click += new System.EventHandler(this.SignOutButton_Click);
      // 
      // m_SignInButton
      // 
      resources.ApplyResources(this.m_SignInButton, "m_SignInButton");
      this.m_SignInButton.Name = "m_SignInButton";
      this.m_SignInButton.UseVisualStyleBackColor = true;
      this.m_SignInButton.Click += new System.EventHandler(this.SignInButton_Click);
      // 
      // m_OAuthProviderLabel
      // 
      resources.ApplyResources(this.m_OAuthProviderLabel, "m_OAuthProviderLabel");
      this.m_OAuthProviderLabel.Name = "m_OAuthProviderLabel";
      // 
      // m_OAuthProviderComboBox
      // 
      this.m_OAuthProviderComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.m_OAuthProviderComboBox.FormattingEnabled = true;
      resources.ApplyResources(this.m_OAuthProviderComboBox, "m_OAuthProviderComboBox");
      this.m_OAuthProviderComboBox.Name = "m_OAuthProviderComboBox";
      this.m_OAuthProviderComboBox.SelectedIndexChanged += new System.EventHandler(this.OAuthComboBox_SelectedIndexChanged);
      // 
      // m_SmtpAuthComboBox
      // 
      this.m_SmtpAuthComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.m_SmtpAuthComboBox.FormattingEnabled = true;
      resources.ApplyResources(this.m_SmtpAuthComboBox, "m_SmtpAuthComboBox");
      this.m_SmtpAuthComboBox.Name = "m_SmtpAuthComboBox";
      this.m_SmtpAuthComboBox.SelectedIndexChanged += new System.EventHandler(this.SmtpAuthComboBox_SelectedIndexChanged);
      // 
      // m_SmtpAuthLabel
      // 
      resources.ApplyResources(this.m_SmtpAuthLabel, "m_SmtpAuthLabel");
      this.m_SmtpAuthLabel.Name = "m_SmtpAuthLabel";
      // 
      // m_UserPasswordTextBox
      // 
      resources.ApplyResources(this.m_UserPasswordTextBox, "m_UserPasswordTextBox");
      this.m_UserPasswordTextBox.Name = "m_UserPasswordTextBox";
      this.m_UserPasswordTextBox.UseSystemPasswordChar = true;
      // 
      // m_UserHostTextBox
      // 
      resources.ApplyResources(this.m_UserHostTextBox, "m_UserHostTextBox");
      this.m_UserHostTextBox.Name = "m_UserHostTextBox";
      // 
      // m_UserHostLabel
      // 
      resources.ApplyResources(this.m_UserHostLabel, "m_UserHostLabel");
      this.m_UserHostLabel.Name = "m_UserHostLabel";
      // 
      // m_UserPasswordLabel
      // 
      resources.ApplyResources(this.m_UserPasswordLabel, "m_UserPasswordLabel");
      this.m_UserPasswordLabel.Name = "m_UserPasswordLabel";
      // 
      // tableLayoutPanel1
      // 
      resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
      this.tableLayoutPanel1.Controls.Add(this.m_TestButton, 0, 0);
      this.tableLayoutPanel1.Controls.Add(this.m_OkButton, 1, 0);
      this.tableLayoutPanel1.Controls.Add(this.m_CancelButton, 2, 0);
      this.tableLayoutPanel1.Name = "tableLayoutPanel1";
      // 
      // m_TestButton
      // 
      resources.ApplyResources(this.m_TestButton, "m_TestButton");
      this.m_TestButton.Name = "m_TestButton";
      this.m_TestButton.UseVisualStyleBackColor = true;
      this.m_TestButton.Click += new System.EventHandler(this.Test_Click);
      // 
      // MailAccountSettingForm
      // 
      this.AcceptButton = this.m_OkButton;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.m_CancelButton;
      this.Controls.Add(this.tableLayoutPanel1);
      this.Controls.Add(this.m_ValueGroupBox);
      this.Controls.Add(this.m_SenderAddressTextBox);
      this.Controls.Add(this.m_SenderAddresLlabel);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "MailAccountSettingForm";
      this.ShowInTaskbar = false;
      ((System.ComponentModel.ISupportInitialize)(this.m_PortNumericUpDown)).EndInit();
      this.m_ValueGroupBox.ResumeLayout(false);
      this.m_ValueGroupBox.PerformLayout();
      this.tableLayoutPanel1.ResumeLayout(false);
      this.tableLayoutPanel1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
        #endregion
    }
}
