/*
 * Backs the job management dialog. It keeps Jobs, an observable list of JobData rows built from
 * the user (non-predefined) projects of a ProjectManager. The view can add, duplicate, edit,
 * delete, reorder, import and export jobs and open the event (button) settings. Each change is
 * made in ProjectManager, and the matching row is rebuilt with a button icon and assignment text
 * taken from a DeviceEventManager. Selection lives in each row's IsSelected flag, which SelectItem
 * writes and GetSelectedIndex reads. Commands raise PropertyChanged for the Can* properties so the
 * view can re-evaluate its buttons.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace DocumentCapture
{
    /// <summary>
    /// ジョブ管理ダイアログのビューモデルクラスです。
    /// </summary>
    public class JobManagementWindowViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Event assignments for the device. This stays null if its constructor throws on the first
        /// CreateEventManager call, and EventSettingsEnabled then reports false. It is replaced
        /// after an import and after the event settings dialog is accepted.
        /// </summary>
        private DeviceEventManager deviceEventManager;
        private DeviceInfo device;

        /// <summary>
        /// Set to true only once an import has run through without an exception.
        /// </summary>
        public bool JobImported { get; set; }

        /// <summary>
        /// プロパティ値変更時の通知メッセージを使用するためのイベントです。
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// ジョブデータをまとめたリストを取得または設定します。
        /// </summary>
        public ObservableCollection<JobData> Jobs { get; set; }

        /// <summary>
        /// デバイス毎の最大ジョブ数
        /// </summary>
        const int MaxJob = 30;

        /// <summary>
        /// Owner window for the file dialogs, the message boxes and the job settings window.
        /// </summary>
        Window parent;

        /// <summary>
        /// 操作が可能かどうかを取得します。
        /// </summary>
        public bool CanAddJob => Jobs.Count < MaxJob;

        /// <summary>
        /// ジョブの複製が可能かどうかを取得します。
        /// </summary>
        public bool CanDuplicateJob => CanAddJob & GetSelectedIndex() >= 0;

        /// <summary>
        /// イベント設定が可能かどうかを取得します。
        /// </summary>
        public bool EventSettingsEnabled => deviceEventManager?.EventCount > 0;

        /// <summary>
        /// ProjectManager
        /// </summary>
        internal ProjectManager ProjectManager { get; private set; }

        /// <summary>
        /// ジョブ複製ボタンが押されたときの処理をします。
        /// </summary>
        public void DuplicateProject()
        {
            // Returns -1 when no row is selected, and the range check below then makes the call a
            // no-op.
            int indicate = GetSelectedIndex();
            if (indicate >= 0 && indicate < Jobs.Count)
            {
                // The copy gets a fresh unused default name and then goes through the same edit
                // dialog as a new job, so cancelling that dialog discards the duplicate.
                ProjectInfo newProject = ProjectManager.DuplicateProject(Jobs[indicate].Project);
                SetNewName(newProject);
                AddProject(newProject);

                // These are raised even when the edit dialog was cancelled and nothing was added.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanAddJob"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanDuplicateJob"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanDeleteJob"));
            }
        }

        /// <summary>
        /// Shows the edit dialog for piNew. Only on OK does it register the edited project with
        /// ProjectManager, build its row with icon and button info, append the row and select it.
        /// Any exception from these steps is caught without a message.
        /// </summary>
        private void AddProject(ProjectInfo piNew)
        {
            var project = EditJobSettings(piNew);
            if (project != null)
            {
                try
                {
                    ProjectManager.AddProject(project);
                    var jobData = new JobData(project, ProjectManager, ApplicationUtility.LoadJobIconData(project));
                    SetEventInfo(project, jobData);
                    Jobs.Add(jobData);
                    // New rows go to the end, so the last index makes the new job the selection.
                    SelectItem(Jobs.Count - 1);
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanAddJob"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanDuplicateJob"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanDeleteJob"));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 選択されているデータのインデックスを取得します。
        /// </summary>
        /// <returns>選択されているデータのインデックス。データが選択されていなければ-1が返ります。</returns>
        public int GetSelectedIndex()
        {
            // Linear scan that returns the index of the first row whose IsSelected is set.
            for (var lp = 0; lp < Jobs.Count; lp++)
                if (Jobs[lp].IsSelected)
                    return lp;
            return -1;
        }

        /// <summary>
        /// Clears every row's flag and then sets only the row at index. An out-of-range index, such
        /// as -1, or 0 on an empty list, leaves nothing selected.
        /// </summary>
        private void SelectItem(int index)
        {
            foreach (var jobData in Jobs)
            {
                jobData.IsSelected = false;
            }
            if (index >= 0 && index < Jobs.Count)
            {
                Jobs[index].IsSelected = true;
            }
        }

        /// <summary>
        /// ジョブ削除ボタンが押されたときの処理をします。
        /// </summary>
        public void DeleteProject()
        {
            int indicate = GetSelectedIndex();
            if (0 <= indicate && indicate < Jobs.Count)
            {
                // The project reference is read before RemoveAt so that ProjectManager can still
                // be told which project to delete once the row is gone.
                ProjectInfo projectInfo = Jobs[indicate].Project;
                Jobs.RemoveAt(indicate);
                ProjectManager.DeleteProject(projectInfo);

                // Selection moves to the previous row, or stays at 0 when the first row was
                // deleted. For example, deleting row 3 of 5 selects row 2, and deleting row 0
                // selects the row that moved into position 0.
                if (0 < indicate)
                {
                    --indicate;
                }
                SelectItem(indicate);
            }
            // This runs even when nothing was deleted. If it reloads the list, the selection
            // resets to the first row.
            ValidateEventAllocation();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanAddJob"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanDuplicateJob"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanDeleteJob"));
        }

        /// <summary>
        /// Makes sure at least one user job still has a device event. When none has one, and both a
        /// user project and an event exist, the first event is bound to the first user project and
        /// the list is reloaded so icons and assignment texts match. When some user project already
        /// has an event, nothing changes.
        /// </summary>
        private void ValidateEventAllocation()
        {
            bool exists = false;
            foreach (ProjectInfo project in ProjectManager.Projects)
            {
                if (!project.Predefined)
                {
                    // A null result from FindEventsForProject compares as false, so it counts as
                    // having no events.
                    exists |= deviceEventManager.FindEventsForProject(project)?.Length > 0;
                }
            }

            if (!exists)
            {
                ProjectInfo firstProject = ProjectManager.Projects.FirstOrDefault(p => !p.Predefined);
                if (firstProject != null && deviceEventManager.Events.Any())
                {
                    deviceEventManager.SetProject(deviceEventManager.Events.First(), firstProject);
                }
                LoadJobs();
            }
        }

        /// <summary>
        /// ジョブ追加ボタンが押されたときの処理をします。
        /// </summary>
        public void AddProject()
        {
            // The new project is not added to ProjectManager here; that happens in
            // AddProject(ProjectInfo), and only after the edit dialog returns OK.
            ProjectInfo project = this.ProjectManager.CreateProject();

            SetNewName(project);

            AddProject(project);
        }

        /// <summary>
        /// インポート実行時の注意メッセージを作成
        /// </summary>
        /// <param name="device">デバイス名</param>
        /// <returns>メッセージ</returns>
        private static string CreateCautionMessage(string device)
        {
            // The resource text holds a placeholder for the device name and literal \n sequences.
            // If string.Format throws, the unformatted resource text is returned.
            string message = Properties.Resources.Message_ImportCaution;
            try
            {
                // メッセージのデバイス名挿入箇所置き換え
                message = string.Format(CultureInfo.CurrentCulture, message, device);

                // "\n"を実際の改行コードに置換する
                message = message.Replace(@"\n", Environment.NewLine);

                return message;
            }
            catch
            {
            }
            return message;
        }

        /// <summary>
        /// ジョブのインポートボタンが押されたときの処理をします。
        /// </summary>
        public void ImportJobSettings()
        {
            // Name of the device currently in use. It is compared later with the device name
            // returned by the import to decide whether to show the other-scanner notice.
            var deviceName = string.Empty;
            if (this.ProjectManager != null)
            {
                deviceName = ProjectManager.Device.DriverInfo.Name;
            }

            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = Properties.Resources.String_JobExportFile + "(.jxz)|*.jxz";
            if (dialog.ShowDialog(this.parent) == true)
            {
                string password = string.Empty;
                JobListSerializer serializer = new JobListSerializer();
                // A password is asked for only when the file is encrypted. Cancelling that prompt
                // ends the method before the Can* notifications at the end.
                if (serializer.IsEncrypted(dialog.FileName))
                {
                    ImportJobSettingsWindow window = new ImportJobSettingsWindow();
                    if (window.ShowDialog() != true)
                    {
                        return;
                    }
                    password = window.Password;
                }

                try
                {
                    // デバイス製品名の取得
                    string productName = serializer.GetDeviceName(dialog.FileName, password);
                    // An empty name is turned into an exception so the general catch below shows
                    // the unknown-error message.
                    if (string.IsNullOrEmpty(productName))
                    {
                        // 型式名取得に失敗
                        throw new NotSupportedException();
                    }

                    // 注意メッセージの表示
                    string message = CreateCautionMessage(productName);
                    if (MessageBox.Show(
                        this.parent,
                        message,
                        Properties.Resources.String_AppName,
                        MessageBoxButton.OKCancel,
                        MessageBoxImage.Question,
                        MessageBoxResult.Cancel,
                        ProjectUtility.GetMessageBoxOptions()) != MessageBoxResult.OK)
                    {
                        return;
                    }

                    // After the import, the project manager is rebuilt for the same device, then
                    // the event manager, then the job list. This order matters because each step
                    // reads the one before it.
                    productName = serializer.ImportJxzFile(dialog.FileName, password);
                    this.ProjectManager = new ProjectManager(this.ProjectManager.Device);
                    CreateEventManager();

                    LoadJobs();

                    // 実行デバイスと異なる場合のメッセージ
                    if (deviceName != productName)
                    {
                        message = Properties.Resources.Message_ImportAnotherScanner;
                        message = string.Format(CultureInfo.CurrentCulture, message, productName);
                        message = message.Replace(@"\n", Environment.NewLine);
                        MessageBox.Show(
                            this.parent,
                            message,
                            Properties.Resources.String_AppName,
                            MessageBoxButton.OK,
                            MessageBoxImage.Information,
                            MessageBoxResult.OK,
                            ProjectUtility.GetMessageBoxOptions());
                    }

                    JobImported = true;
                }
                catch (CryptographicException)
                {
                    MessageBox.Show(
                        this.parent,
                        Properties.Resources.Message_PasswordError,
                        Properties.Resources.String_AppName,
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning,
                        MessageBoxResult.OK,
                        ProjectUtility.GetMessageBoxOptions());
                }
                catch
                {
                    MessageBox.Show(
                        this.parent,
                        Properties.Resources.Message_UnknownError,
                        Properties.Resources.String_AppName,
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning,
                        MessageBoxResult.OK,
                        ProjectUtility.GetMessageBoxOptions());
                }
            }

            // Reached after a completed or failed import and when the file dialog is cancelled,
            // but not after the early returns above.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanAddJob"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanDuplicateJob"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanDeleteJob"));
        }

        private JobData CreateJobDataItem(ProjectInfo project)
        {
            return new JobData(project, ProjectManager, ApplicationUtility.LoadJobIconData(project));
        }
        /// <summary>
        /// JobManagementWindowViewModelクラスのインスタンスを初期化します。
        /// </summary>
        public JobManagementWindowViewModel(DeviceInfo device, Window window)
        {
            // The device is only stored here; the rest of the class reads the device through
            // ProjectManager.Device.
            this.device = device;

            parent = window;
            // Order matters: CreateEventManager reads ProjectManager.Device, and LoadJobs needs
            // the event manager to fill in each row's button info.
            this.ProjectManager = new ProjectManager(device);
            CreateEventManager();

            LoadJobs();
        }

        /// <summary>
        /// Replaces Jobs with a new collection instead of clearing it, so the view learns of the
        /// change through the Jobs notification raised at the end. Predefined projects are left
        /// out. The first row is selected afterwards, and nothing is selected when the list is
        /// empty.
        /// </summary>
        private void LoadJobs()
        {
            Jobs = new ObservableCollection<JobData>();
            foreach (ProjectInfo project in this.ProjectManager.Projects)
            {
                if (!project.Predefined)
                {
                    var projectData = CreateJobDataItem(project);
                    SetEventInfo(project, projectData);
                    Jobs.Add(projectData);
                    // ジョブ選択一覧の更新と設定画面のアイコンの更新
                    PropertyChanged?.Invoke(Jobs[Jobs.Count - 1], new PropertyChangedEventArgs("ButtonAssignment"));
                    PropertyChanged?.Invoke(Jobs[Jobs.Count - 1], new PropertyChangedEventArgs("ButtonIcon"));
                }
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Jobs"));
            SelectItem(0);
        }

        private void SetEventInfo(ProjectInfo project, JobData item)
        {
            try
            {
                // Per-button icons are looked up in Resources\Icons\buttons next to the executing
                // assembly.
                var root = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                root = Path.Combine(root, @"Resources\Icons\buttons");

                var events = deviceEventManager.FindEventsForProject(project);
                if (events.Length > 0)
                {
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    // The file number is the first event's Id minus 200, printed with two digits:
                    // an Id of 205 gives job05.png. If that file is missing, the relative
                    // ButtonSettings.png resource is used instead.
                    int fileButtonIndex = events[0].Id - 200;
                    var uriBitmap = Path.Combine(root, "job" + fileButtonIndex.ToString("D2", CultureInfo.InvariantCulture) + ".png");
                    if (File.Exists(uriBitmap))
                    {
                        bitmap.UriSource = new Uri(uriBitmap);
                    }
                    else
                    {
                        bitmap.UriSource = new System.Uri("Resources/ButtonSettings.png", UriKind.Relative);
                    }
                    bitmap.EndInit();
                    // Freezing makes the bitmap read-only, which lets WPF share it across threads.
                    bitmap.Freeze();
                    item.ButtonIcon = bitmap;
                    // Several events show "..." instead of a single assignment. With exactly one
                    // event, ButtonAssignment is left as it was.
                    if (events.Length > 1)
                    {
                        item.ButtonAssignment = "...";
                    }
                }
                else
                {
                    item.ButtonAssignment = Properties.Resources.String_ButtonNotAssigned;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds the event manager from the current ProjectManager's device, so it must run after
        /// ProjectManager is assigned. If the constructor throws, the previous manager stays in
        /// place.
        /// </summary>
        private void CreateEventManager()
        {
            EventIdTable idTable = new EventIdTable(ProjectManager.Device);
            try
            {
                deviceEventManager = new DeviceEventManager(idTable, ProjectManager.Device.DriverInfo.Name, ProjectManager.Device.EventType, ProjectManager.Device.ModelId);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shows the modal job settings window for info. It returns the project the window holds
        /// after OK, or null on cancel or close.
        /// </summary>
        private ProjectInfo EditJobSettings(ProjectInfo info)
        {
            JobSettingsWindow window = new JobSettingsWindow();
            window.Owner = parent;
            window.ViewModel = new JobSettingsWindowViewModel(ProjectManager, info);
            if (window.ShowDialog() == true)
            {
                return window.ViewModel.Project;
            }
            return null;
        }

        private void SetNewName(ProjectInfoBase pi)
        {
            // Tries the job title with the numbers 1 to 50 and takes the first one that no project
            // uses, predefined ones included. For example, with the titles for 1 and 2 taken,
            // number 3 is used. If all 50 are taken, the name is left unchanged.
            for (int index = 0; index < 50; index++)
            {
                var newName = string.Format(CultureInfo.CurrentCulture, Properties.Resources.String_Job_Title, (index + 1).ToString(CultureInfo.CurrentCulture));
                bool nameFound = false;
                foreach (ProjectInfo pj in ProjectManager.Projects)
                {
                    if (newName == pj.Name)
                    {
                        nameFound = true;
                        break;
                    }
                }

                if (!nameFound)
                {
                    pi.Name = newName;
                    return;
                }
            }
        }

        /// <summary>
        /// 設定編集ボタンが押された時の処理をします。
        /// </summary>
        internal void EditProject()
        {
            int indicate = GetSelectedIndex();
            if (0 <= indicate && indicate < Jobs.Count)
            {
                // The dialog edits a new ProjectInfo built from the selected one rather than the
                // listed instance, and on OK ProjectManager swaps that copy for the result.
                ProjectInfo projectInfo = new ProjectInfo(Jobs[indicate].Project);
                ProjectInfo result = EditJobSettings(projectInfo);
                if (result != null)
                {
                    ProjectManager.ReplaceProject(projectInfo, result);
                    int index = indicate;
                    // Assigning through the indexer raises a Replace on the collection. The new
                    // row starts unselected, which is why SelectItem runs below.
                    this.Jobs[indicate] = new JobData(result, this.ProjectManager, ApplicationUtility.LoadJobIconData(result));
                    SetEventInfo(result, this.Jobs[indicate]);
                    PropertyChanged?.Invoke(Jobs[indicate], new PropertyChangedEventArgs("ButtonAssignment"));
                    PropertyChanged?.Invoke(Jobs[indicate], new PropertyChangedEventArgs("ButtonIcon"));
                    SelectItem(index);
                }
            }
        }

        /// <summary>
        /// ジョブのエクスポートボタンが押されたときの処理をします。
        /// </summary>
        public void ExportJobSettings()
        {
            // OrderHint is refreshed first so the exported projects carry the current list order.
            UpdateDisplayOrder();
            string password = string.Empty;
            ExportJobSettingsWindow window = new ExportJobSettingsWindow();
            window.Owner = this.parent;
            if (window.ShowDialog() == true)
            {
                password = window.Password;
                var dialog = new SaveFileDialog();
                dialog.Filter = Properties.Resources.String_JobExportFile + "(.jxz)|*.jxz";
                if (dialog.ShowDialog(this.parent) == true)
                {
                    var exportFile = dialog.FileName;
                    // Only user projects are exported, together with the device, its folder, the
                    // password and the current event assignments.
                    var predefineExclusions = new List<ProjectInfo>();
                    foreach (var jobitem in this.ProjectManager.Projects)
                    {
                        if (!jobitem.Predefined)
                        {
                            predefineExclusions.Add(jobitem);
                        }
                    }

                    var serializer = new JobListSerializer();
                    serializer.ExportJxzFile(predefineExclusions.ToArray(), this.ProjectManager.Device, this.ProjectManager.CurrentDeviceDir, exportFile, password, this.deviceEventManager);
                }
            }
        }

        /// <summary>
        /// ジョブ選択一覧表示順序を更新する
        /// </summary>
        /// <remarks>このメソッドは各ビューから呼び出されます。</remarks>
        public void UpdateDisplayOrder()
        {
            // Stores each row's position as its project's OrderHint. After the third row is moved
            // up, its project gets 1 and the former second row's project gets 2.
            var sortSeed = 0;
            foreach (var jobData in this.Jobs)
            {
                jobData.Project.OrderHint = sortSeed;
                sortSeed++;
            }
        }

        /// <summary>
        /// 一覧表示の選択状態変更時の処理をします。
        /// </summary>
        /// <param name="e">SelectionChangedEventArgs</param>
        internal void UpdateSelection(SelectionChangedEventArgs e)
        {
            // Copies the list control's selection into the rows' IsSelected flags, which
            // GetSelectedIndex reads. Only the move notifications are raised here.
            foreach (JobData data in e.RemovedItems)
                data.IsSelected = false;
            foreach (JobData data in e.AddedItems)
                data.IsSelected = true;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanMoveUpProject"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanMoveDownProject"));
        }

        /// <summary>
        /// ジョブを上に移動が可能かどうかを取得します。
        /// </summary>
        public bool CanMoveUpProject => GetSelectedIndex() > 0;

        /// <summary>
        /// ジョブを下に移動が可能かどうかを取得します。
        /// </summary>
        public bool CanMoveDownProject => Jobs.Count > 0 && GetSelectedIndex() >= 0 && GetSelectedIndex() < (Jobs.Count - 1);

        /// <summary>
        /// Deleting needs a selection and at least two rows, so the last remaining job cannot be
        /// removed.
        /// </summary>
        public bool CanDeleteJob
        {
            get
            {
                int indicate = GetSelectedIndex();
                return 0 <= indicate && indicate < Jobs.Count && 1 < Jobs.Count;
            }
        }

        /// <summary>
        /// 選択したジョブROWを上に１つ移動する
        /// </summary>
        internal void MoveUpProject()
        {
            if (CanMoveUpProject)
            {
                // Swaps the selected row with the one above it and keeps it selected. Project
                // OrderHint values are updated only when UpdateDisplayOrder runs.
                var selectIndex = GetSelectedIndex();
                var data = Jobs[selectIndex];
                Jobs[selectIndex] = Jobs[selectIndex - 1];
                Jobs[selectIndex - 1] = data;

                SelectItem(selectIndex - 1);
            }
        }

        /// <summary>
        /// 選択したジョブROWを下に１つ移動する
        /// </summary>
        internal void MoveDownProject()
        {
            if (CanMoveDownProject)
            {
                // Mirror of MoveUpProject: swaps with the row below, and CanMoveDownProject has
                // already ruled out the last row.
                var selectIndex = GetSelectedIndex();
                var data = Jobs[selectIndex];
                Jobs[selectIndex] = Jobs[selectIndex + 1];
                Jobs[selectIndex + 1] = data;
                SelectItem(selectIndex + 1);
            }
        }

        internal void ShowEventSettings(Window owner)
        {
            // The dialog works on a clone, so cancelling leaves the current assignments untouched.
            // On OK, the dialog's manager replaces the current one, the list is reloaded and event
            // coverage is checked again. Nothing is written to storage until SaveEventSettings
            // runs.
            UpdateDisplayOrder();
            DeviceEventManager cloneManager = (DeviceEventManager)this.deviceEventManager.Clone();
            ProjectManager projectMan = this.ProjectManager;
            EventSettingsWindow window = new EventSettingsWindow(
                cloneManager,
                projectMan,
                this.ProjectManager.Device?.DeviceStting?.IsSimpleScanButtonAssignEnabled == true);
            window.Owner = owner;
            if (window.ShowDialog() == true)
            {
                this.deviceEventManager = window.ViewModel.EventManager;
                LoadJobs();
                ValidateEventAllocation();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Jobs"));
            }
        }

        internal void SaveEventSettings()
        {
            // Does nothing when no event manager was ever created.
            this.deviceEventManager?.Save();
        }

        /// <summary>
        /// ジョブデータを格納するクラスです。
        /// </summary>
        public class JobData : INotifyPropertyChanged
        {
            /// <summary>
            /// Row state for one job. The display strings below are computed on each read from the
            /// project and projectManager, so they reflect the project's current values but raise
            /// no change notifications.
            /// </summary>
            private ProjectManager projectManager;
            private ProjectInfo project;
            private bool isSelected;

            /// <summary>
            /// プロパティ値変更時の通知メッセージを使用するためのイベントです。
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;
            internal JobData(ProjectInfo info, ProjectManager projectManager, System.Windows.Media.ImageSource jobIcon)
            {
                this.projectManager = projectManager;
                this.project = info;
                this.JobIcon = jobIcon;
            }

            /// <summary>
            /// プロジェクトを取得します。
            /// </summary>
            public ProjectInfo Project => project;

            /// <summary>
            /// ジョブ名を取得します。
            /// </summary>
            public string JobName => project?.Name ?? string.Empty;

            /// <summary>
            /// Plain property set by the view model, which raises its change notification itself.
            /// </summary>
            public System.Windows.Media.ImageSource ButtonIcon { get; set; }

            public string ButtonAssignment { get; set; }

            public bool IsSelected
            {
                get { return isSelected; }
                set
                {
                    // Raises IsSelected on every set, even when the value is unchanged.
                    isSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
                }
            }

            public System.Windows.Media.ImageSource JobIcon { get; set; }

            /// <summary>
            /// ファイル名を取得します。
            /// </summary>
            public string FileName
            {
                get
                {
                    // 最新フォーム名が設定される前にすでに名称に反映されている。
                    // たとえば、ジョブ設定を開き、
                    // 「作成」ボタンを押し、設定するとOKを押す前に取得される。
                    this.project?.ScanProfile?.SaveSettings?.FileNamingScheme?.SetFormNameItem();
                    return this.project?.ScanProfile?.SaveSettings?.FileNamingScheme?.ToString() ?? string.Empty;
                }
            }

            /// <summary>
            /// 原稿読み取り面を取得します。
            /// </summary>
            public string DocumentSource =>
                PropertyFormatter.GetString(this.project?.ScanProfile?.DocumentSource ?? 0, this.projectManager.Device);

            /// <summary>
            /// 原稿サイズを取得します。
            /// </summary>
            public string PaperSize => PropertyFormatter.GetString(this.project?.ScanProfile?.PaperSize ?? (PaperSize)10);

            /// <summary>
            /// 画質を取得します。
            /// </summary>
            public string ImageType => PropertyFormatter.GetString(this.project?.ScanProfile?.ImageType ?? (ImageType)3);

            /// <summary>
            /// 保存形式を取得します。
            /// </summary>
            public string FileType => PropertyFormatter.GetString(this.project?.ScanProfile?.SaveSettings?.Format ?? 0);

            /// <summary>
            /// 保存先を取得します。
            /// </summary>
            public string SaveLocation => this.project?.ScanProfile?.SaveSettings?.GetSaveFolder() ?? string.Empty;

            /// <summary>
            /// ジョブ区切りを取得します。
            /// </summary>
            public string Separator
            {
                get
                {
                    // Separation turned off, or any filter type not matched below, shows as Off.
                    if (this.project?.ScanProfile?.SaveSettings?.JobSeparationSettings?.UseJobSeparation == true)
                    {
                        var filterType = this.project?.ScanProfile?.SaveSettings?.JobSeparationSettings?.CurrentFilter?.TypeId;
                        if (filterType == FixedPageFilterSetting.GetTypeId())
                        {
                            return Properties.Resources.SeparatorType_FixedPage;
                        }
                        if (filterType == BlankPageFilterSetting.GetTypeId())
                        {
                            return Properties.Resources.SeparatorType_BlankPage;
                        }
                        if (filterType == BarcodeFilterSetting.GetTypeId())
                        {
                            return Properties.Resources.SeparatorType_BarcodePage;
                        }
                        if (filterType == OcrFilterSetting.GetTypeId())
                        {
                            return Properties.Resources.SeparatorType_OcrPage;
                        }
                        if (filterType == FormFilterSetting.GetTypeId())
                        {
                            return Properties.Resources.SeparatorType_FormPage;
                        }
                        if (filterType == SizeFilterSetting.GetTypeId())
                        {
                            return Properties.Resources.SeparatorType_FileSize;
                        }
                        if (filterType == PatchCodeFilterSetting.GetTypeId())
                        {
                            return Properties.Resources.SeparatorType_PatchCode;
                        }

                        return Properties.Resources.String_Off;
                    }

                    return Properties.Resources.String_Off;
                }
            }

            /// <summary>
            /// アクション種別を取得します。
            /// </summary>
            public string DestinationType => this.projectManager?.ActionDataStore?.GetActionManager(this.project?.Action?.TypeId ?? Guid.Empty)?.Name ?? string.Empty;

            /// <summary>
            /// アクション名を取得します。
            /// </summary>
            public string DestinationName => this.projectManager?.ActionDataStore?.CreateAction(this.project?.Action?.TypeId ?? Guid.Empty, this.project?.Action?.Uid ?? Guid.Empty)?.Name;
        }
    }
}
