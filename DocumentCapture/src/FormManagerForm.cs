/*
 * Lists the registered form designs taken from a FormFilter, lets the user add, edit and delete
 * them through FormEditorDialoig, and edits the options of a FormSetting. Every add, edit or
 * delete first calls BackupData, which copies the files of SpecialPath.FormDbPath to a temp folder
 * once per dialog instance. Cancel copies those files back, while OK writes each listed form's
 * check state into FormSettings. After each change to the filter, InitializeForms disposes and
 * recreates the filter and rebuilds the name-sorted list, and callers save and restore check
 * states by id around it. The updatingCheckBox flag stops formList_ItemCheck from reacting to
 * check changes made by code, and detectAllCheck is kept in step with whether every item is
 * ticked.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Media;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Drawing.Imaging;
using Mivolix.Imaging;
using Mivolix.Imaging.Filter;
using DocumentCaptureCore;

namespace DocumentCapture
{
    /// <summary>
    /// ユーザー帳票登録ダイアログボックス
    /// </summary>
    internal partial class FormManagerForm : Form
    {
        /// <summary>
        /// 設定データの保存用バックアップフォルダ
        /// </summary>
        private string backupFolder;

        /// <summary>
        /// Device information passed to each FormEditorDialoig created in ShowEditDialog.
        /// </summary>
        private DeviceInfo _deviceInfo;

        /// <summary>
        /// リストボックスの状態変更中フラグ
        /// </summary>
        private bool updatingCheckBox;

        /// <summary>
        /// 帳票設定型
        /// </summary>
        private FormSetting _formSettings;

        /// <summary>
        /// 認識実行要求型
        /// </summary>
        private FormFilter _filter;

        /// <summary>
        /// 最大登録可能数
        /// </summary>
        private const int MaxFormCount = 100;

#region "初期化処理"

        /// <summary>
        /// 初期化処理
        /// </summary>
        public FormManagerForm(DeviceInfo deviceInfo)
        {
            InitializeComponent();
            // Every failure during setup is swallowed, so the dialog still opens, possibly with an
            // empty list or threshold combo.
            try {
                _deviceInfo = deviceInfo;
                // Assigning a fresh FormSetting runs the property setter, which pushes its values
                // into the check boxes; the form list is still empty here, so UpdateCheckStatus
                // has nothing to tick yet.
                FormSettings = new FormSetting();
                // Must follow the FormSettings assignment, because filling the list can read
                // _formSettings for per-form enable states.
                InitializeForms();
                // The combo holds the enum values themselves; thresholdCombo_Format turns each
                // into its display text.
                foreach (FormRecognitionThreashold item in Enum.GetValues(typeof(FormRecognitionThreashold))) {
                    thresholdCombo.Items.Add(item);
                }
                // Selecting index 0 raises thresholdCombo_SelectedIndexChanged, which stores the
                // first enum value into FormSettings.Threashold.
                thresholdCombo.SelectedIndex = 0;
            }
            catch {
            }
        }

        /// <summary>
        /// 設定
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FormSetting FormSettings
        {
            get { return _formSettings; }
            set
            {
                // The field is set before the controls, so the CheckedChanged handlers raised
                // below write back into this new object rather than the previous one.
                _formSettings = value;
                if (_formSettings != null) {
                    // Changing detectAllCheck runs detectAllCheck_CheckedChanged, which ticks
                    // every listed form when checked and records DetectAll.
                    detectAllCheck.Checked = _formSettings.DetectAll;
                    autoRotateCheck.Checked = _formSettings.AutoRotation;
                    resultConfirmationCheck.Checked = _formSettings.ShowConfirmationDialog;
                    applyNoClaficationCheck.Checked = _formSettings.GenerateUnclassifiedForm;
                    thresholdCombo.SelectedItem = _formSettings.Threashold;
                    // Per-form checks are re-applied after detect-all has been set, so a checked
                    // detect-all overrides the stored enable states.
                    UpdateCheckStatus();
                }
            }
        }

        /// <summary>
        /// 選択状態を更新する。
        /// </summary>
        private void UpdateCheckStatus()
        {
            // Raising the flag makes formList_ItemCheck ignore the SetItemChecked calls below, so
            // they do not feed back into detectAllCheck.
            this.updatingCheckBox = true;
            try {
                for (int i = 0; i < this.formList.Items.Count; ++i) {
                    FormDesignInfo item = (FormDesignInfo)this.formList.Items[i];
                    // 許可設定にかかわらず常に有効
                    if (this.detectAllCheck.Checked) {
                        this.formList.SetItemChecked(i, true);
                    } else {
                        this.formList.SetItemChecked(i, this._formSettings.GetEnableState(item.Id));
                    }
                }
            }
            catch {
            }
            // The flag is cleared outside the try, so a failure mid-loop does not leave ItemCheck
            // handling switched off.
            this.updatingCheckBox = false;
        }

        /// <summary>
        /// 検出要求処理を初期化する。
        /// </summary>
        private void InitializeForms()
        {
            // The old filter is disposed before a new one replaces it, so each rebuild leaves a
            // single live filter in the field.
            if (this._filter != null) {
                this._filter.Dispose();
                this._filter = null;
            }

            FormFilterSetting filterSetting = new FormFilterSetting();
            filterSetting.FormSettings = new FormSetting(); // with default
            // The filter is built from a settings object holding a default FormSetting, not from
            // _formSettings; the dialog's own options only affect the check states below.
            this._filter = (FormFilter)filterSetting.CreateFilter();

            // Clearing first makes list positions equal the indexes of sortedList used by
            // SetItemChecked below.
            this.formList.Items.Clear();

            try {
                this.updatingCheckBox = true;

                // The list is sorted by name, so a list position differs from the filter's own
                // index; other methods therefore match items by id, not by position.
                var sortedList = CreateFormList(this._filter);

                // The bound is re-read from the filter and equals sortedList.Count, since
                // CreateFormList added one entry per form.
                for (int i = 0; i < this._filter.GetFormCount(); ++i)
                {
                    FormDesignInfo design = sortedList[i];
                    this.formList.Items.Add(design);

                    if (this.detectAllCheck.Checked) {
                        this.formList.SetItemChecked(i, true);
                    } else {
                        this.formList.SetItemChecked(i, this._formSettings.GetEnableState(design.Id));
                    }
                }
            } catch {
            }

            // Adding is allowed only below MaxFormCount: with 99 forms the button is enabled, with
            // 100 it is disabled.
            addButton.Enabled = (formList.Items.Count < MaxFormCount);

            // Cleared unconditionally, which also ends a flag that a caller such as AddForm raised
            // before this call.
            this.updatingCheckBox = false;
        }

        /// <summary>
        /// 一覧表示用にソートした帳票のリストを作成する。
        /// </summary>
        /// <param name="filter">認識実行オブジェクト</param>
        /// <returns>帳票リスト</returns>
        private static List<FormDesignInfo> CreateFormList(FormFilter filter)
        {
            List<FormDesignInfo> list = new List<FormDesignInfo>();
            for (int i = 0; i < filter.GetFormCount(); ++i)
            {
                FormDesignInfo design = filter.GetDesignInfo(i);
                list.Add(design);
            }
            // string.CompareTo compares with the current culture, so the order follows culture
            // rules for names rather than raw character codes.
            list.Sort((a, b) => a.Name.CompareTo(b.Name));
            return list;
        }

#endregion

#region "ボタンの処理"

        /// <summary>
        /// ユーザー帳票の追加（+ボタン）のクリックイベントハンドル
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント引数</param>
        private void addButton_Click(object sender, EventArgs e)
        {
            // Exceptions from AddForm, including those from the filter, are swallowed;
            // VerifyDetectAllState runs only when AddForm returned normally.
            try {
                AddForm();
                VerifyDetectAllState();
            }
            catch {
            }
        }

        /// <summary>
        /// 指定されたビットマップから、指定された矩形の内容を他のビットマップにコピーする。
        /// </summary>
        /// <param name="destImage">コピー先</param>
        /// <param name="srcImage">コピー元</param>
        /// <param name="rectangle">コピー元の矩形</param>
        protected static void CopyImage(Bitmap destImage, Bitmap srcImage, Rectangle rectangle)
        {
            // Indexed formats carry a palette that must go with the raw pixel bytes, otherwise the
            // copied index values would map to other colours.
            if (srcImage.Palette.Entries.Length > 0) {
                destImage.Palette = srcImage.Palette;
            }
            // The copy keeps the source resolution as well as its pixels.
            destImage.SetResolution(srcImage.HorizontalResolution, srcImage.VerticalResolution);
            // The first buffer fits a row of up to 32 bits per pixel; a 100-pixel-wide 24bpp image
            // has a 300-byte stride, so the 400-byte buffer suffices.
            byte[] dataBuffer = new byte[destImage.Width * 4];
            for (int i = 0; i < rectangle.Height; ++i) {
                // Each pass locks a single row of each bitmap, row i of the destination and row
                // rectangle.Y+i of the source, and copies it through the managed buffer.
                BitmapData destData = destImage.LockBits(
                                      new Rectangle(0, i, rectangle.Width, 1),
                                      ImageLockMode.WriteOnly,
                                      destImage.PixelFormat);
                BitmapData srcData = srcImage.LockBits(
                                     new Rectangle(rectangle.X, rectangle.Y + i, rectangle.Width, 1),
                                     ImageLockMode.ReadOnly,
                                     srcImage.PixelFormat);
                // Formats wider than 32 bits per pixel need more than Width*4 bytes per row, so
                // the buffer grows to the stride.
                if (dataBuffer.Length < destData.Stride) {
                    dataBuffer = new byte[destData.Stride];
                }
                // The byte count is the destination stride, so source and destination need the
                // same pixel format and width; ShowEditDialog creates the destination with the
                // source's size and format.
                System.Runtime.InteropServices.Marshal.Copy(srcData.Scan0, dataBuffer, 0, destData.Stride);
                System.Runtime.InteropServices.Marshal.Copy(dataBuffer, 0, destData.Scan0, destData.Stride);
                srcImage.UnlockBits(srcData);
                destImage.UnlockBits(destData);
            }
        }

        /// <summary>
        /// 帳票編集ダイアログを表示する。
        /// </summary>
        /// <param name="formImage">画像データ</param>
        /// <param name="formName">フォーム名</param>
        /// <param name="formId">フォームID</param>
        /// <returns>帳票編集ダイアログ</returns>
        internal FormEditorDialoig ShowEditDialog(Bitmap formImage, string formName, Guid formId)
        {
            // count limits the editor to ten confirmations; each OK with a clashing name uses one
            // round.
            int count = 0;
            FormEditorDialoig dialog = new FormEditorDialoig(_deviceInfo);
            dialog.FormImage = formImage;
            dialog.FormName = formName;
            for (; count < 10; count++) {
                // Any result other than OK ends the loop at once and returns the dialog carrying
                // that result.
                if (dialog.ShowDialog(this) == DialogResult.OK) {
                    // フォーム名重複チェック
                    bool isNameDuplicated = false;
                    foreach (FormDesignInfo design in formList.Items) {
                        // An item with the same id is the form being edited, so keeping its own
                        // name is allowed; for a new form the id is Guid.Empty, which no item has,
                        // so any equal name counts as a clash.
                        if (design.Name == dialog.FormName
                            && (formId != design.Id)) {
                            // 同名のフォームが見つかったら警告を出して、編集画面に戻る
                            MessageBox.Show(
                                this,
                                Properties.Resources.Message_SameNameExist,
                                Properties.Resources.String_AppName,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Information,
                                MessageBoxDefaultButton.Button1,
                                ProjectUtility.GetMessageBoxOptions(this));

                            // formImage starts as the caller's argument, so this can dispose the
                            // bitmap the caller passed in; it is skipped while the dialog still
                            // holds that same object.
                            if (formImage != null && formImage != dialog.FormImage) {
                                formImage.Dispose();
                            }
                            isNameDuplicated = true;
                            // The edited picture is copied into a new bitmap of the same size and
                            // format so it survives disposing the dialog just below.
                            formImage = new Bitmap(dialog.FormImage.Width, dialog.FormImage.Height, dialog.FormImage.PixelFormat);
                            CopyImage(formImage, (Bitmap)dialog.FormImage, new Rectangle(0, 0, dialog.FormImage.Width, dialog.FormImage.Height));
                            // The rejected name is kept so the reopened editor shows the user's
                            // text.
                            formName = dialog.FormName;
                        }
                    }
                    // A fresh dialog is built for the retry, preloaded with the copied image and
                    // the rejected name.
                    if (isNameDuplicated) {
                        dialog.Dispose();
                        dialog = new FormEditorDialoig(_deviceInfo);
                        dialog.FormImage = formImage;
                        dialog.FormName = formName;
                    } else {
                        return dialog;
                    }
                } else {
                    return dialog;
                }
            }
            // After ten rejected names the last dialog, created but never shown, is returned
            // marked Cancel, so callers treat the edit as abandoned.
            dialog.DialogResult = DialogResult.Cancel;
            return dialog;
        }

#endregion

#region "帳票データの編集"

        /// <summary>
        /// 帳票の追加
        /// </summary>
        private void AddForm()
        {
            // Guid.Empty as the id makes every existing name count as a clash; the using block
            // disposes whatever dialog ShowEditDialog returns.
            using (FormEditorDialoig dialog = ShowEditDialog(null, String.Empty, Guid.Empty)) {
                if (dialog.DialogResult == DialogResult.OK) {
                    // The backup is taken only after the user confirmed, and before FindForm or
                    // AddFormW run.
                    BackupData();

                    // すでに登録されていないか確認
                    var existingFormId = _filter.FindForm(dialog.FormImage, true);
                    // A non-empty id from FindForm means the image matches a registered form, and
                    // nothing is added.
                    if (existingFormId != Guid.Empty) {
                        ShowSameFormRegistrationError(existingFormId, Properties.Resources.Message_SameFormError);
                        return;
                    }

                    // 追加
                    Guid newFormId = AddFormData(dialog);

                    // States are captured before InitializeForms clears the list, and the new id
                    // is marked so the added form appears ticked.
                    var checkedStates = GetCheckedStates();
                    updatingCheckBox = true;
                    checkedStates[newFormId] = true;
                    // InitializeForms resets updatingCheckBox to false, so the SetItemChecked
                    // calls in SetCheckedState raise formList_ItemCheck and can change
                    // detectAllCheck.
                    InitializeForms();
                    // Restoring by id keeps ticks the user changed in this session, which
                    // InitializeForms would otherwise replace with detect-all or stored states.
                    SetCheckedState(checkedStates);

                    addButton.Enabled = (formList.Items.Count < MaxFormCount);
                    this.updatingCheckBox = false;
                }
            }
        }

        /// <summary>
        /// この帳票が追加済みであるというエラーメッセージを表示する。
        /// </summary>
        /// <param name="formId">重複している帳票id</param>
        /// <param name="message">基本メッセージ</param>
        private void ShowSameFormRegistrationError(Guid formId, string message)
        {
            string formName = string.Empty;
            // A lookup failure leaves formName empty and falls through to the plain message.
            try {
                formName = this._filter.GetDesignInfo(formId).Name;
            }
            catch {
                // ignore
            }

            if (string.IsNullOrEmpty(formName)) {
                // フォーム名が分からない場合はフォームid等は出力しない
                MessageBox.Show(this,
                    message,
                    Properties.Resources.String_AppName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1,
                    ProjectUtility.GetMessageBoxOptions(this));
                return;
            }

            // Example text: the base message, a blank line, then String_MatchedForm, a space and
            // the matched form's name.
            MessageBox.Show(this,
                message + Environment.NewLine + Environment.NewLine +
                  Properties.Resources.String_MatchedForm + " " + formName,
                Properties.Resources.String_AppName,
                MessageBoxButtons.OK,
                MessageBoxIcon.Error,
                MessageBoxDefaultButton.Button1,
                ProjectUtility.GetMessageBoxOptions(this));
        }

        /// <summary>
        /// 帳票のデータを帳票リストに登録する。
        /// </summary>
        /// <param name="dialog">帳票編集ダイアログ</param>
        /// <returns>FormIdを返す。失敗した場合はGuid.Emptyを返す。</returns>
        private Guid AddFormData(FormEditorDialoig dialog)
        {
            int validate = 0;
            // The cursor is saved so the finally block restores it even when AddFormW or
            // ValidateForm throws; the exception itself then reaches addButton_Click.
            Cursor cursor = this.Cursor;
            Guid id = Guid.Empty;
            try {
                // フォームデータ追加時にこのフォームと似ているフォームもないかチェック
                this.Cursor = Cursors.WaitCursor;
                id = _filter.AddFormW(dialog.FormName, dialog.FormImage);
                validate = _filter.ValidateForm(id);
            }
            finally {
                this.Cursor = cursor;
            }
            // An empty id is reported as the same-form error; a nonzero validation code only gives
            // a notice, and the form stays added under its id.
            if (id == Guid.Empty) {
                MessageBox.Show(this,
                    Properties.Resources.Message_SameFormError,
                    Properties.Resources.String_AppName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1,
                    ProjectUtility.GetMessageBoxOptions(this));
            }
            else if (validate != 0) {
                MessageBox.Show(this,
                    Properties.Resources.Message_InvalidFormFormat,
                    Properties.Resources.String_AppName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information,
                    MessageBoxDefaultButton.Button1,
                    ProjectUtility.GetMessageBoxOptions(this));
            }

            return id;
        }

        /// <summary>
        /// 帳票データのバックアップをとる。
        /// </summary>
        private void BackupData()
        {
            // The first complete backup of a dialog session is kept, so Cancel returns to the
            // state before the change that made it.
            if (String.IsNullOrEmpty(backupFolder)) {
                try {
                    // The temp folder has a fixed name, so any leftover copy is deleted before
                    // this backup is written.
                    string path = Path.Combine(System.IO.Path.GetTempPath(), "FormDbTemp");
                    if (Directory.Exists(path)) {
                        ProjectUtility.DeleteDirectory(path);
                    }
                    Directory.CreateDirectory(path);
                    // The path is recorded before copying so the catch below can clear it if any
                    // copy fails.
                    backupFolder = path;

                    // Only files directly inside SpecialPath.FormDbPath are copied; subfolders are
                    // not part of the backup.
                    string[] files = Directory.GetFiles(SpecialPath.FormDbPath, "*.*");
                    foreach (string file in files) {
                        File.Copy(file, Path.Combine(path, Path.GetFileName(file)));
                    }
                }
                catch {
                    // An incomplete backup is not recorded, so Cancel never restores the store
                    // from it.
                    backupFolder = null;
                }
            }
        }

        /// <summary>
        /// ユーザー帳票の編集（ｐｅｎボタン）のクリックイベントハンドル
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント引数</param>
        private void editButton_Click(object sender, EventArgs e)
        {
            try {
                EditForm();
                VerifyDetectAllState();
            }
            catch {
            }
        }

        /// <summary>
        /// 帳票の編集
        /// </summary>
        private void EditForm()
        {
            Bitmap image = null;
            Cursor cursor = null;
            try {
                // BackupData runs before the selection check, so pressing edit with nothing
                // selected still makes the session's backup.
                BackupData();

                if (formList.SelectedItem == null) {
                    return;
                }

                // 編集時に状態を保存しておく
                var checkedStates = GetCheckedStates();

                Guid formId = ((FormDesignInfo)formList.SelectedItem).Id;
                // A clone of the stored picture is edited; the finally block disposes it once the
                // dialog is gone.
                image = CreateFormImage(formId);
                // The form's own id is passed so ShowEditDialog accepts its current name.
                using (FormEditorDialoig dialog = ShowEditDialog(image, ((FormDesignInfo)formList.SelectedItem).Name, formId)) {
                    if (dialog.DialogResult == DialogResult.OK) {
                        // すでに登録されていないか確認
                        var existingFormId = _filter.FindForm(dialog.FormImage, true);
                        // A match on the form's own id is allowed, since the edited image may
                        // still match the form it replaces.
                        if (existingFormId != Guid.Empty && existingFormId != formId) {
                            ShowSameFormRegistrationError(existingFormId, Properties.Resources.Message_SameFormError2);
                            return;
                        }

                        // The cursor is saved only on this path, which is why finally restores it
                        // only when non-null.
                        cursor = this.Cursor;
                        this.Cursor = Cursors.WaitCursor;
                        _filter.UpdateForm(formId, dialog.FormName, dialog.FormImage);
                        // A failed validation is only reported; the update already stored is kept.
                        ValidateFormData(formId);

                        // イメージを更新する場合はリストの内容を更新する
                        InitializeForms();
                        // Restores the pre-edit check states by id, then SetItemChecked selects
                        // and ticks the edited form.
                        SetCheckedState(checkedStates);
                        SetItemChecked(formId);    // 編集中の帳票のチェックを有効にする
                    }
                }
            }
            catch (Exception) {
                // Errors end the edit silently; finally still restores the cursor and frees the
                // image.
                return;
            }
            finally {
                if (cursor != null) {
                    this.Cursor = cursor;
                }
                if (image != null) {
                    image.Dispose();
                }
            }
        }

        /// <summary>
        /// 帳票データが正しく作られているかチェックする。
        /// </summary>
        /// <param name="formId">フォームデータのid</param>
        private void ValidateFormData(Guid formId)
        {
            // A nonzero code from ValidateForm is only reported; nothing is rolled back.
            int validate = _filter.ValidateForm(formId);
            if (validate != 0) {
                MessageBox.Show(this, Properties.Resources.Message_InvalidFormFormat,
                    Properties.Resources.String_AppName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information,
                    MessageBoxDefaultButton.Button1,
                    ProjectUtility.GetMessageBoxOptions(this));
            }
        }

        /// <summary>
        /// リスト項目にチェックを入れる。
        /// </summary>
        /// <param name="formId">対応する帳票id</param>
        private void SetItemChecked(Guid formId) {
            // Stops at the first item with the id; selecting it raises
            // formList_SelectedIndexChanged, which enables the edit and delete buttons.
            for (int i = 0; i < formList.Items.Count; ++i) {
                if (((FormDesignInfo)formList.Items[i]).Id == formId) {
                    formList.SelectedIndex = i;
                    formList.SetItemChecked(i, true);
                    break;
                }
            }
        }

        /// <summary>
        /// 帳票の状態情報を指定された情報から設定する。
        /// </summary>
        /// <param name="checkedStates">チェック状態情報</param>
        private void SetCheckedState(Dictionary<Guid, bool> checkedStates) {

            for (int i = 0; i < formList.Items.Count; ++i) {
                var id = ((FormDesignInfo)formList.Items[i]).Id;

                // Items whose id is not in the dictionary keep the check InitializeForms gave
                // them.
                if (checkedStates.ContainsKey(id)) {
                     formList.SetItemChecked(i, checkedStates[id]);
                }
            }
        }

        /// <summary>
        /// リスト内の帳票の状態を取得する。
        /// </summary>
        private Dictionary<Guid, bool> GetCheckedStates() {

           // Keyed by form id rather than position, because InitializeForms re-sorts and rebuilds
           // the list between capture and restore.
           var result = new Dictionary<Guid, bool>();

            for (int i = 0; i < formList.Items.Count; ++i) {
                var id = ((FormDesignInfo)formList.Items[i]).Id;
                result[id] = formList.GetItemChecked(i);
            }

            return result;
        }

        /// <summary>
        /// 選択した帳票の画像を作成する。
        /// </summary>
        /// <param name="formId">フォームデータのid</param>
        /// <returns>Bitmapのコピー</returns>
        private Bitmap CreateFormImage(Guid formId)
        {
            Bitmap image = null;
            try {
                using (Bitmap formPicture = _filter.GetPicture(formId)) {
                    // The clone keeps the returned bitmap valid after the using block disposes the
                    // filter's picture.
                    image = (Bitmap)formPicture.Clone();
                }
            }
            catch {
            }
            // Returns null when the picture cannot be read; ShowEditDialog then opens the editor
            // without an image.
            return image;
        }

#endregion

#region "オプションの処理"

        /// <summary>
        /// 項目のフォーマット設定
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント引数</param>
        private void formList_Format(object sender, ListControlConvertEventArgs e)
        {
            // The list shows each design's Name; requests for other types keep the default
            // conversion.
            if (e.DesiredType == typeof(string)) {
                e.Value = ((FormDesignInfo)e.ListItem).Name;
            }
        }

        /// <summary>
        /// 項目の選択状態が変更されたイベントハンドラ
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント引数</param>
        private void formList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 with no selection, which disables both buttons.
            editButton.Enabled = (this.formList.SelectedIndex >= 0);
            deleteButton.Enabled = (this.formList.SelectedIndex >= 0);
        }

        /// <summary>
        /// ユーザー帳票の削除（－ボタン）のクリックイベントハンドル
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント引数</param>
        private void deleteButton_Click(object sender, EventArgs e)
        {
            // Unlike add and edit, failures are caught inside DeleteForm itself.
            DeleteForm();
            VerifyDetectAllState();
        }

        /// <summary>
        /// 帳票の削除
        /// </summary>
        private void DeleteForm()
        {
            try {
                // As in EditForm, the backup is taken before the selection check.
                BackupData();

                if (formList.SelectedItem == null) {
                    return;
                }

                // The id is read before the item is removed, since SelectedItem no longer refers
                // to it afterwards.
                Guid id = ((FormDesignInfo)formList.SelectedItem).Id;
                formList.Items.Remove(formList.SelectedItem);
                _filter.DeleteFormW(id);

                // Deleting can bring the count back below MaxFormCount and re-enable adding.
                addButton.Enabled = formList.Items.Count < MaxFormCount;
            }
            catch {
            }
        }

        /// <summary>
        /// 自動回転のチェック状態が変更されたイベントハンドラ
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント引数</param>
        private void autoRotateCheck_CheckedChanged(object sender, EventArgs e)
        {
            // Each option handler writes straight into FormSettings; the null check makes it do
            // nothing when no settings object is assigned.
            if (this.FormSettings != null) {
                this.FormSettings.AutoRotation = this.autoRotateCheck.Checked;
            }
        }

        /// <summary>
        /// 認識処理の精度の項目の描画要求
        /// </summary>
        private void thresholdCombo_Format(object sender, ListControlConvertEventArgs e)
        {
            if (e.DesiredType == typeof(string)) {
                // Items are enum values, so the list item casts directly; a value not listed hits
                // default and keeps the standard text.
                switch ((FormRecognitionThreashold)e.ListItem) {
                case FormRecognitionThreashold.Low:
                    e.Value = Properties.Resources.String_FormRecognitionLow;
                    break;
                case FormRecognitionThreashold.Middle:
                    e.Value = Properties.Resources.String_FormRecognitionMiddle;
                    break;
                case FormRecognitionThreashold.High:
                    e.Value = Properties.Resources.String_FormRecognitionHigh;
                    break;
                default:
                    break;
                }
            }
        }

        /// <summary>
        /// 認識処理の精度の項目が変更されたイベントハンドラ
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント引数</param>
        private void thresholdCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.FormSettings != null) {
                // SelectedItem is the enum value itself, not its display text, so it is stored as
                // is.
                this.FormSettings.Threashold = (FormRecognitionThreashold)thresholdCombo.SelectedItem;
            }
        }

        /// <summary>
        /// 認識結果の確認表示のチェック状態が変更されたイベントハンドラ
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント引数</param>
        private void resultConfirmationCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (this.FormSettings != null) {
                this.FormSettings.ShowConfirmationDialog = this.resultConfirmationCheck.Checked;
            }
        }

        /// <summary>
        /// フォーム無しを付与するのチェック状態が変更されたイベントハンドラ
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント引数</param>
        private void applyNoClaficationCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (this.FormSettings != null) {
                this.FormSettings.GenerateUnclassifiedForm = this.applyNoClaficationCheck.Checked;
            }
        }

        /// <summary>
        /// OKボタンのクリックイベントハンドル
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント引数</param>
        private void okButton_Click(object sender, EventArgs e)
        {
            // Stored states are cleared first, so forms no longer in the list keep no entry; each
            // listed form then gets the state of its check box.
            this.FormSettings.ClearEnableState();
            for (int i = 0; i < this.formList.Items.Count; i++)
            {
                FormDesignInfo formDesign = (FormDesignInfo)this.formList.Items[i];
                this.FormSettings.SetEnableState(formDesign.Id, formList.GetItemChecked(i));
            }
        }

        /// <summary>
        /// リストのチェック状態が変更されたイベントハンドラ
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント引数</param>
        private void formList_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // Check changes made while the flag is raised are ignored; user clicks and unflagged
            // calls recompute detectAllCheck.
            if (this.updatingCheckBox) {
                return;
            }

            // ItemCheck fires before the item's state changes, so the changing item is judged by
            // e.NewValue and the rest by their current state. Example: three items, two ticked,
            // the third being ticked gives true; an empty list also gives true.
            bool detectAll = true;
            for (int i = 0; i < this.formList.Items.Count; ++i)
            {
                if (e.Index == i) {
                    detectAll = detectAll && e.NewValue == CheckState.Checked;
                } else {
                    detectAll = detectAll && this.formList.GetItemChecked(i);
                }
            }

            // Setting detectAllCheck raises detectAllCheck_CheckedChanged, which ticks every item
            // when it becomes checked.
            this.detectAllCheck.Checked = detectAll;
        }

        /// <summary>
        /// 「すべての帳票を検出」へ反映する。
        /// </summary>
        private void VerifyDetectAllState()
        {
            // Used after add, edit or delete, where no single ItemCheck event describes the
            // change; an empty list yields true.
            bool detectAll = true;
            for (int i = 0; i < this.formList.Items.Count; ++i)
            {
                detectAll = detectAll && this.formList.GetItemChecked(i);
            }

            this.detectAllCheck.Checked = detectAll;
        }

        /// <summary>
        /// 「すべての帳票を検出」のチェック状態が変更されたイベントハンドラ
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント引数</param>
        private void detectAllCheck_CheckedChanged(object sender, EventArgs e)
        {
            // The flag keeps formList_ItemCheck from recomputing detectAllCheck while items are
            // ticked here.
            this.updatingCheckBox = true;

            // Only checking the box ticks every form; unchecking leaves the individual ticks as
            // they are.
            if (this.detectAllCheck.Checked) {
                for (int i = 0; i < this.formList.Items.Count; ++i)
                {
                    this.formList.SetItemChecked(i, true);
                }
            }

            if (this._formSettings != null) {
                this._formSettings.DetectAll = this.detectAllCheck.Checked;
            }

            this.updatingCheckBox = false;
        }

        /// <summary>
        /// ヘルプボタンのハンドラ
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント</param>
        private void helpButton_Click(object sender, EventArgs e)
        {
            DocumentCaptureCore.HelpUtility.ShowHelp(this, 28928);
        }

        /// <summary>
        /// キャンセルボタンのクリックイベントハンドル
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント引数</param>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Rollback runs only when BackupData recorded a complete backup in this session;
            // otherwise nothing is restored. The button's DialogResult.Cancel closes the dialog
            // afterwards.
            if (!string.IsNullOrEmpty(this.backupFolder)) {
                try {
                    // The filter is disposed and its field cleared before the folder is deleted
                    // and refilled from the backup.
                    DisposeFilter();

                    // 設定データのロールバック
                    ProjectUtility.DeleteDirectory(SpecialPath.FormDbPath);
                    // The folder is recreated empty and then receives every file from the backup
                    // folder.
                    Directory.CreateDirectory(SpecialPath.FormDbPath);

                    string[] files = Directory.GetFiles(backupFolder, "*.*");
                    foreach (string file in files) {
                        File.Copy(file, Path.Combine(SpecialPath.FormDbPath, Path.GetFileName(file)));
                    }
                }
                catch {
                }
            }
        }

        /// <summary>
        /// 認識要求オブジェクトを破棄する。
        /// </summary>
        private void DisposeFilter()
        {
            if (this._filter != null) {
                this._filter.Dispose();
            }
            // Clearing the field makes a later call, including the one from Dispose(bool), skip
            // disposal.
            this._filter = null;
        }

#endregion

        /// <summary>
        /// Releases the unmanaged resources used by the Form and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// true to release both managed and unmanaged resources; false to releases only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }

            // The filter is released only on explicit disposal; a finalizer pass skips it.
            if (disposing && this._filter != null) {
                this.DisposeFilter();
            }
            base.Dispose(disposing);
        }
    }
}
