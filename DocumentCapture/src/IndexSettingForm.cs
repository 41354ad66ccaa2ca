/*
 * Edits a LogSetting: which index keys go into the log and in what order, the file name, CSV or
 * XML format, image folder or chosen folder, and whether to overwrite. Keys stay raw strings in
 * two list boxes, the input list for unchosen keys and the output list for chosen keys in log
 * order, and both show each key through GetFriendlyName. Assigning Settings fills the controls;
 * change handlers then write format, location, path and overwrite into the shared _setting object,
 * and reading Settings copies key order and file name back. Add and Remove move keys between the
 * lists, with ResetInputKey rebuilding the input list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DocumentCaptureCore;
using DocumentCapture.Properties;

namespace DocumentCapture
{
	/// <summary>
	/// Apart from the two list boxes, the form keeps no key data of its own. GetLogKeys reads the
	/// output list, so the chosen key order lives only in that control until Settings is read.
	/// </summary>
	public class IndexSettingForm : Form
	{
		private IContainer components;

		private Label fileNameLabel;

		private TextBox logFileNameText;

		private Button folderBrowseButton;

		private TextBox saveFolderText;

		private RadioButton saveCustomFolderRadio;

		private RadioButton saveToImageFolderRadio;

		private Button okButton;

		private Button cancelButton;

		private Button upButton;

		private Button downButton;

		private CheckBox overwriteCheck;

		private Button helpButton;

		private RadioButton csvButton;

		private RadioButton xmlButton;

		private Panel panel1;

		private ListBox outputItemList;

		private Button addButton;

		private Button removeButton;

		private Label logItemLabel;

		private Label label1;

		private Label outputItemListLabel;

		private TableLayoutPanel tableLayoutPanel1;

		private TableLayoutPanel tableLayoutPanel2;

		private Panel panel2;

		private ListBox inputItemList;

		private TableLayoutPanel tableLayoutPanel3;

		private TableLayoutPanel tableLayoutPanel4;

		/// <summary>
		/// Starts as a fresh LogSetting so the handlers and the Settings getter have an object
		/// before Settings is first assigned. The setter replaces it with the assigned object,
		/// which the handlers then edit in place.
		/// </summary>
		private LogSetting _setting = new LogSetting();

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public LogSetting Settings
		{
			get
			{
				// Only the key order and the file name are copied back here. Format, location,
				// path and overwrite are written into _setting by the control handlers as they
				// change.
				_setting.SetLogKeys(GetLogKeys());
				_setting.LogFileName = logFileNameText.Text;
				return _setting;
			}
			set
			{
				// The field is replaced before any control is touched. Setting Checked below
				// raises the CheckedChanged handlers, and they write into _setting, so they must
				// see the new object. A null value leaves the controls as they are.
				_setting = value;
				if (_setting != null)
				{
					inputItemList.Items.Clear();
					outputItemList.Items.Clear();
					overwriteCheck.Checked = _setting.OverwriteFile;
					// Any format other than CSV shows as XML. Checking one radio unchecks its
					// partner in panel1, and the resulting CheckedChanged events run UpdateFormat,
					// which writes the same format back.
					if (_setting.LogFormat == LogSetting.LogFormatIndex.CSV)
					{
						csvButton.Checked = true;
					}
					else
					{
						xmlButton.Checked = true;
					}
					// A working copy of the keys available in the current mode. Saved keys found
					// in it are removed, and what remains fills the input list.
					List<string> list = new List<string>(IndexKeys.GetKeys(IsPremiumMode()));
					if (_setting.LogLocation == LogSetting.LogLocationIndex.ImageFolder)
					{
						saveToImageFolderRadio.Checked = true;
					}
					else
					{
						// If this changes the radio, UpdateFolderMode runs at once and already
						// replaces a LogPath that is empty or names no existing folder with
						// Documents. The check below acts when the radio was already checked,
						// because then no CheckedChanged event fires.
						saveCustomFolderRadio.Checked = true;
						// A custom location with no stored path falls back to the user's Documents
						// folder.
						if (string.IsNullOrEmpty(_setting.LogPath))
						{
							_setting.LogPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
						}
						saveFolderText.Text = _setting.LogPath;
					}
					logFileNameText.Text = _setting.LogFileName;
					// Saved keys that are in the available set move to the output list in saved
					// order. Keys that are not available are dropped, and a duplicate is dropped
					// too because its first match was already removed. For example, available
					// [A,B,C] and saved [C,X,A,C] give output [C,A] and input [B].
					string[] keys = _setting.GetKeys();
					for (int i = 0; i < keys.Length; i++)
					{
						int keyIndex = list.FindIndex((string key) => keys[i] == key);
						if (-1 < keyIndex)
						{
							list.RemoveAt(keyIndex);
							outputItemList.Items.Add(keys[i]);
						}
					}
					// What is left goes to the input list in IndexKeys order, so each key sits in
					// exactly one list.
					for (int j = 0; j < list.Count; j++)
					{
						inputItemList.Items.Add(list[j]);
					}
				}
			}
		}

		public IndexSettingForm()
		{
			InitializeComponent();
			// Until Settings is assigned, every available key is offered in the input list and the
			// output list is empty.
			IEnumerable<string> keys = IndexKeys.GetKeys(IsPremiumMode());
			foreach (string item in keys)
			{
				inputItemList.Items.Add(item);
			}
			// In right-to-left layout, panel1's children are mirrored horizontally. A control with
			// Left 10 and Width 80 in a 300-wide panel moves to Left 210. Any failure leaves the
			// layout unmirrored.
			if ((base.RightToLeft == RightToLeft.Yes) ? true : false)
			{
				try
				{
					for (int i = 0; i < panel1.Controls.Count; i++)
					{
						panel1.Controls[i].Left = panel1.Width - (panel1.Controls[i].Left + panel1.Controls[i].Width);
					}
				}
				catch
				{
				}
			}
		}

		private bool IsPremiumMode()
		{
			// Read afresh on every call, so the constructor, the Settings setter and ResetInputKey
			// each build from the key set of the mode current at that moment.
			return AppEnvironment.IsPremiumMode;
		}

		private void helpButton_Click(object sender, EventArgs e)
		{
			HelpUtility.ShowHelp(this, 28672);
		}

		private void outputItemList_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateButtonState();
		}

		private void UpdateButtonState()
		{
			// Up needs an item above the selection, Down needs an item below it, and Remove needs
			// any selection.
			upButton.Enabled = 0 < outputItemList.SelectedIndex;
			// With five items, selection 0 disables Up, selection 4 disables Down, and no
			// selection (index -1) disables Up, Down and Remove.
			downButton.Enabled = (0 <= outputItemList.SelectedIndex) & (outputItemList.Items.Count - 1 > outputItemList.SelectedIndex);
			removeButton.Enabled = 0 <= outputItemList.SelectedIndex;
		}

		/// <summary>
		/// Returns the raw keys in display order, or an empty array if reading the list fails.
		/// </summary>
		public string[] GetLogKeys()
		{
			try
			{
				List<string> list = new List<string>();
				for (int i = 0; i < outputItemList.Items.Count; i++)
				{
					// The cast holds because this form only puts key strings into the output list.
					// A failed cast would land in the catch and return an empty array.
					list.Add((string)outputItemList.Items[i]);
				}
				return list.ToArray();
			}
			catch
			{
			}
			return new string[0];
		}

		private void outputItemCheckedList_Format(object sender, ListControlConvertEventArgs e)
		{
            if (e.DesiredType == typeof(string))
            {
                string key = (string)e.ListItem;
                e.Value = GetFriendlyName(key);
            }
        }

		private static string GetFriendlyName(string key)
		{
			// Matching is exact and case-sensitive. The barcode keys carry a two-digit index from
			// 00 to 03 that picks the numbered resource string, so 01 maps to the second one.
			switch (key)
			{
			case "BitDepth":
				return Resources.String_Log_ImageBitDepth;
			case "DestinationName":
				return Resources.String_Log_DestinationName;
			case "DestinationType":
				return Resources.String_Log_DestinationType;
			case "DocumentPageNumber":
				return Resources.String_Log_DocumentPageNumber;
			case "TotalDocumentPageCount":
				return Resources.String_Log_DocumentTotalPageCount;
			case "Driver":
				return Resources.String_Log_DriverName;
			case "File.da96a910-7429-4af0-abaa-60c76a7b99e0.00.Text":
				return Resources.String_Log_FileBarcode1;
			case "File.da96a910-7429-4af0-abaa-60c76a7b99e0.01.Text":
				return Resources.String_Log_FileBarcode2;
			case "File.da96a910-7429-4af0-abaa-60c76a7b99e0.02.Text":
				return Resources.String_Log_FileBarcode3;
			case "File.da96a910-7429-4af0-abaa-60c76a7b99e0.03.Text":
				return Resources.String_Log_FileBarcode4;
			case "FileCreationDate":
				return Resources.String_Log_FileCreationDate;
			case "File.ff7236fb-7773-4947-9877-aa3f6df09397.00.Text":
				return Resources.String_Log_FileForm;
			case "FileName":
				return Resources.String_Log_FileName;
			case "File.6116993a-66de-4244-b8c1-4613495f19a4.00.Text":
				return Resources.String_Log_FileOCR;
			case "FilePath":
				return Resources.String_Log_FilePath;
			case "FileSize":
				return Resources.String_Log_FileSize;
			case "ImageHeight":
				return Resources.String_Log_ImageHeight;
			case "ImageResolution":
				return Resources.String_Log_ImageResolution;
			case "ImageWidth":
				return Resources.String_Log_ImageWidth;
			case "IsDeleted":
				return Resources.String_Log_IsDeleted;
			case "IsSeparator":
				return Resources.String_Log_IsSeparator;
			case "JobEnded":
				return Resources.String_Log_JobEndTime;
			case "JobName":
				return Resources.String_Log_JobName;
			case "JobStarted":
				return Resources.String_Log_JobStartTime;
			case "MachineName":
				return Resources.String_Log_ComputerName;
			case "ScanPageNumber":
				return Resources.String_Log_ScanPageNumber;
			case "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.00.Text":
				return Resources.String_Log_SeparatorBarcode1;
			case "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.01.Text":
				return Resources.String_Log_SeparatorBarcode2;
			case "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.02.Text":
				return Resources.String_Log_SeparatorBarcode3;
			case "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.03.Text":
				return Resources.String_Log_SeparatorBarcode4;
			case "Folder.ff7236fb-7773-4947-9877-aa3f6df09397.00.Text":
				return Resources.String_Log_SeparationForm;
			case "Folder.6116993a-66de-4244-b8c1-4613495f19a4.00.Text":
				return Resources.String_Log_SeparationOCR;
			case "TotalScanPageCount":
				return Resources.String_Log_ScanTotalPageCount;
			case "UserName":
				return Resources.String_Log_UserName;
			case "IpAddress":
				return Resources.String_Log_ScannerIPAddress;
			case "JobRequestInterface":
				return Resources.String_Log_JobRequestType;
			case "File.da96a910-7429-4af0-abaa-60c76a7b99e0.00.SymbolType":
				return Resources.String_Log_FileBarcodeType1;
			case "File.da96a910-7429-4af0-abaa-60c76a7b99e0.01.SymbolType":
				return Resources.String_Log_FileBarcodeType2;
			case "File.da96a910-7429-4af0-abaa-60c76a7b99e0.02.SymbolType":
				return Resources.String_Log_FileBarcodeType3;
			case "File.da96a910-7429-4af0-abaa-60c76a7b99e0.03.SymbolType":
				return Resources.String_Log_FileBarcodeType4;
			case "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.00.SymbolType":
				return Resources.String_Log_SeparatorBarcodeType1;
			case "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.01.SymbolType":
				return Resources.String_Log_SeparatorBarcodeType2;
			case "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.02.SymbolType":
				return Resources.String_Log_SeparatorBarcodeType3;
			case "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.03.SymbolType":
				return Resources.String_Log_SeparatorBarcodeType4;
			// An unrecognised key is shown as the key itself.
			default:
				return key;
			}
		}

		/// <summary>
		/// Items stay stored as raw keys and only their displayed text is translated. This is why
		/// GetLogKeys can cast items back to key strings.
		/// </summary>
		private void outputItemList_Format(object sender, ListControlConvertEventArgs e)
		{
            // Only requests for string text are answered; for any other type e.Value keeps the
            // list item as it was.
            if (e.DesiredType == typeof(string))
            {
                string key = (string)e.ListItem;
                e.Value = GetFriendlyName(key);
            }
        }

		private void inputItemList_Format(object sender, ListControlConvertEventArgs e)
		{
            // Same translation as the output list, so a key reads the same in both lists.
            if (e.DesiredType == typeof(string))
            {
                string key = (string)e.ListItem;
                e.Value = GetFriendlyName(key);
            }
        }

		private void upButton_Click(object sender, EventArgs e)
		{
			// This moves the item above the selection down by one, which swaps the two entries.
			// With the selection at 3, the item at 2 is reinserted at 3 and the selection becomes
			// 2.
			if (0 < outputItemList.SelectedIndex && outputItemList.Items.Count > outputItemList.SelectedIndex)
			{
				int selectedIndex = outputItemList.SelectedIndex;
				// Taken before the move so the scroll check below compares against the row that
				// was first visible when the button was clicked.
				int topIndex = outputItemList.TopIndex;
				string item = (string)outputItemList.Items[selectedIndex - 1];
				outputItemList.Items.RemoveAt(selectedIndex - 1);
				outputItemList.Items.Insert(selectedIndex, item);
				outputItemList.SelectedIndex = selectedIndex - 1;
				try
				{
					// If the moved selection is now above the first visible row, scroll up one row
					// so it stays in view.
					if (topIndex > outputItemList.SelectedIndex)
					{
						outputItemList.TopIndex = topIndex - 1;
					}
				}
				catch
				{
				}
				UpdateButtonState();
			}
		}

		private void downButton_Click(object sender, EventArgs e)
		{
			// Moves the selected item itself down by one. With the selection at 2 in a five-item
			// list, the item is reinserted at 3 and the selection follows it to 3. The guard
			// rejects the last row and the no-selection case.
			if (0 <= outputItemList.SelectedIndex && outputItemList.Items.Count - 1 > outputItemList.SelectedIndex)
			{
				int selectedIndex = outputItemList.SelectedIndex;
				string item = (string)outputItemList.Items[selectedIndex];
				outputItemList.Items.RemoveAt(selectedIndex);
				outputItemList.Items.Insert(selectedIndex + 1, item);
				outputItemList.SelectedIndex = selectedIndex + 1;
				UpdateButtonState();
			}
		}

		private void saveToImageFolderRadio_CheckedChanged(object sender, EventArgs e)
		{
			UpdateFolderMode();
		}

		private void UpdateFolderMode()
		{
			// Both radio handlers call this, once for each radio whose state changes. It reads
			// which radio is checked, not the sender, so both calls reach the same result.
			if (saveToImageFolderRadio.Checked)
			{
				_setting.LogLocation = LogSetting.LogLocationIndex.ImageFolder;
				// In image-folder mode the folder box is blanked, but LogPath is kept.
				saveFolderText.Text = string.Empty;
			}
			else
			{
				_setting.LogLocation = LogSetting.LogLocationIndex.CustomFolder;
				// A stored path that no longer exists is replaced with the Documents folder.
				if (!Directory.Exists(_setting.LogPath))
				{
					_setting.LogPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				}
				saveFolderText.Text = _setting.LogPath;
			}
			// Browsing is possible only in custom-folder mode.
			folderBrowseButton.Enabled = saveCustomFolderRadio.Checked;
		}

		private void saveCustomFolderRadio_CheckedChanged(object sender, EventArgs e)
		{
			UpdateFolderMode();
		}

		private void folderBrowseButton_Click(object sender, EventArgs e)
		{
			using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
			{
				// The dialog is preselected only with an existing folder. Cancelling keeps the
				// current path.
				if (Directory.Exists(_setting.LogPath))
				{
					folderBrowserDialog.SelectedPath = _setting.LogPath;
				}
				if (DialogResult.OK == folderBrowserDialog.ShowDialog(this))
				{
					_setting.LogPath = folderBrowserDialog.SelectedPath;
					saveFolderText.Text = folderBrowserDialog.SelectedPath;
				}
			}
		}

		private void overwriteCheck_CheckedChanged(object sender, EventArgs e)
		{
			// Runs for user toggles and for the toggle the Settings setter causes, keeping
			// OverwriteFile in step with the box.
			_setting.OverwriteFile = overwriteCheck.Checked;
		}

		private void xmlButton_CheckedChanged(object sender, EventArgs e)
		{
			UpdateFormat();
		}

		private void csvButton_CheckedChanged(object sender, EventArgs e)
		{
			UpdateFormat();
		}

		private void UpdateFormat()
		{
			// Only csvButton is read, and unchecked means XML, so the two handlers agree whichever
			// radio raised the event.
			if (csvButton.Checked)
			{
				_setting.LogFormat = LogSetting.LogFormatIndex.CSV;
			}
			else
			{
				_setting.LogFormat = LogSetting.LogFormatIndex.XML;
			}
		}

		private void addButton_Click(object sender, EventArgs e)
		{
			try
			{
				// SelectedItem is null when nothing is selected in the input list; the click then
				// only refreshes the buttons.
				if (inputItemList.SelectedItem != null)
				{
					string text = (string)inputItemList.SelectedItem;
					// The new key is appended at the end of the output list, so it is written last
					// until it is moved up.
					outputItemList.Items.Add(text);
					// The rebuild drops the added key from the input list and keeps the old
					// selection index, so the next key slides into the selection. For input
					// [A,B,C,D] with C selected, the list becomes [A,B,D] with D selected.
					ResetInputKey();
				}
				UpdateButtonState();
			}
			catch
			{
			}
		}

		private void removeButton_Click(object sender, EventArgs e)
		{
			try
			{
				int selectedIndex = outputItemList.SelectedIndex;
				string text = (string)outputItemList.SelectedItem;
				// This removes the first equal string. That is correct only because each key
				// appears at most once in the output list.
				outputItemList.Items.Remove(text);
				// The removed key returns to the input list at its place in IndexKeys order, not
				// at the end.
				ResetInputKey();
				// The same index is reselected so repeated Remove clicks work down the list. When
				// the last row is removed, the selection is not restored.
				if (0 <= selectedIndex && selectedIndex < outputItemList.Items.Count)
				{
					outputItemList.SelectedIndex = selectedIndex;
				}
				UpdateButtonState();
			}
			catch
			{
			}
		}

		private void ResetInputKey()
		{
			// The input list is rebuilt as all available keys minus the chosen ones, in IndexKeys
			// order. The old selection index is kept if it is still in range.
			int selectedIndex = inputItemList.SelectedIndex;
			inputItemList.Items.Clear();
			List<string> list = new List<string>(IndexKeys.GetKeys(IsPremiumMode()));
			for (int i = 0; i < outputItemList.Items.Count; i++)
			{
				// The lambda reads i while FindIndex runs inside this iteration, so it compares
				// against the current output item.
				int keyIndex = list.FindIndex((string oi) => (string)outputItemList.Items[i] == oi);
				if (-1 < keyIndex)
				{
					list.RemoveAt(keyIndex);
				}
			}
			foreach (string item in list)
			{
				inputItemList.Items.Add(item);
			}
			if (0 <= selectedIndex && selectedIndex < inputItemList.Items.Count)
			{
				inputItemList.SelectedIndex = selectedIndex;
			}
			// Add is only switched off here. It is switched back on through the input list's
			// SelectedIndexChanged.
			if (inputItemList.Items.Count == 0)
			{
				addButton.Enabled = false;
			}
		}

		private void inputItemList_SelectedIndexChanged(object sender, EventArgs e)
		{
			addButton.Enabled = 0 <= inputItemList.SelectedIndex;
		}

		private void logFileNameText_TextChanged(object sender, EventArgs e)
		{
			// Assigning the cleaned text raises TextChanged again. The caret is moved to the end
			// because replacing Text resets it.
			string validFileName = ProjectUtility.GetValidFileName(logFileNameText.Text);
			if (validFileName != logFileNameText.Text)
			{
				logFileNameText.Text = validFileName;
				logFileNameText.SelectionStart = validFileName.Length;
			}
			// OK stays disabled while the file name is empty.
			okButton.Enabled = 0 < logFileNameText.Text.Length;
		}

		/// <summary>
		/// Builds and wires the controls. Most sizes, positions and texts come from the form's
		/// resources through ApplyResources. The CSV and image-folder radios are checked before
		/// their CheckedChanged handlers are attached, so no handler runs here. OK and Cancel have
		/// no click handlers: their DialogResult values close the dialog, and as AcceptButton and
		/// CancelButton they also answer Enter and Escape. Layout is suspended for each container
		/// while its children are added and resumed at the end.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DocumentCapture.IndexSettingForm));
            this.fileNameLabel = new System.Windows.Forms.Label();
            this.logFileNameText = new System.Windows.Forms.TextBox();
            this.folderBrowseButton = new System.Windows.Forms.Button();
            this.saveFolderText = new System.Windows.Forms.TextBox();
            this.saveCustomFolderRadio = new System.Windows.Forms.RadioButton();
            this.saveToImageFolderRadio = new System.Windows.Forms.RadioButton();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.upButton = new System.Windows.Forms.Button();
            this.downButton = new System.Windows.Forms.Button();
            this.overwriteCheck = new System.Windows.Forms.CheckBox();
            this.helpButton = new System.Windows.Forms.Button();
            this.csvButton = new System.Windows.Forms.RadioButton();
            this.xmlButton = new System.Windows.Forms.RadioButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.outputItemList = new System.Windows.Forms.ListBox();
            this.addButton = new System.Windows.Forms.Button();
            this.removeButton = new System.Windows.Forms.Button();
            this.logItemLabel = new System.Windows.Forms.Label();
            this.outputItemListLabel = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.inputItemList = new System.Windows.Forms.ListBox();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.panel2.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.SuspendLayout();

			resources.ApplyResources(this.fileNameLabel, "fileNameLabel");
			this.fileNameLabel.Name = "fileNameLabel";
			resources.ApplyResources(this.logFileNameText, "logFileNameText");
			this.logFileNameText.Name = "logFileNameText";
			this.logFileNameText.TextChanged += new System.EventHandler(this.logFileNameText_TextChanged);
			resources.ApplyResources(this.folderBrowseButton, "folderBrowseButton");
			this.folderBrowseButton.Name = "folderBrowseButton";
			this.folderBrowseButton.UseVisualStyleBackColor = true;
			this.folderBrowseButton.Click += new System.EventHandler(this.folderBrowseButton_Click);
			resources.ApplyResources(this.saveFolderText, "saveFolderText");
			this.saveFolderText.Name = "saveFolderText";
			this.saveFolderText.ReadOnly = true;
			resources.ApplyResources(this.saveCustomFolderRadio, "saveCustomFolderRadio");
			this.saveCustomFolderRadio.Name = "saveCustomFolderRadio";
			this.saveCustomFolderRadio.UseVisualStyleBackColor = true;
			this.saveCustomFolderRadio.CheckedChanged += new System.EventHandler(this.saveCustomFolderRadio_CheckedChanged);
			resources.ApplyResources(this.saveToImageFolderRadio, "saveToImageFolderRadio");
			this.saveToImageFolderRadio.Checked = true;
			this.saveToImageFolderRadio.Name = "saveToImageFolderRadio";
			this.saveToImageFolderRadio.TabStop = true;
			this.saveToImageFolderRadio.UseVisualStyleBackColor = true;
			this.saveToImageFolderRadio.CheckedChanged += new System.EventHandler(this.saveToImageFolderRadio_CheckedChanged);
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			resources.ApplyResources(this.upButton, "upButton");
			this.upButton.Name = "upButton";
			this.upButton.UseVisualStyleBackColor = true;
			this.upButton.Click += new System.EventHandler(this.upButton_Click);
			resources.ApplyResources(this.downButton, "downButton");
			this.downButton.Name = "downButton";
			this.downButton.UseVisualStyleBackColor = true;
			this.downButton.Click += new System.EventHandler(this.downButton_Click);
			resources.ApplyResources(this.overwriteCheck, "overwriteCheck");
			this.overwriteCheck.Name = "overwriteCheck";
			this.overwriteCheck.UseVisualStyleBackColor = true;
			this.overwriteCheck.CheckedChanged += new System.EventHandler(this.overwriteCheck_CheckedChanged);
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
			resources.ApplyResources(this.csvButton, "csvButton");
			this.csvButton.Checked = true;
			this.csvButton.Name = "csvButton";
			this.csvButton.TabStop = true;
			this.csvButton.UseVisualStyleBackColor = true;
			this.csvButton.CheckedChanged += new System.EventHandler(this.csvButton_CheckedChanged);
			resources.ApplyResources(this.xmlButton, "xmlButton");
			this.xmlButton.Name = "xmlButton";
			this.xmlButton.UseVisualStyleBackColor = true;
			this.xmlButton.CheckedChanged += new System.EventHandler(this.xmlButton_CheckedChanged);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Controls.Add((System.Windows.Forms.Control)this.label1);
			this.panel1.Controls.Add((System.Windows.Forms.Control)this.csvButton);
			this.panel1.Controls.Add((System.Windows.Forms.Control)this.xmlButton);
			this.panel1.Name = "panel1";
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			resources.ApplyResources(this.outputItemList, "outputItemList");
			this.outputItemList.FormattingEnabled = true;
			this.outputItemList.Name = "outputItemList";
			this.outputItemList.SelectedIndexChanged += new System.EventHandler(this.outputItemList_SelectedIndexChanged);
			this.outputItemList.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.outputItemList_Format);
			resources.ApplyResources(this.addButton, "addButton");
			this.addButton.Name = "addButton";
			this.addButton.UseVisualStyleBackColor = true;
			this.addButton.Click += new System.EventHandler(this.addButton_Click);
			resources.ApplyResources(this.removeButton, "removeButton");
			this.removeButton.Name = "removeButton";
			this.removeButton.UseVisualStyleBackColor = true;
			this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
			resources.ApplyResources(this.logItemLabel, "logItemLabel");
			this.logItemLabel.Name = "logItemLabel";
			resources.ApplyResources(this.outputItemListLabel, "outputItemListLabel");
			this.outputItemListLabel.Name = "outputItemListLabel";
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add((System.Windows.Forms.Control)this.outputItemList, 0, 0);
			this.tableLayoutPanel1.Controls.Add((System.Windows.Forms.Control)this.tableLayoutPanel2, 1, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
			this.tableLayoutPanel2.Controls.Add((System.Windows.Forms.Control)this.upButton, 0, 0);
			this.tableLayoutPanel2.Controls.Add((System.Windows.Forms.Control)this.downButton, 0, 1);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.Controls.Add((System.Windows.Forms.Control)this.removeButton);
			this.panel2.Controls.Add((System.Windows.Forms.Control)this.addButton);
			this.panel2.Name = "panel2";
			resources.ApplyResources(this.inputItemList, "inputItemList");
			this.inputItemList.FormattingEnabled = true;
			this.inputItemList.Name = "inputItemList";
			this.inputItemList.SelectedIndexChanged += new System.EventHandler(this.inputItemList_SelectedIndexChanged);
			this.inputItemList.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.inputItemList_Format);
			resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
			this.tableLayoutPanel3.Controls.Add((System.Windows.Forms.Control)this.panel2, 1, 0);
			this.tableLayoutPanel3.Controls.Add((System.Windows.Forms.Control)this.inputItemList, 0, 0);
			this.tableLayoutPanel3.Name = "tableLayoutPanel3";
			resources.ApplyResources(this.tableLayoutPanel4, "tableLayoutPanel4");
			this.tableLayoutPanel4.Controls.Add((System.Windows.Forms.Control)this.helpButton, 0, 0);
			this.tableLayoutPanel4.Controls.Add((System.Windows.Forms.Control)this.okButton, 1, 0);
			this.tableLayoutPanel4.Controls.Add((System.Windows.Forms.Control)this.cancelButton, 2, 0);
			this.tableLayoutPanel4.Name = "tableLayoutPanel4";
			this.AcceptButton = (System.Windows.Forms.IButtonControl)this.okButton;
			resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font ;
			this.CancelButton = (System.Windows.Forms.IButtonControl)this.cancelButton;
			this.Controls.Add((System.Windows.Forms.Control)this.tableLayoutPanel4);
			this.Controls.Add((System.Windows.Forms.Control)this.tableLayoutPanel3);
			this.Controls.Add((System.Windows.Forms.Control)this.tableLayoutPanel1);
			this.Controls.Add((System.Windows.Forms.Control)this.outputItemListLabel);
			this.Controls.Add((System.Windows.Forms.Control)this.logItemLabel);
			this.Controls.Add((System.Windows.Forms.Control)this.overwriteCheck);
			this.Controls.Add((System.Windows.Forms.Control)this.saveToImageFolderRadio);
			this.Controls.Add((System.Windows.Forms.Control)this.panel1);
			this.Controls.Add((System.Windows.Forms.Control)this.fileNameLabel);
			this.Controls.Add((System.Windows.Forms.Control)this.logFileNameText);
			this.Controls.Add((System.Windows.Forms.Control)this.folderBrowseButton);
			this.Controls.Add((System.Windows.Forms.Control)this.saveFolderText);
			this.Controls.Add((System.Windows.Forms.Control)this.saveCustomFolderRadio);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "IndexSettingForm";
			this.ShowInTaskbar = false;
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.tableLayoutPanel2.ResumeLayout(false);
			this.tableLayoutPanel2.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.tableLayoutPanel3.ResumeLayout(false);
			this.tableLayoutPanel3.PerformLayout();
			this.tableLayoutPanel4.ResumeLayout(false);
			this.tableLayoutPanel4.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// The container is disposed only on the disposing path, not from a finalizer, and the base
		/// Form then disposes the child controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
