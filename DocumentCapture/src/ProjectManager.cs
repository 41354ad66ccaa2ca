/*
 * Keeps the in-memory list of scan projects for one device, plus the action data store that goes
 * with it. The constructor fills the list from the device's custom settings folder first. It then
 * adds a built-in default project and the predefined .plg files, and loads the action store. Later
 * calls look projects up by Uid or numeric Id, add, replace, duplicate or delete them, and hand
 * out free Ids from 700 to 799. Each project is saved as a three-digit .plg file, and a per-model
 * INI flag records whether projects have been deployed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading.Tasks;
using Mivolix.DocumentCaptureCore;
using DocumentCaptureCore;
using System.IO;

namespace DocumentCapture {
    class ProjectManager {
        const int ProjectIdStart = 700;
        const int ProjectIdEnd = 800;

        // プロジェクトのデプロイ済みフラグ
        const string DeployFlagFile = "CopyCusPro.ini";             // ファイル名は初期導入時にカスコピしてくるインストーラがこのファイル名であることを期待しているのでハードコードする
        const string DeployFlagKey = "FirstRun";                    // フラグが生きているかどうか

        // デバイス情報
        public DeviceInfo Device { get; set; }

        // プロジェクトに依存しないアクションのデータストア
        public ActionStore ActionDataStore { get; private set; }

        /// <summary>
        /// プロジェクトのデプロイ済みフラグを取得する
        /// </summary>
        public bool IsProjectDeployed {
            // The flag lives in a section named Model plus ModelId as four upper-case hex digits,
            // so ModelId 0x1A2B reads section Model1A2B. A value of 1, or a missing key that
            // defaults to 1, means not deployed. With no Device the result is false.
            get {
                // プロジェクトのデプロイフラグファイル
                string inifile = System.IO.Path.Combine(SpecialPath.DocumentCaptureDataFolder, DeployFlagFile);

                IniDocument ini = new IniDocument();
                ini.Load(inifile);
                if(null != this.Device)
                {
                    // セクション名は"Model****"
                    return (ini.GetValueAsInt("Model" + this.Device.ModelId.ToString("X4", CultureInfo.InvariantCulture), DeployFlagKey, 1) == 1) ? false : true;
                }
                else {
                    return false;
                }
            }
        }

        List<ProjectInfo> projects = new List<ProjectInfo>();
        public IEnumerable<ProjectInfo> Projects {
            get {
                // The list is copied so sorting leaves the stored order alone, but the ProjectInfo
                // objects themselves are shared.
                List<ProjectInfo> sortedProjects = new List<ProjectInfo>();
                foreach (ProjectInfo pinfo in projects) {
                    sortedProjects.Add(pinfo);
                }
                sortedProjects.Sort((ProjectInfo item0, ProjectInfo item1) => {
                    if (item0.OrderHint != item1.OrderHint) {
                        return item0.OrderHint < item1.OrderHint ? -1 : 1;
                    }
                    return 0;
                });

                // OrderHint is renumbered 0, 1, 2 on the shared objects, so hints 5, 2, 9 become
                // 1, 0, 2. Because this is an iterator, the sorting and renumbering run only when
                // enumeration starts, and again on each enumeration.
                int count = 0;
                foreach (ProjectInfo item in sortedProjects) {
                    item.OrderHint = count++;
                }

                foreach (ProjectInfo item in sortedProjects) {
                    yield return item;
                }
            }
        }
        public string CurrentDeviceDir {
            get {

                return SpecialPath.GetDeviceDirectory(this.Device);

            }
        }
        public string CustomSettingDir {
            get {
                return this.CurrentDeviceDir + System.IO.Path.DirectorySeparatorChar + "AppInfo1";  // ユーザー設定は今のデバイスのフォルダの中のらしい
            }
        }

        //プロジェクトの作成コンストラクタ
        public ProjectManager(DeviceInfo deviceInfo) {
            Create(deviceInfo);
        }

        //プロジェクトの作成処理
        private void Create(DeviceInfo deviceInfo) {
            // Device is set before any loading because CurrentDeviceDir and CustomSettingDir
            // derive from it. A null device stops construction with ArgumentNullException.
            Device = deviceInfo ?? throw new ArgumentNullException("deviceInfo");
            projects.Clear();

            // Custom projects go in before predefined ones, so List.Find returns the custom entry
            // first when both share a Uid or an Id.
            LoadCustomProjects();
            LoadPrededinedProjects();

#pragma warning disable 0219, 0168
            string configDir = System.IO.Path.Combine(CurrentDeviceDir, "actions");
            // Any failure while building or loading the action store is swallowed. If the
            // constructor throws, ActionDataStore is left unset.
            try {
                ActionDataStore = new ActionStore(System.IO.Directory.GetFiles(SpecialPath.ActionExtensionsDir, "*.adi"), deviceInfo.ModelId) { Location = configDir };
                ActionDataStore.Load();
            } catch (System.Exception e) {
            }
        }

        /// <summary>
        /// アクション用のデータストアの読み直し(セットアップした時に呼ぶ想定)
        /// </summary>
        public void RefreshActionDataStore(DeviceInfo deviceInfo, ActionStore actionStore) {
            DCPLog.Info("RefreshActionDataStore[START]");
            try {
                // A supplied store is used as-is without calling Load; only a store built here is
                // loaded. In both cases Location is reset to the actions folder under Device, not
                // under the deviceInfo argument.
                if (actionStore != null) {
                    ActionDataStore = actionStore;
                } else {
                    // A store built here is loaded from the actions folder, like the one in Create.
                    ActionDataStore = new ActionStore(System.IO.Directory.GetFiles(SpecialPath.ActionExtensionsDir, "*.adi"), deviceInfo.ModelId) { Location = System.IO.Path.Combine(CurrentDeviceDir, "actions") };
                    ActionDataStore.Load();
                }
                string configDir = System.IO.Path.Combine(CurrentDeviceDir, "actions");
                ActionDataStore.Location = configDir;
            } catch (System.Exception e) {
            }
            DCPLog.Info("RefreshActionDataStore[END]");
        }

        /// <summary>
        /// プロジェクトのデプロイ済みフラグをセットする
        /// </summary>
        /// <param name="deviceInfo">デバイス情報</param>
        /// <param name="deployed">デプロイ済みならtrue</param>
        public static void SetProjectDeploymentState(DeviceInfo deviceInfo, bool deployed) {
            IniDocument ini = new IniDocument();
            string inifile = System.IO.Path.Combine(SpecialPath.DocumentCaptureDataFolder, DeployFlagFile);
            ini.Load(inifile);
            // セクション名は"Model****"
            string section = "Model" + deviceInfo.ModelId.ToString("X4", CultureInfo.InvariantCulture);
            int flagValue = ini.GetValueAsInt(section, DeployFlagKey, 1);
            // Only a flag that reads 1, including the default for a missing key, is changed to 0
            // and saved; after that, IsProjectDeployed returns true. Any other value leaves the
            // file untouched.
            if (flagValue == 1) {
                ini.SetValueAsInt(section, DeployFlagKey, 0);
                ini.Save(inifile);
            }
        }

        //前もって用意されたプロジェクトを読み込んで、ProjectsにInfoぶら下げるとこ
        private void LoadPrededinedProjects() {
            // デフォルトプロジェクトはファイルで持っていないため、必ず追加する
            projects.Add(ProjectInfo.CreateNullProject());
#pragma warning disable 0219, 0168
            // Predefined projects are kept only when IsActionValid is true. An error while listing
            // or reading the files ends the loop silently and keeps whatever was already added.
            try {
                foreach (string pgfName in System.IO.Directory.GetFiles(SpecialPath.AppInfoFolder, "*.plg")) {
                    ProjectInfo info = new ProjectInfo(pgfName, true);
                    if (info.IsActionValid) {
                        projects.Add(info);
                    }
                }
            } catch (System.Exception e) {
            }
        }
        //ユーザー設定を読み込んで、ProjectsにInfoぶら下げるとこ
        private void LoadCustomProjects() {
            string dir = CustomSettingDir;
            // A missing folder means no custom projects are loaded. These entries get no
            // IsActionValid check, and errors here are not caught.
            if (!System.IO.Directory.Exists(dir)) {
                return;
            }
            foreach (string pgfName in System.IO.Directory.GetFiles(dir, "*.plg")) {
                projects.Add(new ProjectInfo(pgfName, false));
            }
        }

        // 指定された UUID とマージしてプロジェクトを生成する
        internal ProjectInfo CreateProject(Guid projectId) {
            // For a known Uid, a saved file named after the project's Id is preferred. For
            // example, Id 701 gives 701.plg, which matches GetSaveFileName for three-digit Ids.
            // Otherwise a copy of the in-memory project is returned.
            ProjectInfo curInfo = projects.Find((ProjectInfo p) => p.Uid == projectId);
            if (curInfo != null) {
                string pgfPath = System.IO.Path.Combine(CustomSettingDir, curInfo.Id.ToString(CultureInfo.InvariantCulture) + ".plg");
                if (System.IO.File.Exists(pgfPath)) {
                    return new ProjectInfo(pgfPath, false);
                }
            }
            return new ProjectInfo(GetProjectInfo(projectId));
        }
        //一応プロジェクト新しく作る処理
        public ProjectInfo CreateProject() {
            return new ProjectInfo() { Id = FindEmptyId() };
        }

        public ProjectInfo CreateSimpleScanProjectInfo() {
            ProjectInfo pi = GetSimpleScanProjectInfo();
            // The first simple-scan project found is reused. A new one gets a free Id, is
            // configured for Device and is added through AddProject, which throws if that Id is
            // already present.
            if (pi == null) {
                pi = CreateProject();
                pi.IsSimpleScan = true;
                SimpleScanController.SetSimpleScanProjectParam(pi, Device);
                AddProject(pi);
            }
            return pi;
        }

        public ProjectInfo GetSimpleScanProjectInfo() {
            foreach (ProjectInfo pi in this.projects) {
                if (pi.IsSimpleScan) {
                    return pi;
                }
            }
            return null;
        }

        public void DeleteSimpleScanProjectInfo() {
            // Matches are collected first because removing from the list while foreach walks it
            // would throw InvalidOperationException.
            List<ProjectInfo> deleteList = new List<ProjectInfo>();
            foreach (ProjectInfo pi in this.projects) {
                if (pi.IsSimpleScan) {
                    deleteList.Add(pi);
                }
            }
            foreach (ProjectInfo pi in deleteList) {
                DeleteProject(pi);
            }
        }

        //空いているIDを探して返す　ProjectIdStartからProjectIdEndの手前まで
        private int FindEmptyId() {
            // Example: with Ids 700, 701 and 703 in use, the scan returns 702. When all 100 Ids in
            // the range are taken, it returns 0.
            Dictionary<int, int> usedIds = new Dictionary<int, int>();
            foreach (ProjectInfo pinfo in projects) {
                usedIds[pinfo.Id] = 0;
            }
            for (int i = ProjectIdStart; i < ProjectIdEnd; i++) {
                if (!usedIds.ContainsKey(i))
                    return i;
            }
            return 0;
        }

        //ProjectのRUN処理
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public async Task<ProjectResultCode> RunProject(JobContext context){
            //ライセンスが有効でないプロジェクトははじかれる　ProjectResultCode.ErrorNoActiveLicnse

            if (!DocumentCaptureCore.Utility.CheckJobLicenseStatus(context.Device, context.Project))
            {
                // A project whose license check fails returns ErrorNoActiveLicnse without running.
                return ProjectResultCode.ErrorNoActiveLicnse;
            }

            return await JobRunnerImpl.RunProject(context, null, ((ProjectInfoBase)context.Project).ProjectFile);
        }

        //プロジェクトをDUPLICATE
        public ProjectInfo DuplicateProject(ProjectInfo pi) {
            // The copy gets a fresh Id from FindEmptyId but is not added to the list here.
            return new ProjectInfo(pi) { Id = FindEmptyId() };
        }

        //プロジェクトのお掃除
        public void DeleteProject(ProjectInfo pi) {
            projects.Remove(pi);
        }

        //プロジェクトの切り替え
        public void ReplaceProject(ProjectInfo oldProject, ProjectInfo newProject) {
            // Projects are matched by Id, not by reference. The new project takes the old slot, so
            // list order is kept; with no match it is appended.
            int oldIndex = projects.FindIndex((ProjectInfo pi) => pi.Id == oldProject.Id);

            if (oldIndex >= 0) {
                projects.RemoveAt(oldIndex);
                projects.Insert(oldIndex, newProject);
            } else {
                projects.Add(newProject);
            }
        }

        //プロジェクトの情報を取り出す
        internal ProjectInfo GetProjectInfo(Guid projectId) {
            return projects.Find((ProjectInfo p) => p.Uid == projectId);
        }

        internal ProjectInfo GetProjectInfo(int projectNumber) {
            return projects.Find((ProjectInfo p) => p.Id == projectNumber);
        }

        internal void Save(ProjectInfo projectInfo) {
            projectInfo.Save(GetSaveFileName(projectInfo));
        }

        // プロジェクトファイルをセーブするファイル名を作る
        private string GetSaveFileName(ProjectInfo projectInfo) {
            // The Id is padded to three digits, so Id 5 gives 005.plg and Id 702 gives 702.plg.
            return System.IO.Path.Combine(this.CustomSettingDir, projectInfo.Id.ToString("D3", CultureInfo.InvariantCulture) + ".plg");
        }

        //プロジェクトの追加をマッハでやりたい時に使う
        internal void AddProject(ProjectInfo pi) {
            // Ids must stay unique in the list. A project whose Id is already present throws
            // InvalidOperationException instead of being added.
            if (projects.FindIndex((a) => a.Id == pi.Id) < 0) {
                projects.Add(pi);
            } else {
                throw new System.InvalidOperationException();
            }
        }
    }
}
