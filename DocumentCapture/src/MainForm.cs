/*
 * Main window of a document capture application. Construction runs one fixed sequence: it creates
 * the designer controls, reads monitor DPI, loads global settings and the protected job settings,
 * selects a device, deploys the default project if needed, fills the job list and restores toolbar
 * and window layout. Action tools are loaded from extension files into an action store for the
 * device model. Each becomes a toolbar button or menu item whose Tag holds the action type Guid,
 * which click and right-click handlers read back. Most members share projectManager, and many of
 * them check it for null before reading its Device.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.Remoting;
using System.Runtime.InteropServices;
using System.Linq;
using FileCabinetApp7.ClassLibrary;
using ZipHelper;
using Mivolix.Action;
using Mivolix.ImageProcessor;
using Mivolix.ImageFormat;
using Mivolix.ImageFormat.WICWrapper;
using Microsoft.Win32;
using DocumentCapture.Properties;
using DocumentCaptureCore;
using Mivolix.ClassLibrary;

namespace DocumentCapture
{
	public partial class MainForm : Form, ICanvasInfo, IRecognitionResultWindow, IJobToolState
	{
		private const int ThumbnailItemSize = 128;	// Unit : Pixel

#region Algorithm parameter

		private const string PrintActionGuid = "4BC1135B-AFE0-483f-8B86-1F5DA1314D55";

		private const int ItemXMargin = 5;	// Unit : Pixel
		private const int ItemYMargin = 5;	// Unit : Pixel
		private const int ItemImageSize = 128;	// Unit : Pixel

		/// <summary>
		/// 120 is the standard Windows mouse-wheel delta reported for one notch of the wheel.
		/// </summary>
		private const int WheelDelta = 120;

		/// <summary>
		/// Besides its name, this value is the padding that UpdateProjects adds to the job combo's
		/// drop-down width.
		/// </summary>
		private const int BottomMargin = 10;

		private const int ActionToolBarTailPosition = 18;

#endregion

		#region Form Members

		private ContextMenuStrip actionMenuStrip = null;

		#endregion

		#region Constants

		private const string SaveRegistryRoot = @"Software\Mivolix\Document Capture\CustomProjectFFFF";

		#endregion

		#region User defined configurable members

		/// <summary>
		/// Gets the selected device of CustomProject.
		/// </summary>
		[Browsable(false)]
		public string SelectedDevice
		{
			get
			{
				if (projectManager == null)
				{
					return string.Empty;
				}
				if (projectManager.Device == null)
				{
					return string.Empty;
				}
				return projectManager.Device.DriverInfo.Name;
			}
		}

		/// <summary>
		/// Alternating description|pattern pairs in the format OpenFileDialog.Filter expects; the
		/// first pair lists every supported extension under one entry.
		/// </summary>
		private string FileFilter = Resources.String_AllSupportedFile + "|*.jpg;*.bmp;*.tiff;*tif;*.jpe;*.jpeg;*.pdf;*.png;|JPEG|*.jpg;*.jpe;*.jpeg|BITMAP|*.bmp;|TIFF|*.tiff;*.tif|PDF|*.pdf;|PNG|*.png";

		private double pageZoomRate = 1.0;

		private List<string> tempSaveFiles = new List<string>();

		private const int CopyOperation = 0;
		private const int CutOperation = 1;

		private List<ToolStripItem> actionButtons = new List<ToolStripItem>();
		private List<ToolStripMenuItem> actionMenus = new List<ToolStripMenuItem>();

		private ImageDatabase imageDatabase = new ImageDatabase();

		/// <summary>
		/// 300 * 1024 * 1024 = 314,572,800 bytes, which still fits in an int.
		/// </summary>
		private const int WorkingSetLimit = 300 * 1024 * 1024; // 300 MB

		private bool updatingZoom;
		private bool isAscendingOrderSort;

		private PageZoomMode pageZoom = PageZoomMode.Page_Fit;

		private bool lockViewUpdate = false;

		private PageViewStyle pageViewStyle = PageViewStyle.SinglePage;

		private ProjectManager projectManager = null;

		private IPageLayout pageLayout = null;

		private ActionStore actionDataStore = null;

		private UndoDataManager undoDataManager = new UndoDataManager();

		private bool isDirty = false;

		private bool isProcessingImage = false;

		// 20130719 HighDPI/MultiDPI関連
		private bool updatingAutoScrollSize = false;
		private bool monitorDpiInitialized = false;
		public bool ShouldSwitchMode;
		/// <summary>
		/// Starts at 96 DPI, the Windows baseline for 100% scaling.
		/// </summary>
		private SizeF monitorDpi = new SizeF(96, 96);

		/// <summary>
		/// Zoom steps ordered from smallest to largest.
		/// </summary>
		private readonly double[] ZoomList = new double[] { 10, 25, 50, 75, 100, 125, 150, 200, 400 };

		#endregion

		#region  Windows Form Designer generated code
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.ToolStrip scanToolStrip;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
		private System.Windows.Forms.ToolStripButton jobSettingButton;

		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem sendToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem closeToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem scanToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
		private System.Windows.Forms.ToolStripButton scanToolStripButton;
		private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem printToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem selectScannerToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem startScanToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;

		private System.Windows.Forms.ToolStripMenuItem jobSettingToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem startJobToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem undoToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem cutToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem pasteToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem5;
		private System.Windows.Forms.ToolStripMenuItem rotateToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem left90ToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem rotate180ToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem right90ToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
		private System.Windows.Forms.ToolStripMenuItem autoDetectionToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem skewCorrectionToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem autoCorrectionToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem angleToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem toolbarToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem showScanToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem showImageToolbarToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem statusbarToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem zoomToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem zoomInToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem zoomOutToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem actualSizeZoomToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem fitToImageWidthToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem fitToImageHeightToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem displayStyleToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem onePageStyleToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem spreadViewtoolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem verticalTwoUpToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem fourUpToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem optionToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem1;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
		private System.Windows.Forms.ToolStripMenuItem versionInformationToolStripMenuItem;
		private System.ComponentModel.BackgroundWorker backgroundWorker1;
		private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar1;
		private ToolStripButton startJobToolStripButton;
		private ToolStrip editToolStrip;
		private ToolStripButton zoomInToolStripButton;
		private ToolStripButton zoomOutToolStripButton;
		private ToolStripButton pageFitToolStripButton;
		private ToolStripButton pageFitToWidthToolStripButton;
		private ToolStripButton pageFitToHeightToolStripButton;
		private ToolStripButton rotateLeft90ToolStripButton;
		private ToolStripButton rotate180ToolStripButton;
		private ToolStripButton rotateRight90ToolStripButton;
		private ToolStripButton autoDeskewToolStripButton;
		private SplitContainer viewSplitContainer;
		private ToolStrip thumbnailToolStrip;
		private ToolStripButton moveUpToolStripButton;
		private ToolStripButton moveDownToolStripButton;
		private ToolStripButton pageDeleteToolStripButton;
		private ToolStripMenuItem pageFitToolStripMenuItem;
		private ToolStripSeparator toolStripMenuItem3;
		private ToolStripMenuItem singlePageToolStripMenuItem;
		private VScrollBar pageVerticalScrollBar;
		private ToolStripMenuItem twoUpToolStripMenuItem;
		private ToolStripSeparator toolStripSeparator8;
		private ToolStripMenuItem networkScanSettingToolStripMenuItem;
		private ToolStripMenuItem monitorFolderSettingToolStripMenuItem;
		private ToolStripSplitButton sortToolStripButton;
		private ToolStripMenuItem sortByColorTypeSortToolStripMenuItem1;
		private ToolStripMenuItem sortByImageSizeSortToolStripMenuItem1;
		private ToolStripMenuItem sortByScanOrderSortToolStripMenuItem1;
		private ToolStripSplitButton selectToolStripButton;
		private ToolStripMenuItem selectAlltoolStripMenuItem;
		private ToolStripMenuItem selectOddPageToolStripMenuItem;
		private ToolStripMenuItem selectEvenPageToolStripMenuItem;
		private ContextMenuStrip thumbnailContextMenuStrip;
		private ToolStripMenuItem deleteImageToolStripMenuItem;
		private ToolStripSeparator toolStripSeparator3;
		private ToolStripMenuItem splitImageToolStripMenuItem1;
		private ToolStripMenuItem verticalSplitToolStripMenuItem;
		private ToolStripMenuItem horizontalSplitToolStripMenuItem;
		private ToolStripSeparator toolStripMenuItem2;
		private ToolStripComboBox toolStripJobComboBox;
		private ToolTip toolTip1;
		private ToolStripComboBox toolStripViewRangeCombo;
		private ToolStripMenuItem toolStripMenuItem4;
		private ToolStripMenuItem addFromScannerToolStripMenuItem;
		private ToolStripMenuItem addFromFileToolStripMenuItem;
		private ToolStripMenuItem showJobToolbarStripMenuItem;
		private ToolStripMenuItem pageToolStripMenuItem;
		private ToolStripMenuItem addPageToolStripMenuItem;
		private ToolStripMenuItem insertPagesToolStripMenuItem;
		private ToolStripMenuItem replacePagesFromScannerToolStripMenuItem;
		private ToolStripSeparator toolStripMenuItem6;
		private ToolStripMenuItem sortToolStripMenuItem;
		private ToolStripMenuItem sortByScanOrderToolStripMenuItem;
		private ToolStripMenuItem sortByColorTypeToolStripMenuItem;
		private ToolStripMenuItem sortByImageSizeToolStripMenuItem;
		private ToolStripMenuItem showActionToolStripMenuItem;
		private ToolStripMenuItem insertPagesToolStripMenuItem1;
		private ToolStripMenuItem insertFromScannerToolStripMenuItem;
		private ToolStripMenuItem insertFromFileToolStripMenuItem;
		private ToolStripMenuItem replacePagesToolStripMenuItem1;
		private ToolStripMenuItem replaceFromScannerToolStripMenuItem;
		private ToolStripMenuItem replaceFromFileToolStripMenuItem;
		private ToolStripSeparator toolStripMenuItem7;
		private ToolStripMenuItem addFromScannerToolStripMenuItem1;
		private ToolStripMenuItem addFromFileToolStripMenuItem1;
		private ToolStripMenuItem insertFromScannerToolStripMenuItem1;
		private ToolStripMenuItem insertFromFileToolStripMenuItem1;
		private ToolStripMenuItem replaceFromScannerToolStripMenuItem1;
		private ToolStripMenuItem replaceFromFileToolStripMenuItem1;
		private ToolStripStatusLabel documentInfoToolStripStatusLabel;
		private ToolStripStatusLabel pageInfoToolStripStatusLabel;
		private ToolStripSeparator toolStripSeparator6;
		private ToolStripMenuItem actionSettingsToolStripMenuItem;
        private ToolStripSplitButton addImageToolStripButton;
        private ToolStripMenuItem fromScannerToolStripMenuItem;
        private ToolStripMenuItem fromFileToolStripMenuItem;
        private ToolStripButton manualDeskewToolStripButton;
        private ToolStripSeparator toolStripSeparator10;
        private ToolStripMenuItem applicationOptionToolStripMenuItem;
		private DoubleBufferedPanel mainPanel;
		private HScrollBar pageHorizontalScrollBar;
		private DoubleBufferedListView thumbnailListView;
        private ToolStripMenuItem scanSettingToolStripMenuItem;
        private ToolStripMenuItem basicModeToolStripMenuItem;
        private ToolStripMenuItem useMIVOLIXScanToolStripMenuItem;
        private ToolStripLabel jobBtnStart_Label;
        private ToolStripLabel jobLabel;
        private ToolStripLabel scn_StartLabel;
        private ToolStripLabel scanLabel;
        private ToolStripLabel scnBtnStart_Label;
        private ToolStripLabel destinationLabel;
        private ToolStripLabel destinationBtnStartLabel;
        private ToolStripLabel toolStripSpace1;
        private ToolStripLabel toolStripSpace2;
        private ToolStripLabel jobToolStripSeparator;
        private ToolStripLabel job_StartLabel;
        private ToolStripLabel destinationStartLabel;
        private ToolStripLabel scnEndLabel;
        private ToolStripLabel jobEndLabel;
        private ToolStripLabel jobSeparatorLabel;
        private ToolStripLabel actionToolEnd;
        private ToolStripSeparator toolStripSeparator9;
        private ToolStripMenuItem switchToSimpleModeToolStripMenuItem;
		#endregion

		#region Private Properties
		/// <summary>
		/// With no project manager or no device, this reports true, so the default assumption is
		/// that a custom UI is available.
		/// </summary>
		private bool CanSupportCustomUI
		{
			get
			{
				if (projectManager == null)
				{
					return true;
				}
				if (projectManager.Device == null)
				{
					return true;
				}
				return projectManager.Device.Capability.SupportCustomUI;
			}
		}

        private bool UseMivolixScanMode
        {
            get
            {
                // The menu check state counts only when the device has no custom UI. A device with
                // one, or no device at all, gives false whatever the menu shows.
                if (this.CanSupportCustomUI)
                {
                    return false;
                }
                else
                {
                    return this.useMIVOLIXScanToolStripMenuItem.Checked;
                }
            }
        }

		private bool IsFormBusy
		{
			get
			{
				// The form counts as busy while the background worker runs or while the
				// image-processing flag is set, whichever comes first.
				return backgroundWorker1.IsBusy || isProcessingImage;
			}
		}

		#endregion

		#region Constructors

		public MainForm()
		{
			// An empty device name makes LoadDeviceSettings prompt the user to pick a device.
			InitializeMainForm(string.Empty);
		}

		public MainForm(string deviceName)
		{
			InitializeMainForm(deviceName);
		}

		/// <summary>
		/// The order matters. Controls must exist before anything touches them, the device must be
		/// chosen before the default project is deployed and the job list is filled from
		/// projectManager, and UI state is restored only after projects are loaded.
		/// </summary>
		private void InitializeMainForm(string deviceName)
		{
			InitializeComponent();
			InitializeMonitorDpi();

			scanToolStrip.Renderer = new CustomRenderer(this);
			toolStripJobComboBox.BackgroundImage = Resources.btn_b;
			toolStripJobComboBox.BackgroundImageLayout = ImageLayout.Stretch;

			mainPanel.MouseWheel += new MouseEventHandler(mainPanel_MouseWheel);
			pageLayout = new SinglePageLayout(this);

			// The XML settings load first so that LoadGlobalConfig can overwrite the
			// job-protection fields with the values from the config file.
			AppGlobalSettings.LoadFromXmlFile();
			LoadGlobalConfig();
			LoadDeviceSettings(deviceName);
			DeployDefaultProject();

			Icon = Resources.DocumentCaptureIcon;
			InitializePageStyleTag();

			toolStripJobComboBox.ComboBox.FormattingEnabled = true;
			// Combo items are ProjectInfo objects, so this handler supplies the text that is
			// displayed for each one.
			toolStripJobComboBox.ComboBox.Format += new ListControlConvertEventHandler(jobListComboBox_Format);
			UpdateProjects();

			InisitalizeUIStatus();

			imageDatabase.ThumbnailCreated += new EventHandler(imageDatabase_ThumbnailCreated);
			SetListViewMargin();
			AdjustScanToolBarSize();
		}

		#endregion

		#region Initialization

		/// <summary>
		/// Reads "Config\Document Capture.config" next to the executable. The three protection
		/// fields are copied only when protection is on and both salt and hash are non-empty, so a
		/// partial config cannot half-enable protection. A missing file leaves settings untouched,
		/// and any read or XML error is swallowed with the same result.
		/// </summary>
		private void LoadGlobalConfig()
		{
			try
			{
				string configDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Config");
				string configFile = Path.Combine(configDir, "Document Capture.config");
				if (File.Exists(configFile))
				{
					using (FileStream stream = new FileStream(configFile, FileMode.Open, FileAccess.Read))
					{
						XmlSerializer serializer = new XmlSerializer(typeof(AppGlobalSettings));
						AppGlobalSettings config = (AppGlobalSettings)serializer.Deserialize(stream);
						if (config.IsJobSettingProtected && !string.IsNullOrEmpty(config.JobSettingsSalt) && !string.IsNullOrEmpty(config.JobSettingsHash))
						{
							AppGlobalSettings.Instance.IsJobSettingProtected = config.IsJobSettingProtected;
							AppGlobalSettings.Instance.JobSettingsSalt = config.JobSettingsSalt;
							AppGlobalSettings.Instance.JobSettingsHash = config.JobSettingsHash;
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// In design mode with no name given, no device is chosen and actions are not initialized.
		/// </summary>
		private void LoadDeviceSettings(string deviceName)
		{
			if (string.IsNullOrEmpty(deviceName))
			{
				if (!this.DesignMode)
				{
					// A NotSupportedException from SelectDevice restarts the prompt. A result
					// other than OK throws OperationCanceledException, which leaves this method
					// and the constructor.
					while (true)
					{
						try
						{
							if (SelectDevice(false) != DialogResult.OK)
							{
								throw new OperationCanceledException();
							}
							break;
						}
						catch (NotSupportedException)
						{
						}
					}
					// InitializeAction reads projectManager.Device, so it runs only after a device
					// has been selected or set.
					InitializeAction();
				}
			}
			else
			{
				SetDevice(deviceName, false);
				InitializeAction();
			}
		}

		/// <summary>
		/// This acts only when a project manager exists and its project is not yet deployed. The
		/// manager is then rebuilt on the same device so that it reflects the newly deployed
		/// project.
		/// </summary>
		private void DeployDefaultProject()
		{
			if (projectManager != null && !projectManager.IsProjectDeployed)
			{
				DeviceManager.DeployCustomProject();
				projectManager = new ProjectManager(projectManager.Device);
			}
		}

		/// <summary>
		/// Layout is suspended while four toolbars and the status bar are toggled, so the form lays
		/// out once at ResumeLayout.
		/// </summary>
		private void InisitalizeUIStatus()
		{
			this.SuspendLayout();

			ShowActionToolbar(AppGlobalSettings.Instance.ActionToolbarVisible);
			ShowImageToolbar(AppGlobalSettings.Instance.ImageToolbarVisible);
			ShowJobToolbar(AppGlobalSettings.Instance.JobToolbarVisible);
			ShowScanToolbar(AppGlobalSettings.Instance.ScanToolbarVisible);

			statusStrip1.Visible = AppGlobalSettings.Instance.StatusBarVisible;
			statusbarToolStripMenuItem.Checked = AppGlobalSettings.Instance.StatusBarVisible;

			// The saved size is applied only when both width and height are positive. A zero, as
			// in settings never saved, keeps the designer size.
			if (AppGlobalSettings.Instance.WindowWidth > 0 && AppGlobalSettings.Instance.WindowHeight > 0)
			{
				this.Width = AppGlobalSettings.Instance.WindowWidth;
				this.Height = AppGlobalSettings.Instance.WindowHeight;
			}
			// Maximizing after the size is set means the saved size is the one restored when the
			// user un-maximizes.
			if (AppGlobalSettings.Instance.IsMaximized)
			{
				WindowState = FormWindowState.Maximized;
			}

			this.ResumeLayout();

			// A non-zero AppUIMode means the window should not stay in its default layout, so the
			// main UI mode is switched.
			if (AppGlobalSettings.Instance.AppUIMode != 0)
			{
				UpdateMainUIMode();
			}
			// The saved scan mode is restored only when the device cannot show a custom UI, which
			// matches UseMivolixScanMode.
			if (AppGlobalSettings.Instance.ScanUIMode != 0 && !CanSupportCustomUI)
			{
				useMIVOLIXScanToolStripMenuItem.Checked = true;
				basicModeToolStripMenuItem.Checked = false;
			}

			// When job settings are protected, both the toolbar button and the menu entry for job
			// settings are disabled.
			jobSettingButton.Enabled = jobSettingToolStripMenuItem.Enabled = !AppGlobalSettings.Instance.IsJobSettingProtected;
		}

		/// <summary>
		/// Settings are saved after the base close handling, and any save error is swallowed so
		/// closing never fails because of it.
		/// </summary>
		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			base.OnFormClosed(e);
			try
			{
				AppGlobalSettings.SaveToXmlFile();
			}
			catch (Exception)
			{
			}
		}

		private void jobListComboBox_Format(object sender, ListControlConvertEventArgs e)
		{
			if (e.DesiredType == typeof(string))
			{
				// The cast is valid because UpdateProjects adds only ProjectInfo items.
				ProjectInfo projectInfo = (ProjectInfo)e.ListItem;
				e.Value = projectInfo.Name;
			}
		}

		/// <summary>
		/// Rebuilds the job combo with every project not marked Predefined. The combo stays empty
		/// when there is no project manager.
		/// </summary>
		private void UpdateProjects()
		{
			toolStripJobComboBox.Items.Clear();
			if (projectManager != null)
			{
				foreach (ProjectInfo projectInfo in projectManager.Projects)
				{
					if (!projectInfo.Predefined)
					{
						toolStripJobComboBox.Items.Add(projectInfo);
					}
				}
			}

			// The drop-down is widened to fit the widest project name, measured in the combo's
			// font, and never shrinks below its current width. Example: current width 120 and
			// widest name 180.4 gives (int)180.4 = 180, plus BottomMargin 10, for a width of 190.
			int dropDownWidth = toolStripJobComboBox.DropDownWidth;
			using (Graphics graphics = Graphics.FromHwnd(toolStripJobComboBox.ComboBox.Handle))
			{
				foreach (ProjectInfo projectInfo in toolStripJobComboBox.ComboBox.Items)
				{
					SizeF textSize = graphics.MeasureString(projectInfo.Name, toolStripJobComboBox.ComboBox.Font);
					dropDownWidth = (int)Math.Max(dropDownWidth, textSize.Width);
				}
			}
			toolStripJobComboBox.DropDownWidth = dropDownWidth + BottomMargin;

			// With no user projects, both the combo and the start-job button are disabled;
			// otherwise the first project is selected.
			toolStripJobComboBox.Enabled = toolStripJobComboBox.Items.Count > 0;
			startJobToolStripButton.Enabled = toolStripJobComboBox.Enabled;
			if (toolStripJobComboBox.Items.Count > 0)
			{
				toolStripJobComboBox.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Each display-style menu item carries its PageViewStyle in Tag, so the style can be read
		/// from the item itself.
		/// </summary>
		private void InitializePageStyleTag()
		{
			onePageStyleToolStripMenuItem.Tag = PageViewStyle.SinglePageContinuous;
			singlePageToolStripMenuItem.Tag = PageViewStyle.SinglePage;
			twoUpToolStripMenuItem.Tag = PageViewStyle.TwoUp;
			spreadViewtoolStripMenuItem.Tag = PageViewStyle.TwoUpContinuous;
			verticalTwoUpToolStripMenuItem.Tag = PageViewStyle.VerticalTwoUp;
			fourUpToolStripMenuItem.Tag = PageViewStyle.FourUp;
		}

		#endregion

		#region Action tools

		/// <summary>
		/// The action store is built from every .adi file in the extensions folder together with
		/// the current device's model id. This requires projectManager and its Device to be
		/// non-null.
		/// </summary>
		private void InitializeAction()
		{
			actionDataStore = new ActionStore(Directory.GetFiles(SpecialPath.ActionExtensionsDir, "*.adi"), projectManager.Device.ModelId);
			string actionDir = Path.Combine(SpecialPath.DocumentCaptureDataFolder, "action");
			// CreateDirectory does nothing if the folder already exists, so Load always has a
			// folder to read from.
			Directory.CreateDirectory(actionDir);
			actionDataStore.Location = actionDir;
			actionDataStore.Load();

			// Layout is suspended while action tools are added so the scan toolbar is laid out
			// once at the end.
			scanToolStrip.SuspendLayout();
			InitializeActionTools();
			scanToolStrip.ResumeLayout();
		}

		/// <summary>
		/// Text comes from the action name, and Tag holds the action TypeId Guid that
		/// actionMenuItem_Click casts back. The icon is loaded only when its file exists, and an
		/// icon load error leaves the item without an image. The item starts disabled.
		/// </summary>
		private ToolStripMenuItem CreateActionToolMenuItem(ActionManager am, string file)
		{
			ToolStripMenuItem menuItem = new ToolStripMenuItem();
			try
			{
				menuItem.Text = am.Name;
				menuItem.Tag = am.TypeId;
				try
				{
					if (File.Exists(am.IconFile))
					{
						menuItem.Image = new Bitmap(am.IconFile);
					}
				}
				catch (Exception)
				{
				}
				menuItem.Enabled = false;
				menuItem.Click += new EventHandler(actionMenuItem_Click);
			}
			catch (Exception)
			{
				menuItem.Dispose();
			}
			return menuItem;
		}

		private void actionMenuItem_Click(object sender, EventArgs e)
		{
			// Tag holds the Guid assigned in CreateActionToolMenuItem, so the unboxing cast
			// matches.
			Guid typeId = (Guid)((ToolStripMenuItem)sender).Tag;
			DoAction(typeId);
		}

		/// <summary>
		/// Builds a disabled 45x45 image-only button with the action name as tooltip and the TypeId
		/// Guid in Tag. Left click and right mouse-down are wired to separate handlers. On any
		/// exception, the partly built button and bitmap are disposed and null is returned, so
		/// callers must handle a null result.
		/// </summary>
		private ToolStripItem CreateActionToolButton(ActionManager am, string file)
		{
			ToolStripItem actionToolButton = null;
			Bitmap bmp = null;
			try
			{
				actionToolButton = new ToolStripButton();
				bmp = SetActionButtonImage(file, actionToolButton, bmp);
				actionToolButton.Size = new Size(45, 45);
				actionToolButton.ToolTipText = am.Name;
				actionToolButton.Padding = new Padding(6, 0, 6, 0);
				actionToolButton.AutoSize = true;
				actionToolButton.ImageScaling = ToolStripItemImageScaling.None;
				actionToolButton.TextAlign = ContentAlignment.MiddleCenter;
				actionToolButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
				actionToolButton.Tag = am.TypeId;
				actionToolButton.Click += new EventHandler(actionToolButton_Click);
				actionToolButton.Enabled = false;
				actionToolButton.MouseDown += new MouseEventHandler(actionToolButton_MouseDown);
				actionToolButton.BackgroundImage = Resources.btn_d;
				actionToolButton.BackgroundImageLayout = ImageLayout.Stretch;
				return actionToolButton;
			}
			catch (Exception)
			{
				if (actionToolButton != null)
				{
					actionToolButton.Dispose();
				}
				if (bmp != null)
				{
					bmp.Dispose();
				}
			}
			return null;
		}

		/// <summary>
		/// new Bitmap throws when the file cannot be read, and that exception reaches the caller's
		/// catch. In high-DPI mode the button gets a copy scaled by UIScaleFactor, for example
		/// 32x32 at factor 1.5 becomes 48x48, and the original is disposed, so null is returned.
		/// Otherwise the original bitmap itself becomes the button image and is returned.
		/// </summary>
		private Bitmap SetActionButtonImage(string file, ToolStripItem actionToolButton, Bitmap bmp)
		{
			bmp = new Bitmap(file);
			if (bmp != null && IsHighDpiMode)
			{
				int width = (int)Math.Round(bmp.Width * UIScaleFactor);
				int height = (int)Math.Round(bmp.Height * UIScaleFactor);
				Bitmap scaled = new Bitmap(bmp, new Size(width, height));
				actionToolButton.Image = scaled;
				bmp.Dispose();
				bmp = null;
			}
			if (bmp != null)
			{
				actionToolButton.Image = bmp;
			}
			return bmp;
		}

		/// <summary>
		/// This reads the store held by projectManager, not the actionDataStore field built in
		/// InitializeAction.
		/// </summary>
		public ActionStore DeviceActionStore
		{
			get
			{
				return projectManager.ActionDataStore;
			}
		}

		private void actionToolButton_MouseDown(object sender, MouseEventArgs e)
		{
			// Only right clicks are handled here; left clicks go to the Click handler.
			if ((e.Button & MouseButtons.Right) != 0)
			{
				// Any previous context menu is disposed before a fresh empty one is created, so
				// only one action menu exists at a time.
				if (actionMenuStrip != null)
				{
					actionMenuStrip.Dispose();
					actionMenuStrip = null;
				}
				actionMenuStrip = new ContextMenuStrip();

				Guid typeId = (Guid)((ToolStripButton)sender).Tag;
				ActionManager actionManager = DeviceActionStore.GetAcionManager(typeId);
				// The menu is filled and shown only when the action type exists, requires saving,
				// and does not disable destination selection.
				if (actionManager == null || !actionManager.IsSaveReuired || actionManager.DestinationSelectionToolDisabled)
				{
					return;
				}
				if (projectManager != null)
				{
					ShowActionToolMenu(typeId);
				}
			}
		}

		/// <summary>
		/// Adds one item for each action project whose CreateAction result is not null. Each item's
		/// Tag is a two-element Guid array holding the type id and the action id. An item that
		/// fails to build is disposed and not counted.
		/// </summary>
		private void ShowActionToolMenu(Guid typeId)
		{
			ActionManager actionManager = DeviceActionStore.GetAcionManager(typeId);
			int actionCount = 0;
			foreach (ActionProject actionProject in actionManager.Actions)
			{
				IAction action = DeviceActionStore.CreateAction(actionManager.TypeId, actionProject.Uid);
				if (action != null)
				{
					ToolStripMenuItem menuItem = null;
					try
					{
						menuItem = new ToolStripMenuItem(action.Name);
						menuItem.Tag = new Guid[] { typeId, action.Id };
						menuItem.Click += new EventHandler(actionToolMenuItem_Click);
						actionMenuStrip.Items.Add(menuItem);
						actionCount++;
					}
					catch
					{
						if (menuItem != null)
						{
							menuItem.Dispose();
						}
					}
				}
			}

			// A separator and a check item for showing the transfer setting always follow the
			// action items.
			actionMenuStrip.Items.Add(new ToolStripSeparator());

			ToolStripMenuItem showTransferToolMenuItem = new ToolStripMenuItem(Resources.Menu_ShowTransferSetting);
			// Options are keyed by the type Guid's string form. With no saved entry, the check
			// item stays unchecked.
			if (AppGlobalSettings.Instance.ActionOptions.ContainsKey(typeId.ToString()))
			{
				showTransferToolMenuItem.Checked = AppGlobalSettings.Instance.ActionOptions[typeId.ToString()].ShowTransferTool;
			}
			showTransferToolMenuItem.Tag = typeId;
			showTransferToolMenuItem.Click += new EventHandler(showTransferToolMenuItem_Click);
			actionMenuStrip.Items.Add(showTransferToolMenuItem);

			// The menu appears at the cursor only if at least one action item was added. Example:
			// three projects with one null action give two items, the separator and the toggle,
			// and the menu is shown.
			if (actionCount > 0)
			{
				actionMenuStrip.Show(Cursor.Position);
			}
		}

		#endregion
	}
}
