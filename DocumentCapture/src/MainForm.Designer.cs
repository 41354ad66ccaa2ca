using System;
using System.Drawing;
using System.Windows.Forms;
using ActionIF;
using DocumentCapture.Utils;

namespace DocumentCapture {
    public partial class MainForm : Form, ICanvasInfo, IRecognitionResultWindow, IJobToolState {
        /// <summary>
        /// Layout stays suspended until every control is set up, then resumes once.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.viewSplitContainer = new System.Windows.Forms.SplitContainer();
            this.thumbnailListView = new DoubleBufferedListView();
            this.thumbnailToolStrip = new System.Windows.Forms.ToolStrip();
            this.moveUpToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.moveDownToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.selectToolStripButton = new System.Windows.Forms.ToolStripSplitButton();
            this.selectAlltoolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selectOddPageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selectEvenPageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sortToolStripButton = new System.Windows.Forms.ToolStripSplitButton();
            this.sortByScanOrderSortToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.sortByColorTypeSortToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.sortByImageSizeSortToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.addImageToolStripButton = new System.Windows.Forms.ToolStripSplitButton();
            this.fromScannerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fromFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pageDeleteToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.mainPanel = new DoubleBufferedPanel();
            this.pageHorizontalScrollBar = new System.Windows.Forms.HScrollBar();
            this.pageVerticalScrollBar = new System.Windows.Forms.VScrollBar();
            this.editToolStrip = new System.Windows.Forms.ToolStrip();
            this.zoomInToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.zoomOutToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.pageFitToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.pageFitToWidthToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.pageFitToHeightToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripViewRangeCombo = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.rotateLeft90ToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.rotate180ToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.rotateRight90ToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.manualDeskewToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.autoDeskewToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
            this.pageInfoToolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.documentInfoToolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.scanToolStrip = new System.Windows.Forms.ToolStrip();
            this.scn_StartLabel = new System.Windows.Forms.ToolStripLabel();
            this.scanLabel = new System.Windows.Forms.ToolStripLabel();
            this.scnBtnStart_Label = new System.Windows.Forms.ToolStripLabel();
            this.scanToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.scnEndLabel = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSpace1 = new System.Windows.Forms.ToolStripLabel();
            this.job_StartLabel = new System.Windows.Forms.ToolStripLabel();
            this.jobLabel = new System.Windows.Forms.ToolStripLabel();
            this.jobBtnStart_Label = new System.Windows.Forms.ToolStripLabel();
            this.startJobToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripJobComboBox = new System.Windows.Forms.ToolStripComboBox();
            this.jobSeparatorLabel = new System.Windows.Forms.ToolStripLabel();
            this.jobSettingButton = new System.Windows.Forms.ToolStripButton();
            this.jobEndLabel = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSpace2 = new System.Windows.Forms.ToolStripLabel();
            this.destinationStartLabel = new System.Windows.Forms.ToolStripLabel();
            this.destinationLabel = new System.Windows.Forms.ToolStripLabel();
            this.destinationBtnStartLabel = new System.Windows.Forms.ToolStripLabel();
            this.jobToolStripSeparator = new System.Windows.Forms.ToolStripLabel();
            this.actionToolEnd = new System.Windows.Forms.ToolStripLabel();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.printToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.sendToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selectScannerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scanSettingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.basicModeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.useMIVOLIXScanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.startScanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.jobSettingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.startJobToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.undoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.cutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
            this.rotateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.left90ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.rotate180ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.right90ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.autoDetectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.skewCorrectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.autoCorrectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.angleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.splitImageToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.verticalSplitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.horizontalSplitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolbarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showScanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showJobToolbarStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showActionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showImageToolbarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.actionSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusbarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.zoomToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zoomInToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zoomOutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.actualSizeZoomToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.pageFitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fitToImageWidthToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fitToImageHeightToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.displayStyleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.singlePageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.onePageStyleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.twoUpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.spreadViewtoolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.verticalTwoUpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fourUpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.switchToSimpleModeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addPageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addFromScannerToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.addFromFileToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.insertPagesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.insertFromScannerToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.insertFromFileToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.replacePagesFromScannerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.replaceFromScannerToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.replaceFromFileToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem6 = new System.Windows.Forms.ToolStripSeparator();
            this.sortToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sortByScanOrderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sortByColorTypeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sortByImageSizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.optionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.networkScanSettingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.monitorFolderSettingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.applicationOptionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.versionInformationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.thumbnailContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
            this.addFromScannerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addFromFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.insertPagesToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.insertFromScannerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.insertFromFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.replacePagesToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.replaceFromScannerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.replaceFromFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem7 = new System.Windows.Forms.ToolStripSeparator();
            this.deleteImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.viewSplitContainer.Panel1.SuspendLayout();
            this.viewSplitContainer.Panel2.SuspendLayout();
            this.viewSplitContainer.SuspendLayout();
            this.thumbnailToolStrip.SuspendLayout();
            this.editToolStrip.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.scanToolStrip.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.thumbnailContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // viewSplitContainer
            // 
            resources.ApplyResources(this.viewSplitContainer, "viewSplitContainer");
            this.viewSplitContainer.Name = "viewSplitContainer";
            // 
            // viewSplitContainer.Panel1
            // 
            this.viewSplitContainer.Panel1.Controls.Add(this.thumbnailListView);
            this.viewSplitContainer.Panel1.Controls.Add(this.thumbnailToolStrip);
            // 
            // viewSplitContainer.Panel2
            // 
            this.viewSplitContainer.Panel2.Controls.Add(this.mainPanel);
            this.viewSplitContainer.Panel2.Controls.Add(this.pageHorizontalScrollBar);
            this.viewSplitContainer.Panel2.Controls.Add(this.pageVerticalScrollBar);
            this.viewSplitContainer.Panel2.Controls.Add(this.editToolStrip);
            // 
            // thumbnailListView
            // 
            this.thumbnailListView.AllowDrop = true;
            this.thumbnailListView.BackColor = System.Drawing.Color.DimGray;
            resources.ApplyResources(this.thumbnailListView, "thumbnailListView");
            this.thumbnailListView.ForeColor = System.Drawing.Color.White;
            this.thumbnailListView.HideSelection = false;
            this.thumbnailListView.Name = "thumbnailListView";
            this.thumbnailListView.OwnerDraw = true;
            this.thumbnailListView.UseCompatibleStateImageBehavior = false;
            this.thumbnailListView.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.thumbnailListView_DrawItem);
            this.thumbnailListView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.listView1_ItemDrag);
            this.thumbnailListView.SelectedIndexChanged += new System.EventHandler(this.thumbnailListView_SelectedIndexChanged);
            this.thumbnailListView.DragDrop += new System.Windows.Forms.DragEventHandler(this.listView1_DragDrop);
            this.thumbnailListView.DragEnter += new System.Windows.Forms.DragEventHandler(this.listView1_DragEnter);
            this.thumbnailListView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.thumbnailListView_MouseClick);
            // 
            // thumbnailToolStrip
            // 
            resources.ApplyResources(this.thumbnailToolStrip, "thumbnailToolStrip");
            this.thumbnailToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.thumbnailToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.moveUpToolStripButton,
            this.moveDownToolStripButton,
            this.selectToolStripButton,
            this.sortToolStripButton,
            this.toolStripSeparator3,
            this.addImageToolStripButton,
            this.pageDeleteToolStripButton});
            this.thumbnailToolStrip.Name = "thumbnailToolStrip";
            // 
            // moveUpToolStripButton
            // 
            this.moveUpToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.moveUpToolStripButton, "moveUpToolStripButton");
            this.moveUpToolStripButton.Name = "moveUpToolStripButton";
            this.moveUpToolStripButton.Click += new System.EventHandler(this.moveUpToolStripButton_Click);
            // 
            // moveDownToolStripButton
            // 
            this.moveDownToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.moveDownToolStripButton, "moveDownToolStripButton");
            this.moveDownToolStripButton.Name = "moveDownToolStripButton";
            this.moveDownToolStripButton.Click += new System.EventHandler(this.moveDownToolStripButton_Click);
            // 
            // selectToolStripButton
            // 
            this.selectToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.selectToolStripButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.selectAlltoolStripMenuItem,
            this.selectOddPageToolStripMenuItem,
            this.selectEvenPageToolStripMenuItem});
            resources.ApplyResources(this.selectToolStripButton, "selectToolStripButton");
            this.selectToolStripButton.Name = "selectToolStripButton";
            this.selectToolStripButton.ButtonClick += new System.EventHandler(this.selectToolStripButton_ButtonClick);
            // 
            // selectAlltoolStripMenuItem
            // 
            this.selectAlltoolStripMenuItem.Name = "selectAlltoolStripMenuItem";
            resources.ApplyResources(this.selectAlltoolStripMenuItem, "selectAlltoolStripMenuItem");
            this.selectAlltoolStripMenuItem.Click += new System.EventHandler(this.selectAlltoolStripMenuItem_Click);
            // 
            // selectOddPageToolStripMenuItem
            // 
            this.selectOddPageToolStripMenuItem.Name = "selectOddPageToolStripMenuItem";
            resources.ApplyResources(this.selectOddPageToolStripMenuItem, "selectOddPageToolStripMenuItem");
            this.selectOddPageToolStripMenuItem.Click += new System.EventHandler(this.selectOddPageToolStripMenuItem_Click);
            // 
            // selectEvenPageToolStripMenuItem
            // 
            this.selectEvenPageToolStripMenuItem.Name = "selectEvenPageToolStripMenuItem";
            resources.ApplyResources(this.selectEvenPageToolStripMenuItem, "selectEvenPageToolStripMenuItem");
            this.selectEvenPageToolStripMenuItem.Click += new System.EventHandler(this.selectEvenPageToolStripMenuItem_Click);
            // 
            // sortToolStripButton
            // 
            this.sortToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.sortToolStripButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sortByScanOrderSortToolStripMenuItem1,
            this.sortByColorTypeSortToolStripMenuItem1,
            this.sortByImageSizeSortToolStripMenuItem1});
            resources.ApplyResources(this.sortToolStripButton, "sortToolStripButton");
            this.sortToolStripButton.Name = "sortToolStripButton";
            this.sortToolStripButton.ButtonClick += new System.EventHandler(this.sortToolStripButton_ButtonClick);
            // 
            // sortByScanOrderSortToolStripMenuItem1
            // 
            resources.ApplyResources(this.sortByScanOrderSortToolStripMenuItem1, "sortByScanOrderSortToolStripMenuItem1");
            this.sortByScanOrderSortToolStripMenuItem1.Name = "sortByScanOrderSortToolStripMenuItem1";
            this.sortByScanOrderSortToolStripMenuItem1.Click += new System.EventHandler(this.scanOrderSortToolStripMenuItem_Click);
            // 
            // sortByColorTypeSortToolStripMenuItem1
            // 
            resources.ApplyResources(this.sortByColorTypeSortToolStripMenuItem1, "sortByColorTypeSortToolStripMenuItem1");
            this.sortByColorTypeSortToolStripMenuItem1.Name = "sortByColorTypeSortToolStripMenuItem1";
            this.sortByColorTypeSortToolStripMenuItem1.Click += new System.EventHandler(this.colorTypeSortToolStripMenuItem_Click);
            // 
            // sortByImageSizeSortToolStripMenuItem1
            // 
            resources.ApplyResources(this.sortByImageSizeSortToolStripMenuItem1, "sortByImageSizeSortToolStripMenuItem1");
            this.sortByImageSizeSortToolStripMenuItem1.Name = "sortByImageSizeSortToolStripMenuItem1";
            this.sortByImageSizeSortToolStripMenuItem1.Click += new System.EventHandler(this.imageSizeSortToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            // 
            // addImageToolStripButton
            // 
            this.addImageToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addImageToolStripButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fromScannerToolStripMenuItem,
            this.fromFileToolStripMenuItem});
            resources.ApplyResources(this.addImageToolStripButton, "addImageToolStripButton");
            this.addImageToolStripButton.Name = "addImageToolStripButton";
            this.addImageToolStripButton.ButtonClick += new System.EventHandler(this.addImageToolStripButton_ButtonClick);
            // 
            // fromScannerToolStripMenuItem
            // 
            this.fromScannerToolStripMenuItem.Name = "fromScannerToolStripMenuItem";
            resources.ApplyResources(this.fromScannerToolStripMenuItem, "fromScannerToolStripMenuItem");
            this.fromScannerToolStripMenuItem.Click += new System.EventHandler(this.addFromScannerToolStripMenuItem1_Click);
            // 
            // fromFileToolStripMenuItem
            // 
            this.fromFileToolStripMenuItem.Name = "fromFileToolStripMenuItem";
            resources.ApplyResources(this.fromFileToolStripMenuItem, "fromFileToolStripMenuItem");
            this.fromFileToolStripMenuItem.Click += new System.EventHandler(this.addFromFileToolStripMenuItem_Click);
            // 
            // pageDeleteToolStripButton
            // 
            this.pageDeleteToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.pageDeleteToolStripButton, "pageDeleteToolStripButton");
            this.pageDeleteToolStripButton.Image = global::DocumentCapture.Properties.Resources.Delete_CUD;
            this.pageDeleteToolStripButton.Name = "pageDeleteToolStripButton";
            this.pageDeleteToolStripButton.Click += new System.EventHandler(this.pageDeleteToolStripButton_Click);
            // 
            // mainPanel
            // 
            this.mainPanel.AllowDrop = true;
            resources.ApplyResources(this.mainPanel, "mainPanel");
            this.mainPanel.BackColor = System.Drawing.Color.DimGray;
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.WheelZoom += new System.Windows.Forms.MouseEventHandler(this.mainPanel_WheelZoom);
            this.mainPanel.SizeChanged += new System.EventHandler(this.mainPanel_SizeChanged);
            this.mainPanel.DragDrop += new System.Windows.Forms.DragEventHandler(this.mainPanel_DragDrop);
            this.mainPanel.DragEnter += new System.Windows.Forms.DragEventHandler(this.mainPanel_DragEnter);
            this.mainPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.mainPanel_Paint);
            this.mainPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.mainPanel_MouseDown);
            // 
            // pageHorizontalScrollBar
            // 
            resources.ApplyResources(this.pageHorizontalScrollBar, "pageHorizontalScrollBar");
            this.pageHorizontalScrollBar.Name = "pageHorizontalScrollBar";
            this.pageHorizontalScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.pageHorizontalScrollBar_Scroll);
            this.pageHorizontalScrollBar.ValueChanged += new System.EventHandler(this.pageHorizontalScrollBar_ValueChanged);
            // 
            // pageVerticalScrollBar
            // 
            resources.ApplyResources(this.pageVerticalScrollBar, "pageVerticalScrollBar");
            this.pageVerticalScrollBar.LargeChange = 1;
            this.pageVerticalScrollBar.Name = "pageVerticalScrollBar";
            this.pageVerticalScrollBar.ValueChanged += new System.EventHandler(this.pageScrollBar_ValueChanged);
            // 
            // editToolStrip
            // 
            this.editToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.editToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.zoomInToolStripButton,
            this.zoomOutToolStripButton,
            this.pageFitToolStripButton,
            this.pageFitToWidthToolStripButton,
            this.pageFitToHeightToolStripButton,
            this.toolStripViewRangeCombo,
            this.toolStripSeparator8,
            this.rotateLeft90ToolStripButton,
            this.rotate180ToolStripButton,
            this.rotateRight90ToolStripButton,
            this.manualDeskewToolStripButton,
            this.autoDeskewToolStripButton});
            resources.ApplyResources(this.editToolStrip, "editToolStrip");
            this.editToolStrip.Name = "editToolStrip";
            // 
            // zoomInToolStripButton
            // 
            this.zoomInToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.zoomInToolStripButton, "zoomInToolStripButton");
            this.zoomInToolStripButton.Name = "zoomInToolStripButton";
            this.zoomInToolStripButton.Click += new System.EventHandler(this.zoomInToolStripButton_Click);
            // 
            // zoomOutToolStripButton
            // 
            this.zoomOutToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.zoomOutToolStripButton, "zoomOutToolStripButton");
            this.zoomOutToolStripButton.Name = "zoomOutToolStripButton";
            this.zoomOutToolStripButton.Click += new System.EventHandler(this.zoomOutToolStripButton_Click);
            // 
            // pageFitToolStripButton
            // 
            this.pageFitToolStripButton.Checked = true;
            this.pageFitToolStripButton.CheckState = System.Windows.Forms.CheckState.Checked;
            this.pageFitToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.pageFitToolStripButton, "pageFitToolStripButton");
            this.pageFitToolStripButton.Name = "pageFitToolStripButton";
            this.pageFitToolStripButton.Click += new System.EventHandler(this.pageFitToolStripButton_Click);
            // 
            // pageFitToWidthToolStripButton
            // 
            this.pageFitToWidthToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.pageFitToWidthToolStripButton, "pageFitToWidthToolStripButton");
            this.pageFitToWidthToolStripButton.Name = "pageFitToWidthToolStripButton";
            this.pageFitToWidthToolStripButton.Click += new System.EventHandler(this.pageFitToWidthToolStripButton_Click);
            // 
            // pageFitToHeightToolStripButton
            // 
            this.pageFitToHeightToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.pageFitToHeightToolStripButton, "pageFitToHeightToolStripButton");
            this.pageFitToHeightToolStripButton.Name = "pageFitToHeightToolStripButton";
            this.pageFitToHeightToolStripButton.Click += new System.EventHandler(this.pageFitToHeightToolStripButton_Click);
            // 
            // toolStripViewRangeCombo
            // 
            resources.ApplyResources(this.toolStripViewRangeCombo, "toolStripViewRangeCombo");
            this.toolStripViewRangeCombo.Items.AddRange(new object[] {
            resources.GetString("toolStripViewRangeCombo.Items"),
            resources.GetString("toolStripViewRangeCombo.Items1"),
            resources.GetString("toolStripViewRangeCombo.Items2"),
            resources.GetString("toolStripViewRangeCombo.Items3"),
            resources.GetString("toolStripViewRangeCombo.Items4"),
            resources.GetString("toolStripViewRangeCombo.Items5"),
            resources.GetString("toolStripViewRangeCombo.Items6"),
            resources.GetString("toolStripViewRangeCombo.Items7"),
            resources.GetString("toolStripViewRangeCombo.Items8")});
            this.toolStripViewRangeCombo.Name = "toolStripViewRangeCombo";
            this.toolStripViewRangeCombo.SelectedIndexChanged += new System.EventHandler(this.toolStripViewRangeCombo_SelectedIndexChanged);
            this.toolStripViewRangeCombo.TextUpdate += new System.EventHandler(this.toolStripViewRangeCombo_TextUpdate);
            this.toolStripViewRangeCombo.Click += new System.EventHandler(this.toolStripViewRangeCombo_Click);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            resources.ApplyResources(this.toolStripSeparator8, "toolStripSeparator8");
            // 
            // rotateLeft90ToolStripButton
            // 
            this.rotateLeft90ToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.rotateLeft90ToolStripButton, "rotateLeft90ToolStripButton");
            this.rotateLeft90ToolStripButton.Name = "rotateLeft90ToolStripButton";
            this.rotateLeft90ToolStripButton.Click += new System.EventHandler(this.left90ToolStripMenuItem_Click);
            // 
            // rotate180ToolStripButton
            // 
            this.rotate180ToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.rotate180ToolStripButton, "rotate180ToolStripButton");
            this.rotate180ToolStripButton.Name = "rotate180ToolStripButton";
            this.rotate180ToolStripButton.Click += new System.EventHandler(this.rotate180ToolStripButton_Click);
            // 
            // rotateRight90ToolStripButton
            // 
            this.rotateRight90ToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.rotateRight90ToolStripButton, "rotateRight90ToolStripButton");
            this.rotateRight90ToolStripButton.Name = "rotateRight90ToolStripButton";
            this.rotateRight90ToolStripButton.Click += new System.EventHandler(this.rotateRight90ToolStripButton_Click);
            // 
            // manualDeskewToolStripButton
            // 
            this.manualDeskewToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.manualDeskewToolStripButton, "manualDeskewToolStripButton");
            this.manualDeskewToolStripButton.Name = "manualDeskewToolStripButton";
            this.manualDeskewToolStripButton.Click += new System.EventHandler(this.manualDeskewToolStripButton_Click);
            // 
            // autoDeskewToolStripButton
            // 
            this.autoDeskewToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.autoDeskewToolStripButton, "autoDeskewToolStripButton");
            this.autoDeskewToolStripButton.Name = "autoDeskewToolStripButton";
            this.autoDeskewToolStripButton.Click += new System.EventHandler(this.autoDeskewToolStripButton_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripProgressBar1,
            this.pageInfoToolStripStatusLabel,
            this.documentInfoToolStripStatusLabel});
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.Name = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            resources.ApplyResources(this.toolStripStatusLabel1, "toolStripStatusLabel1");
            this.toolStripStatusLabel1.Spring = true;
            // 
            // toolStripProgressBar1
            // 
            this.toolStripProgressBar1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripProgressBar1.Name = "toolStripProgressBar1";
            resources.ApplyResources(this.toolStripProgressBar1, "toolStripProgressBar1");
            // 
            // pageInfoToolStripStatusLabel
            // 
            this.pageInfoToolStripStatusLabel.Name = "pageInfoToolStripStatusLabel";
            resources.ApplyResources(this.pageInfoToolStripStatusLabel, "pageInfoToolStripStatusLabel");
            // 
            // documentInfoToolStripStatusLabel
            // 
            this.documentInfoToolStripStatusLabel.Name = "documentInfoToolStripStatusLabel";
            resources.ApplyResources(this.documentInfoToolStripStatusLabel, "documentInfoToolStripStatusLabel");
            // 
            // scanToolStrip
            // 
            resources.ApplyResources(this.scanToolStrip, "scanToolStrip");
            this.scanToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.scanToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.scn_StartLabel,
            this.scanLabel,
            this.scnBtnStart_Label,
            this.scanToolStripButton,
            this.scnEndLabel,
            this.toolStripSpace1,
            this.job_StartLabel,
            this.jobLabel,
            this.jobBtnStart_Label,
            this.startJobToolStripButton,
            this.toolStripJobComboBox,
            this.jobSeparatorLabel,
            this.jobSettingButton,
            this.jobEndLabel,
            this.toolStripSpace2,
            this.destinationStartLabel,
            this.destinationLabel,
            this.destinationBtnStartLabel,
            this.jobToolStripSeparator,
            this.actionToolEnd});
            this.scanToolStrip.Name = "scanToolStrip";
            this.scanToolStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            // 
            // scn_StartLabel
            // 
            resources.ApplyResources(this.scn_StartLabel, "scn_StartLabel");
            this.scn_StartLabel.Name = "scn_StartLabel";
            this.scn_StartLabel.Padding = new System.Windows.Forms.Padding(1, 0, 0, 0);
            // 
            // scanLabel
            // 
            resources.ApplyResources(this.scanLabel, "scanLabel");
            this.scanLabel.Name = "scanLabel";
            this.scanLabel.Padding = new System.Windows.Forms.Padding(8, 0, 8, 0);
            // 
            // scnBtnStart_Label
            // 
            resources.ApplyResources(this.scnBtnStart_Label, "scnBtnStart_Label");
            this.scnBtnStart_Label.Name = "scnBtnStart_Label";
            this.scnBtnStart_Label.Padding = new System.Windows.Forms.Padding(1, 0, 0, 0);
            // 
            // scanToolStripButton
            // 
            resources.ApplyResources(this.scanToolStripButton, "scanToolStripButton");
            this.scanToolStripButton.Name = "scanToolStripButton";
            this.scanToolStripButton.Padding = new System.Windows.Forms.Padding(8, 0, 8, 0);
            this.scanToolStripButton.Click += new System.EventHandler(this.scanToolStripButton_Click);
            // 
            // scnEndLabel
            // 
            resources.ApplyResources(this.scnEndLabel, "scnEndLabel");
            this.scnEndLabel.Name = "scnEndLabel";
            this.scnEndLabel.Padding = new System.Windows.Forms.Padding(1, 0, 0, 0);
            // 
            // toolStripSpace1
            // 
            this.toolStripSpace1.Name = "toolStripSpace1";
            this.toolStripSpace1.Padding = new System.Windows.Forms.Padding(8, 0, 0, 0);
            resources.ApplyResources(this.toolStripSpace1, "toolStripSpace1");
            // 
            // job_StartLabel
            // 
            this.job_StartLabel.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.job_StartLabel, "job_StartLabel");
            this.job_StartLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.None;
            this.job_StartLabel.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.job_StartLabel.Name = "job_StartLabel";
            this.job_StartLabel.Padding = new System.Windows.Forms.Padding(1, 0, 0, 0);
            // 
            // jobLabel
            // 
            resources.ApplyResources(this.jobLabel, "jobLabel");
            this.jobLabel.Name = "jobLabel";
            this.jobLabel.Padding = new System.Windows.Forms.Padding(8, 0, 8, 0);
            // 
            // jobBtnStart_Label
            // 
            this.jobBtnStart_Label.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.jobBtnStart_Label, "jobBtnStart_Label");
            this.jobBtnStart_Label.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.None;
            this.jobBtnStart_Label.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.jobBtnStart_Label.Name = "jobBtnStart_Label";
            this.jobBtnStart_Label.Padding = new System.Windows.Forms.Padding(1, 0, 0, 0);
            // 
            // startJobToolStripButton
            // 
            resources.ApplyResources(this.startJobToolStripButton, "startJobToolStripButton");
            this.startJobToolStripButton.Name = "startJobToolStripButton";
            this.startJobToolStripButton.Padding = new System.Windows.Forms.Padding(8, 0, 8, 0);
            this.startJobToolStripButton.Click += new System.EventHandler(this.startJobToolStripButton_Click);
            // 
            // toolStripJobComboBox
            // 
            this.toolStripJobComboBox.AutoToolTip = true;
            this.toolStripJobComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolStripJobComboBox.DropDownWidth = 121;
            this.toolStripJobComboBox.Margin = new System.Windows.Forms.Padding(1, 0, 5, 0);
            this.toolStripJobComboBox.Name = "toolStripJobComboBox";
            resources.ApplyResources(this.toolStripJobComboBox, "toolStripJobComboBox");
            // 
            // jobSeparatorLabel
            // 
            resources.ApplyResources(this.jobSeparatorLabel, "jobSeparatorLabel");
            this.jobSeparatorLabel.Margin = new System.Windows.Forms.Padding(4, 1, 0, 2);
            this.jobSeparatorLabel.Name = "jobSeparatorLabel";
            this.jobSeparatorLabel.Padding = new System.Windows.Forms.Padding(2, 0, 0, 0);
            // 
            // jobSettingButton
            // 
            resources.ApplyResources(this.jobSettingButton, "jobSettingButton");
            this.jobSettingButton.Name = "jobSettingButton";
            this.jobSettingButton.Padding = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.jobSettingButton.Click += new System.EventHandler(this.jobSettingButton_Click);
            // 
            // jobEndLabel
            // 
            resources.ApplyResources(this.jobEndLabel, "jobEndLabel");
            this.jobEndLabel.Name = "jobEndLabel";
            this.jobEndLabel.Padding = new System.Windows.Forms.Padding(1, 0, 0, 0);
            // 
            // toolStripSpace2
            // 
            this.toolStripSpace2.Name = "toolStripSpace2";
            this.toolStripSpace2.Padding = new System.Windows.Forms.Padding(11, 0, 0, 0);
            resources.ApplyResources(this.toolStripSpace2, "toolStripSpace2");
            // 
            // destinationStartLabel
            // 
            this.destinationStartLabel.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.destinationStartLabel, "destinationStartLabel");
            this.destinationStartLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.None;
            this.destinationStartLabel.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.destinationStartLabel.Name = "destinationStartLabel";
            this.destinationStartLabel.Padding = new System.Windows.Forms.Padding(1, 0, 0, 0);
            // 
            // destinationLabel
            // 
            resources.ApplyResources(this.destinationLabel, "destinationLabel");
            this.destinationLabel.Name = "destinationLabel";
            this.destinationLabel.Padding = new System.Windows.Forms.Padding(8, 0, 8, 0);
            // 
            // destinationBtnStartLabel
            // 
            this.destinationBtnStartLabel.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.destinationBtnStartLabel, "destinationBtnStartLabel");
            this.destinationBtnStartLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.None;
            this.destinationBtnStartLabel.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.destinationBtnStartLabel.Name = "destinationBtnStartLabel";
            this.destinationBtnStartLabel.Padding = new System.Windows.Forms.Padding(1, 0, 0, 0);
            // 
            // jobToolStripSeparator
            // 
            resources.ApplyResources(this.jobToolStripSeparator, "jobToolStripSeparator");
            this.jobToolStripSeparator.Name = "jobToolStripSeparator";
            this.jobToolStripSeparator.Padding = new System.Windows.Forms.Padding(8, 0, 0, 0);
            // 
            // actionToolEnd
            // 
            resources.ApplyResources(this.actionToolEnd, "actionToolEnd");
            this.actionToolEnd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.None;
            this.actionToolEnd.Name = "actionToolEnd";
            this.actionToolEnd.Padding = new System.Windows.Forms.Padding(1, 0, 0, 0);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.scanToolStripMenuItem,
            this.editToolStripMenuItem,
            this.viewToolStripMenuItem,
            this.pageToolStripMenuItem,
            this.optionToolStripMenuItem,
            this.helpToolStripMenuItem});
            resources.ApplyResources(this.menuStrip1, "menuStrip1");
            this.menuStrip1.Name = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.saveAsToolStripMenuItem,
            this.toolStripMenuItem1,
            this.printToolStripMenuItem,
            this.toolStripSeparator1,
            this.sendToolStripMenuItem,
            this.toolStripSeparator2,
            this.closeToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            resources.ApplyResources(this.fileToolStripMenuItem, "fileToolStripMenuItem");
            // 
            // openToolStripMenuItem
            // 
            resources.ApplyResources(this.openToolStripMenuItem, "openToolStripMenuItem");
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // saveAsToolStripMenuItem
            // 
            resources.ApplyResources(this.saveAsToolStripMenuItem, "saveAsToolStripMenuItem");
            this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.saveAsToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            // 
            // printToolStripMenuItem
            // 
            resources.ApplyResources(this.printToolStripMenuItem, "printToolStripMenuItem");
            this.printToolStripMenuItem.Name = "printToolStripMenuItem";
            this.printToolStripMenuItem.Click += new System.EventHandler(this.printToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // sendToolStripMenuItem
            // 
            this.sendToolStripMenuItem.Name = "sendToolStripMenuItem";
            resources.ApplyResources(this.sendToolStripMenuItem, "sendToolStripMenuItem");
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            resources.ApplyResources(this.closeToolStripMenuItem, "closeToolStripMenuItem");
            this.closeToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);
            // 
            // scanToolStripMenuItem
            // 
            this.scanToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.selectScannerToolStripMenuItem,
            this.scanSettingToolStripMenuItem,
            this.startScanToolStripMenuItem,
            this.toolStripSeparator4,
            this.jobSettingToolStripMenuItem,
            this.startJobToolStripMenuItem});
            this.scanToolStripMenuItem.Name = "scanToolStripMenuItem";
            resources.ApplyResources(this.scanToolStripMenuItem, "scanToolStripMenuItem");
            this.scanToolStripMenuItem.DropDownOpening += new System.EventHandler(this.scanToolStripMenuItem_DropDownOpening);
            // 
            // selectScannerToolStripMenuItem
            // 
            this.selectScannerToolStripMenuItem.Name = "selectScannerToolStripMenuItem";
            resources.ApplyResources(this.selectScannerToolStripMenuItem, "selectScannerToolStripMenuItem");
            this.selectScannerToolStripMenuItem.Click += new System.EventHandler(this.selectScannerToolStripMenuItem_Click);
            // 
            // scanSettingToolStripMenuItem
            // 
            this.scanSettingToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.basicModeToolStripMenuItem,
            this.useMIVOLIXScanToolStripMenuItem});
            this.scanSettingToolStripMenuItem.Name = "scanSettingToolStripMenuItem";
            resources.ApplyResources(this.scanSettingToolStripMenuItem, "scanSettingToolStripMenuItem");
            // 
            // basicModeToolStripMenuItem
            // 
            this.basicModeToolStripMenuItem.Checked = true;
            this.basicModeToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.basicModeToolStripMenuItem.Name = "basicModeToolStripMenuItem";
            resources.ApplyResources(this.basicModeToolStripMenuItem, "basicModeToolStripMenuItem");
            this.basicModeToolStripMenuItem.Click += new System.EventHandler(this.basicModeToolStripMenuItem_Click);
            // 
            // useMIVOLIXScanToolStripMenuItem
            // 
            this.useMIVOLIXScanToolStripMenuItem.Name = "useMIVOLIXScanToolStripMenuItem";
            resources.ApplyResources(this.useMIVOLIXScanToolStripMenuItem, "useMIVOLIXScanToolStripMenuItem");
            this.useMIVOLIXScanToolStripMenuItem.Click += new System.EventHandler(this.useMIVOLIXScanToolStripMenuItem_Click);
            // 
            // startScanToolStripMenuItem
            // 
            resources.ApplyResources(this.startScanToolStripMenuItem, "startScanToolStripMenuItem");
            this.startScanToolStripMenuItem.Name = "startScanToolStripMenuItem";
            this.startScanToolStripMenuItem.Click += new System.EventHandler(this.startScanToolStripMenuItem_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            resources.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
            // 
            // jobSettingToolStripMenuItem
            // 
            resources.ApplyResources(this.jobSettingToolStripMenuItem, "jobSettingToolStripMenuItem");
            this.jobSettingToolStripMenuItem.Name = "jobSettingToolStripMenuItem";
            this.jobSettingToolStripMenuItem.Click += new System.EventHandler(this.jobSettingToolStripMenuItem_Click);
            // 
            // startJobToolStripMenuItem
            // 
            resources.ApplyResources(this.startJobToolStripMenuItem, "startJobToolStripMenuItem");
            this.startJobToolStripMenuItem.Name = "startJobToolStripMenuItem";
            this.startJobToolStripMenuItem.Click += new System.EventHandler(this.startJobToolStripMenuItem_Click);
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.undoToolStripMenuItem,
            this.toolStripSeparator7,
            this.cutToolStripMenuItem,
            this.copyToolStripMenuItem,
            this.pasteToolStripMenuItem,
            this.deleteToolStripMenuItem,
            this.toolStripMenuItem5,
            this.rotateToolStripMenuItem,
            this.skewCorrectionToolStripMenuItem,
            this.splitImageToolStripMenuItem1});
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            resources.ApplyResources(this.editToolStripMenuItem, "editToolStripMenuItem");
            this.editToolStripMenuItem.DropDownOpening += new System.EventHandler(this.editToolStripMenuItem_DropDownOpening);
            // 
            // undoToolStripMenuItem
            // 
            resources.ApplyResources(this.undoToolStripMenuItem, "undoToolStripMenuItem");
            this.undoToolStripMenuItem.Name = "undoToolStripMenuItem";
            this.undoToolStripMenuItem.Click += new System.EventHandler(this.undoToolStripMenuItem_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            resources.ApplyResources(this.toolStripSeparator7, "toolStripSeparator7");
            // 
            // cutToolStripMenuItem
            // 
            resources.ApplyResources(this.cutToolStripMenuItem, "cutToolStripMenuItem");
            this.cutToolStripMenuItem.Name = "cutToolStripMenuItem";
            this.cutToolStripMenuItem.Click += new System.EventHandler(this.cutToolStripMenuItem_Click);
            // 
            // copyToolStripMenuItem
            // 
            resources.ApplyResources(this.copyToolStripMenuItem, "copyToolStripMenuItem");
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
            // 
            // pasteToolStripMenuItem
            // 
            resources.ApplyResources(this.pasteToolStripMenuItem, "pasteToolStripMenuItem");
            this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            this.pasteToolStripMenuItem.Click += new System.EventHandler(this.pasteToolStripMenuItem_Click);
            // 
            // deleteToolStripMenuItem
            // 
            resources.ApplyResources(this.deleteToolStripMenuItem, "deleteToolStripMenuItem");
            this.deleteToolStripMenuItem.Image = global::DocumentCapture.Properties.Resources.Delete_CUD;
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            resources.ApplyResources(this.toolStripMenuItem5, "toolStripMenuItem5");
            // 
            // rotateToolStripMenuItem
            // 
            this.rotateToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.left90ToolStripMenuItem,
            this.rotate180ToolStripMenuItem,
            this.right90ToolStripMenuItem,
            this.toolStripSeparator5,
            this.autoDetectionToolStripMenuItem});
            this.rotateToolStripMenuItem.Name = "rotateToolStripMenuItem";
            resources.ApplyResources(this.rotateToolStripMenuItem, "rotateToolStripMenuItem");
            // 
            // left90ToolStripMenuItem
            // 
            resources.ApplyResources(this.left90ToolStripMenuItem, "left90ToolStripMenuItem");
            this.left90ToolStripMenuItem.Name = "left90ToolStripMenuItem";
            this.left90ToolStripMenuItem.Click += new System.EventHandler(this.left90ToolStripMenuItem_Click);
            // 
            // rotate180ToolStripMenuItem
            // 
            resources.ApplyResources(this.rotate180ToolStripMenuItem, "rotate180ToolStripMenuItem");
            this.rotate180ToolStripMenuItem.Name = "rotate180ToolStripMenuItem";
            this.rotate180ToolStripMenuItem.Click += new System.EventHandler(this.rotate180toolStripMenuItem_Click);
            // 
            // right90ToolStripMenuItem
            // 
            resources.ApplyResources(this.right90ToolStripMenuItem, "right90ToolStripMenuItem");
            this.right90ToolStripMenuItem.Name = "right90ToolStripMenuItem";
            this.right90ToolStripMenuItem.Click += new System.EventHandler(this.right90ToolStripMenuItem_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            resources.ApplyResources(this.toolStripSeparator5, "toolStripSeparator5");
            // 
            // autoDetectionToolStripMenuItem
            // 
            resources.ApplyResources(this.autoDetectionToolStripMenuItem, "autoDetectionToolStripMenuItem");
            this.autoDetectionToolStripMenuItem.Name = "autoDetectionToolStripMenuItem";
            this.autoDetectionToolStripMenuItem.Click += new System.EventHandler(this.autoRotationToolStripMenuItem_Click);
            // 
            // skewCorrectionToolStripMenuItem
            // 
            this.skewCorrectionToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.autoCorrectionToolStripMenuItem,
            this.angleToolStripMenuItem});
            this.skewCorrectionToolStripMenuItem.Name = "skewCorrectionToolStripMenuItem";
            resources.ApplyResources(this.skewCorrectionToolStripMenuItem, "skewCorrectionToolStripMenuItem");
            // 
            // autoCorrectionToolStripMenuItem
            // 
            resources.ApplyResources(this.autoCorrectionToolStripMenuItem, "autoCorrectionToolStripMenuItem");
            this.autoCorrectionToolStripMenuItem.Name = "autoCorrectionToolStripMenuItem";
            this.autoCorrectionToolStripMenuItem.Click += new System.EventHandler(this.autoDeskewToolStripMenuItem_Click);
            // 
            // angleToolStripMenuItem
            // 
            resources.ApplyResources(this.angleToolStripMenuItem, "angleToolStripMenuItem");
            this.angleToolStripMenuItem.Name = "angleToolStripMenuItem";
            this.angleToolStripMenuItem.Click += new System.EventHandler(this.angleToolStripMenuItem_Click);
            // 
            // splitImageToolStripMenuItem1
            // 
            this.splitImageToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.verticalSplitToolStripMenuItem,
            this.horizontalSplitToolStripMenuItem});
            this.splitImageToolStripMenuItem1.Name = "splitImageToolStripMenuItem1";
            resources.ApplyResources(this.splitImageToolStripMenuItem1, "splitImageToolStripMenuItem1");
            // 
            // verticalSplitToolStripMenuItem
            // 
            resources.ApplyResources(this.verticalSplitToolStripMenuItem, "verticalSplitToolStripMenuItem");
            this.verticalSplitToolStripMenuItem.Name = "verticalSplitToolStripMenuItem";
            this.verticalSplitToolStripMenuItem.Click += new System.EventHandler(this.verticalSplitToolStripMenuItem_Click);
            // 
            // horizontalSplitToolStripMenuItem
            // 
            resources.ApplyResources(this.horizontalSplitToolStripMenuItem, "horizontalSplitToolStripMenuItem");
            this.horizontalSplitToolStripMenuItem.Name = "horizontalSplitToolStripMenuItem";
            this.horizontalSplitToolStripMenuItem.Click += new System.EventHandler(this.horizontalSplitToolStripMenuItem_Click);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolbarToolStripMenuItem,
            this.statusbarToolStripMenuItem,
            this.toolStripMenuItem2,
            this.zoomToolStripMenuItem,
            this.displayStyleToolStripMenuItem,
            this.toolStripSeparator9,
            this.switchToSimpleModeToolStripMenuItem});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            resources.ApplyResources(this.viewToolStripMenuItem, "viewToolStripMenuItem");
            // 
            // toolbarToolStripMenuItem
            // 
            this.toolbarToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showScanToolStripMenuItem,
            this.showJobToolbarStripMenuItem,
            this.showActionToolStripMenuItem,
            this.showImageToolbarToolStripMenuItem,
            this.toolStripSeparator6,
            this.actionSettingsToolStripMenuItem});
            this.toolbarToolStripMenuItem.Name = "toolbarToolStripMenuItem";
            resources.ApplyResources(this.toolbarToolStripMenuItem, "toolbarToolStripMenuItem");
            // 
            // showScanToolStripMenuItem
            // 
            this.showScanToolStripMenuItem.Checked = true;
            this.showScanToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.showScanToolStripMenuItem.Name = "showScanToolStripMenuItem";
            resources.ApplyResources(this.showScanToolStripMenuItem, "showScanToolStripMenuItem");
            this.showScanToolStripMenuItem.Click += new System.EventHandler(this.showScanToolStripMenuItem_Click);
            // 
            // showJobToolbarStripMenuItem
            // 
            this.showJobToolbarStripMenuItem.Checked = true;
            this.showJobToolbarStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.showJobToolbarStripMenuItem.Name = "showJobToolbarStripMenuItem";
            resources.ApplyResources(this.showJobToolbarStripMenuItem, "showJobToolbarStripMenuItem");
            this.showJobToolbarStripMenuItem.Click += new System.EventHandler(this.showJobToolbarStripMenuItem_Click);
            // 
            // showActionToolStripMenuItem
            // 
            this.showActionToolStripMenuItem.Checked = true;
            this.showActionToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.showActionToolStripMenuItem.Name = "showActionToolStripMenuItem";
            resources.ApplyResources(this.showActionToolStripMenuItem, "showActionToolStripMenuItem");
            this.showActionToolStripMenuItem.Click += new System.EventHandler(this.showActionToolStripMenuItem_Click);
            // 
            // showImageToolbarToolStripMenuItem
            // 
            this.showImageToolbarToolStripMenuItem.Checked = true;
            this.showImageToolbarToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.showImageToolbarToolStripMenuItem.Name = "showImageToolbarToolStripMenuItem";
            resources.ApplyResources(this.showImageToolbarToolStripMenuItem, "showImageToolbarToolStripMenuItem");
            this.showImageToolbarToolStripMenuItem.Click += new System.EventHandler(this.showImageToolbarToolStripMenuItem_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            resources.ApplyResources(this.toolStripSeparator6, "toolStripSeparator6");
            // 
            // actionSettingsToolStripMenuItem
            // 
            this.actionSettingsToolStripMenuItem.Name = "actionSettingsToolStripMenuItem";
            resources.ApplyResources(this.actionSettingsToolStripMenuItem, "actionSettingsToolStripMenuItem");
            this.actionSettingsToolStripMenuItem.Click += new System.EventHandler(this.actionSettingsToolStripMenuItem_Click);
            // 
            // statusbarToolStripMenuItem
            // 
            this.statusbarToolStripMenuItem.Checked = true;
            this.statusbarToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.statusbarToolStripMenuItem.Name = "statusbarToolStripMenuItem";
            resources.ApplyResources(this.statusbarToolStripMenuItem, "statusbarToolStripMenuItem");
            this.statusbarToolStripMenuItem.Click += new System.EventHandler(this.statusbarToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            resources.ApplyResources(this.toolStripMenuItem2, "toolStripMenuItem2");
            // 
            // zoomToolStripMenuItem
            // 
            this.zoomToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.zoomInToolStripMenuItem,
            this.zoomOutToolStripMenuItem,
            this.actualSizeZoomToolStripMenuItem,
            this.toolStripMenuItem3,
            this.pageFitToolStripMenuItem,
            this.fitToImageWidthToolStripMenuItem,
            this.fitToImageHeightToolStripMenuItem});
            this.zoomToolStripMenuItem.Name = "zoomToolStripMenuItem";
            resources.ApplyResources(this.zoomToolStripMenuItem, "zoomToolStripMenuItem");
            // 
            // zoomInToolStripMenuItem
            // 
            resources.ApplyResources(this.zoomInToolStripMenuItem, "zoomInToolStripMenuItem");
            this.zoomInToolStripMenuItem.Name = "zoomInToolStripMenuItem";
            this.zoomInToolStripMenuItem.Click += new System.EventHandler(this.zoomInToolStripButton_Click);
            // 
            // zoomOutToolStripMenuItem
            // 
            resources.ApplyResources(this.zoomOutToolStripMenuItem, "zoomOutToolStripMenuItem");
            this.zoomOutToolStripMenuItem.Name = "zoomOutToolStripMenuItem";
            this.zoomOutToolStripMenuItem.Click += new System.EventHandler(this.zoomOutToolStripButton_Click);
            // 
            // actualSizeZoomToolStripMenuItem
            // 
            this.actualSizeZoomToolStripMenuItem.Name = "actualSizeZoomToolStripMenuItem";
            resources.ApplyResources(this.actualSizeZoomToolStripMenuItem, "actualSizeZoomToolStripMenuItem");
            this.actualSizeZoomToolStripMenuItem.Click += new System.EventHandler(this.actualSizeZoomToolStripMenuItem_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            resources.ApplyResources(this.toolStripMenuItem3, "toolStripMenuItem3");
            // 
            // pageFitToolStripMenuItem
            // 
            this.pageFitToolStripMenuItem.Checked = true;
            this.pageFitToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            resources.ApplyResources(this.pageFitToolStripMenuItem, "pageFitToolStripMenuItem");
            this.pageFitToolStripMenuItem.Name = "pageFitToolStripMenuItem";
            this.pageFitToolStripMenuItem.Click += new System.EventHandler(this.pageFitToolStripMenuItem_Click);
            // 
            // fitToImageWidthToolStripMenuItem
            // 
            resources.ApplyResources(this.fitToImageWidthToolStripMenuItem, "fitToImageWidthToolStripMenuItem");
            this.fitToImageWidthToolStripMenuItem.Name = "fitToImageWidthToolStripMenuItem";
            this.fitToImageWidthToolStripMenuItem.Click += new System.EventHandler(this.fitToImageWidthToolStripMenuItem_Click);
            // 
            // fitToImageHeightToolStripMenuItem
            // 
            resources.ApplyResources(this.fitToImageHeightToolStripMenuItem, "fitToImageHeightToolStripMenuItem");
            this.fitToImageHeightToolStripMenuItem.Name = "fitToImageHeightToolStripMenuItem";
            this.fitToImageHeightToolStripMenuItem.Click += new System.EventHandler(this.fitToImageHeightToolStripMenuItem_Click);
            // 
            // displayStyleToolStripMenuItem
            // 
            this.displayStyleToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.singlePageToolStripMenuItem,
            this.onePageStyleToolStripMenuItem,
            this.twoUpToolStripMenuItem,
            this.spreadViewtoolStripMenuItem,
            this.verticalTwoUpToolStripMenuItem,
            this.fourUpToolStripMenuItem});
            this.displayStyleToolStripMenuItem.Name = "displayStyleToolStripMenuItem";
            resources.ApplyResources(this.displayStyleToolStripMenuItem, "displayStyleToolStripMenuItem");
            // 
            // singlePageToolStripMenuItem
            // 
            this.singlePageToolStripMenuItem.Checked = true;
            this.singlePageToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.singlePageToolStripMenuItem.Name = "singlePageToolStripMenuItem";
            resources.ApplyResources(this.singlePageToolStripMenuItem, "singlePageToolStripMenuItem");
            this.singlePageToolStripMenuItem.Click += new System.EventHandler(this.pageViewStyleToolStripMenuItem_Click);
            // 
            // onePageStyleToolStripMenuItem
            // 
            this.onePageStyleToolStripMenuItem.Name = "onePageStyleToolStripMenuItem";
            resources.ApplyResources(this.onePageStyleToolStripMenuItem, "onePageStyleToolStripMenuItem");
            this.onePageStyleToolStripMenuItem.Click += new System.EventHandler(this.pageViewStyleToolStripMenuItem_Click);
            // 
            // twoUpToolStripMenuItem
            // 
            this.twoUpToolStripMenuItem.Name = "twoUpToolStripMenuItem";
            resources.ApplyResources(this.twoUpToolStripMenuItem, "twoUpToolStripMenuItem");
            this.twoUpToolStripMenuItem.Click += new System.EventHandler(this.pageViewStyleToolStripMenuItem_Click);
            // 
            // spreadViewtoolStripMenuItem
            // 
            this.spreadViewtoolStripMenuItem.Name = "spreadViewtoolStripMenuItem";
            resources.ApplyResources(this.spreadViewtoolStripMenuItem, "spreadViewtoolStripMenuItem");
            this.spreadViewtoolStripMenuItem.Click += new System.EventHandler(this.pageViewStyleToolStripMenuItem_Click);
            // 
            // verticalTwoUpToolStripMenuItem
            // 
            this.verticalTwoUpToolStripMenuItem.Name = "verticalTwoUpToolStripMenuItem";
            resources.ApplyResources(this.verticalTwoUpToolStripMenuItem, "verticalTwoUpToolStripMenuItem");
            this.verticalTwoUpToolStripMenuItem.Click += new System.EventHandler(this.pageViewStyleToolStripMenuItem_Click);
            // 
            // fourUpToolStripMenuItem
            // 
            this.fourUpToolStripMenuItem.Name = "fourUpToolStripMenuItem";
            resources.ApplyResources(this.fourUpToolStripMenuItem, "fourUpToolStripMenuItem");
            this.fourUpToolStripMenuItem.Click += new System.EventHandler(this.pageViewStyleToolStripMenuItem_Click);
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            resources.ApplyResources(this.toolStripSeparator9, "toolStripSeparator9");
            // 
            // switchToSimpleModeToolStripMenuItem
            // 
            resources.ApplyResources(this.switchToSimpleModeToolStripMenuItem, "switchToSimpleModeToolStripMenuItem");
            this.switchToSimpleModeToolStripMenuItem.Name = "switchToSimpleModeToolStripMenuItem";
            this.switchToSimpleModeToolStripMenuItem.Click += new System.EventHandler(this.switchToSimpleModeToolStripMenuItem_Click);
            // 
            // pageToolStripMenuItem
            // 
            this.pageToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addPageToolStripMenuItem,
            this.insertPagesToolStripMenuItem,
            this.replacePagesFromScannerToolStripMenuItem,
            this.toolStripMenuItem6,
            this.sortToolStripMenuItem});
            this.pageToolStripMenuItem.Name = "pageToolStripMenuItem";
            resources.ApplyResources(this.pageToolStripMenuItem, "pageToolStripMenuItem");
            // 
            // addPageToolStripMenuItem
            // 
            this.addPageToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addFromScannerToolStripMenuItem1,
            this.addFromFileToolStripMenuItem1});
            this.addPageToolStripMenuItem.Name = "addPageToolStripMenuItem";
            resources.ApplyResources(this.addPageToolStripMenuItem, "addPageToolStripMenuItem");
            // 
            // addFromScannerToolStripMenuItem1
            // 
            this.addFromScannerToolStripMenuItem1.Name = "addFromScannerToolStripMenuItem1";
            resources.ApplyResources(this.addFromScannerToolStripMenuItem1, "addFromScannerToolStripMenuItem1");
            this.addFromScannerToolStripMenuItem1.Click += new System.EventHandler(this.addFromScannerToolStripMenuItem1_Click);
            // 
            // addFromFileToolStripMenuItem1
            // 
            this.addFromFileToolStripMenuItem1.Name = "addFromFileToolStripMenuItem1";
            resources.ApplyResources(this.addFromFileToolStripMenuItem1, "addFromFileToolStripMenuItem1");
            this.addFromFileToolStripMenuItem1.Click += new System.EventHandler(this.addFromFileToolStripMenuItem_Click);
            // 
            // insertPagesToolStripMenuItem
            // 
            this.insertPagesToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.insertFromScannerToolStripMenuItem1,
            this.insertFromFileToolStripMenuItem1});
            this.insertPagesToolStripMenuItem.Name = "insertPagesToolStripMenuItem";
            resources.ApplyResources(this.insertPagesToolStripMenuItem, "insertPagesToolStripMenuItem");
            // 
            // insertFromScannerToolStripMenuItem1
            // 
            resources.ApplyResources(this.insertFromScannerToolStripMenuItem1, "insertFromScannerToolStripMenuItem1");
            this.insertFromScannerToolStripMenuItem1.Name = "insertFromScannerToolStripMenuItem1";
            this.insertFromScannerToolStripMenuItem1.Click += new System.EventHandler(this.insertFromScannerToolStripMenuItem1_Click);
            // 
            // insertFromFileToolStripMenuItem1
            // 
            resources.ApplyResources(this.insertFromFileToolStripMenuItem1, "insertFromFileToolStripMenuItem1");
            this.insertFromFileToolStripMenuItem1.Name = "insertFromFileToolStripMenuItem1";
            this.insertFromFileToolStripMenuItem1.Click += new System.EventHandler(this.insertFromFileToolStripMenuItem_Click);
            // 
            // replacePagesFromScannerToolStripMenuItem
            // 
            this.replacePagesFromScannerToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.replaceFromScannerToolStripMenuItem1,
            this.replaceFromFileToolStripMenuItem1});
            this.replacePagesFromScannerToolStripMenuItem.Name = "replacePagesFromScannerToolStripMenuItem";
            resources.ApplyResources(this.replacePagesFromScannerToolStripMenuItem, "replacePagesFromScannerToolStripMenuItem");
            // 
            // replaceFromScannerToolStripMenuItem1
            // 
            resources.ApplyResources(this.replaceFromScannerToolStripMenuItem1, "replaceFromScannerToolStripMenuItem1");
            this.replaceFromScannerToolStripMenuItem1.Name = "replaceFromScannerToolStripMenuItem1";
            this.replaceFromScannerToolStripMenuItem1.Click += new System.EventHandler(this.replaceFromScannerToolStripMenuItem1_Click);
            // 
            // replaceFromFileToolStripMenuItem1
            // 
            resources.ApplyResources(this.replaceFromFileToolStripMenuItem1, "replaceFromFileToolStripMenuItem1");
            this.replaceFromFileToolStripMenuItem1.Name = "replaceFromFileToolStripMenuItem1";
            this.replaceFromFileToolStripMenuItem1.Click += new System.EventHandler(this.replaceFromFileToolStripMenuItem_Click);
            // 
            // toolStripMenuItem6
            // 
            this.toolStripMenuItem6.Name = "toolStripMenuItem6";
            resources.ApplyResources(this.toolStripMenuItem6, "toolStripMenuItem6");
            // 
            // sortToolStripMenuItem
            // 
            this.sortToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sortByScanOrderToolStripMenuItem,
            this.sortByColorTypeToolStripMenuItem,
            this.sortByImageSizeToolStripMenuItem});
            this.sortToolStripMenuItem.Name = "sortToolStripMenuItem";
            resources.ApplyResources(this.sortToolStripMenuItem, "sortToolStripMenuItem");
            // 
            // sortByScanOrderToolStripMenuItem
            // 
            resources.ApplyResources(this.sortByScanOrderToolStripMenuItem, "sortByScanOrderToolStripMenuItem");
            this.sortByScanOrderToolStripMenuItem.Name = "sortByScanOrderToolStripMenuItem";
            this.sortByScanOrderToolStripMenuItem.Click += new System.EventHandler(this.scanOrderToolStripMenuItem_Click);
            // 
            // sortByColorTypeToolStripMenuItem
            // 
            resources.ApplyResources(this.sortByColorTypeToolStripMenuItem, "sortByColorTypeToolStripMenuItem");
            this.sortByColorTypeToolStripMenuItem.Name = "sortByColorTypeToolStripMenuItem";
            this.sortByColorTypeToolStripMenuItem.Click += new System.EventHandler(this.colorTypeToolStripMenuItem_Click);
            // 
            // sortByImageSizeToolStripMenuItem
            // 
            resources.ApplyResources(this.sortByImageSizeToolStripMenuItem, "sortByImageSizeToolStripMenuItem");
            this.sortByImageSizeToolStripMenuItem.Name = "sortByImageSizeToolStripMenuItem";
            this.sortByImageSizeToolStripMenuItem.Click += new System.EventHandler(this.imageSizeToolStripMenuItem_Click);
            // 
            // optionToolStripMenuItem
            // 
            this.optionToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.networkScanSettingToolStripMenuItem,
            this.monitorFolderSettingToolStripMenuItem,
            this.toolStripSeparator10,
            this.applicationOptionToolStripMenuItem});
            this.optionToolStripMenuItem.Name = "optionToolStripMenuItem";
            resources.ApplyResources(this.optionToolStripMenuItem, "optionToolStripMenuItem");
            // 
            // networkScanSettingToolStripMenuItem
            // 
            this.networkScanSettingToolStripMenuItem.Name = "networkScanSettingToolStripMenuItem";
            resources.ApplyResources(this.networkScanSettingToolStripMenuItem, "networkScanSettingToolStripMenuItem");
            this.networkScanSettingToolStripMenuItem.Click += new System.EventHandler(this.networkScanSettingToolStripMenuItem_Click);
            // 
            // monitorFolderSettingToolStripMenuItem
            // 
            this.monitorFolderSettingToolStripMenuItem.Name = "monitorFolderSettingToolStripMenuItem";
            resources.ApplyResources(this.monitorFolderSettingToolStripMenuItem, "monitorFolderSettingToolStripMenuItem");
            this.monitorFolderSettingToolStripMenuItem.Click += new System.EventHandler(this.monitorFolderSettingToolStripMenuItem_Click);
            // 
            // toolStripSeparator10
            // 
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            resources.ApplyResources(this.toolStripSeparator10, "toolStripSeparator10");
            // 
            // applicationOptionToolStripMenuItem
            // 
            this.applicationOptionToolStripMenuItem.Name = "applicationOptionToolStripMenuItem";
            resources.ApplyResources(this.applicationOptionToolStripMenuItem, "applicationOptionToolStripMenuItem");
            this.applicationOptionToolStripMenuItem.Click += new System.EventHandler(this.applicationOptionToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.helpToolStripMenuItem1,
            this.versionInformationToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            resources.ApplyResources(this.helpToolStripMenuItem, "helpToolStripMenuItem");
            // 
            // helpToolStripMenuItem1
            // 
            resources.ApplyResources(this.helpToolStripMenuItem1, "helpToolStripMenuItem1");
            this.helpToolStripMenuItem1.Name = "helpToolStripMenuItem1";
            this.helpToolStripMenuItem1.Click += new System.EventHandler(this.helpToolStripMenuItem1_Click);
            // 
            // versionInformationToolStripMenuItem
            // 
            this.versionInformationToolStripMenuItem.Name = "versionInformationToolStripMenuItem";
            resources.ApplyResources(this.versionInformationToolStripMenuItem, "versionInformationToolStripMenuItem");
            this.versionInformationToolStripMenuItem.Click += new System.EventHandler(this.versionInformationToolStripMenuItem_Click);
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.WorkerSupportsCancellation = true;
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // thumbnailContextMenuStrip
            // 
            this.thumbnailContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem4,
            this.insertPagesToolStripMenuItem1,
            this.replacePagesToolStripMenuItem1,
            this.toolStripMenuItem7,
            this.deleteImageToolStripMenuItem});
            this.thumbnailContextMenuStrip.Name = "thumbnailContextMenuStrip";
            resources.ApplyResources(this.thumbnailContextMenuStrip, "thumbnailContextMenuStrip");
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addFromScannerToolStripMenuItem,
            this.addFromFileToolStripMenuItem});
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            resources.ApplyResources(this.toolStripMenuItem4, "toolStripMenuItem4");
            // 
            // addFromScannerToolStripMenuItem
            // 
            this.addFromScannerToolStripMenuItem.Name = "addFromScannerToolStripMenuItem";
            resources.ApplyResources(this.addFromScannerToolStripMenuItem, "addFromScannerToolStripMenuItem");
            this.addFromScannerToolStripMenuItem.Click += new System.EventHandler(this.addFromScannerToolStripMenuItem1_Click);
            // 
            // addFromFileToolStripMenuItem
            // 
            this.addFromFileToolStripMenuItem.Name = "addFromFileToolStripMenuItem";
            resources.ApplyResources(this.addFromFileToolStripMenuItem, "addFromFileToolStripMenuItem");
            this.addFromFileToolStripMenuItem.Click += new System.EventHandler(this.addFromFileToolStripMenuItem_Click);
            // 
            // insertPagesToolStripMenuItem1
            // 
            this.insertPagesToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.insertFromScannerToolStripMenuItem,
            this.insertFromFileToolStripMenuItem});
            this.insertPagesToolStripMenuItem1.Name = "insertPagesToolStripMenuItem1";
            resources.ApplyResources(this.insertPagesToolStripMenuItem1, "insertPagesToolStripMenuItem1");
            // 
            // insertFromScannerToolStripMenuItem
            // 
            this.insertFromScannerToolStripMenuItem.Name = "insertFromScannerToolStripMenuItem";
            resources.ApplyResources(this.insertFromScannerToolStripMenuItem, "insertFromScannerToolStripMenuItem");
            this.insertFromScannerToolStripMenuItem.Click += new System.EventHandler(this.insertFromScannerToolStripMenuItem1_Click);
            // 
            // insertFromFileToolStripMenuItem
            // 
            this.insertFromFileToolStripMenuItem.Name = "insertFromFileToolStripMenuItem";
            resources.ApplyResources(this.insertFromFileToolStripMenuItem, "insertFromFileToolStripMenuItem");
            this.insertFromFileToolStripMenuItem.Click += new System.EventHandler(this.insertFromFileToolStripMenuItem_Click);
            // 
            // replacePagesToolStripMenuItem1
            // 
            this.replacePagesToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.replaceFromScannerToolStripMenuItem,
            this.replaceFromFileToolStripMenuItem});
            this.replacePagesToolStripMenuItem1.Name = "replacePagesToolStripMenuItem1";
            resources.ApplyResources(this.replacePagesToolStripMenuItem1, "replacePagesToolStripMenuItem1");
            // 
            // replaceFromScannerToolStripMenuItem
            // 
            this.replaceFromScannerToolStripMenuItem.Name = "replaceFromScannerToolStripMenuItem";
            resources.ApplyResources(this.replaceFromScannerToolStripMenuItem, "replaceFromScannerToolStripMenuItem");
            this.replaceFromScannerToolStripMenuItem.Click += new System.EventHandler(this.replaceFromScannerToolStripMenuItem1_Click);
            // 
            // replaceFromFileToolStripMenuItem
            // 
            this.replaceFromFileToolStripMenuItem.Name = "replaceFromFileToolStripMenuItem";
            resources.ApplyResources(this.replaceFromFileToolStripMenuItem, "replaceFromFileToolStripMenuItem");
            this.replaceFromFileToolStripMenuItem.Click += new System.EventHandler(this.replaceFromFileToolStripMenuItem_Click);
            // 
            // toolStripMenuItem7
            // 
            this.toolStripMenuItem7.Name = "toolStripMenuItem7";
            resources.ApplyResources(this.toolStripMenuItem7, "toolStripMenuItem7");
            // 
            // deleteImageToolStripMenuItem
            // 
            this.deleteImageToolStripMenuItem.Name = "deleteImageToolStripMenuItem";
            resources.ApplyResources(this.deleteImageToolStripMenuItem, "deleteImageToolStripMenuItem");
            this.deleteImageToolStripMenuItem.Click += new System.EventHandler(this.deleteImageToolStripMenuItem_Click);
            // 
            // toolTip1
            // 
            this.toolTip1.AutoPopDelay = 10000;
            this.toolTip1.BackColor = System.Drawing.Color.White;
            this.toolTip1.ForeColor = System.Drawing.Color.Black;
            this.toolTip1.InitialDelay = 1000;
            this.toolTip1.IsBalloon = true;
            this.toolTip1.ReshowDelay = 100;
            this.toolTip1.ShowAlways = true;
            // 
            // MainForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.viewSplitContainer);
            this.Controls.Add(this.scanToolStrip);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MainForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.viewSplitContainer.Panel1.ResumeLayout(false);
            this.viewSplitContainer.Panel1.PerformLayout();
            this.viewSplitContainer.Panel2.ResumeLayout(false);
            this.viewSplitContainer.Panel2.PerformLayout();
            this.viewSplitContainer.ResumeLayout(false);
            this.thumbnailToolStrip.ResumeLayout(false);
            this.thumbnailToolStrip.PerformLayout();
            this.editToolStrip.ResumeLayout(false);
            this.editToolStrip.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.scanToolStrip.ResumeLayout(false);
            this.scanToolStrip.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.thumbnailContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
