/*
 * Holds the quick-scan panel state by wrapping a ScanSettingsControlViewModel that is rebuilt each
 * time DeviceInfo is set. Paper size reads and writes pass through to that inner model. A paper
 * size change is saved to the profile file and copied into the stored simple-scan project.
 * ApplySettingChange picks either one scan button or separate single/duplex buttons from the
 * device's document sources, then raises change events for every bound property. ShowScanSettings
 * opens the settings dialog on the same inner model and, on OK, records the chosen profile in the
 * device settings.
 */
using DocumentCapture.Properties;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace DocumentCapture
{
    public class SimpleScanControlViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stays null until DeviceInfo is first assigned. The tooltips and ApplySettingChange
        /// dereference it without checks, so DeviceInfo must be set first.
        /// </summary>
        public ScanSettingsControlViewModel scanSettingsControlViewModel;



        private DeviceInfo deviceInfo;
        public DeviceInfo DeviceInfo
        {
            get
            {
                return deviceInfo;
            }
            set
            {
                deviceInfo = value;

                //新しいインスタンスを生成したら、前のインスタンスのイベントハンドラを削除
                if (scanSettingsControlViewModel != null)
                {
                    // Unsubscribes from the old inner model so it stops forwarding its changes to
                    // this instance.
                    scanSettingsControlViewModel.PropertyChanged -= ScanSettingsControlViewModel_PropertyChanged;
                }

                scanSettingsControlViewModel = new ScanSettingsControlViewModel(deviceInfo, true);
                
                scanSettingsControlViewModel.PropertyChanged += ScanSettingsControlViewModel_PropertyChanged;

                ApplySettingChange();
            }
   
        }

        /// <summary>
        /// Paper size changes are copied into the saved simple-scan project, and available-size
        /// changes are re-raised under this model's name.
        /// </summary>
        private void ScanSettingsControlViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // 基準サイズ：先回の選択結果を保存
            if (e.PropertyName == (nameof(PaperSize)))
            {
                UpdateSimpleScanJob();
            }
            else if (e.PropertyName == (nameof(AvailablePaperSize)))
            {
                // プロパティが更新されたので変更を通知

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(AvailablePaperSize)));
                }
            }
        }

        public void ApplySettingChange()
        {
            // ドキュメントフィーダー有りかを調べる
            bool isSupport = false;

            // Only Feeder, AutomaticDocumentDuplexFeeder, ADFFrontAndBack and DuplexFeeder count.
            // A device offering only OneSidedAutomaticDocumentFeeder or ADFFront therefore gets
            // the single Scan button. The loop stops at the first match.
            foreach (EnumInfo info in this.scanSettingsControlViewModel.AvailableDocumentSource)
            {
                switch (info.Value)
                {
                    case (int)DocumentSource.Feeder:
                    case (int)DocumentSource.AutomaticDocumentDuplexFeeder:
                    case (int)DocumentSource.ADFFrontAndBack:
                    case (int)DocumentSource.DuplexFeeder:
                        isSupport = true;
                        break;
                }

                if (isSupport)
                {
                    break;
                }
            }

            // フラットベッドの場合は「スキャン」ボタンを表示
            // フラットベッドしかサポートしていないスキャナはDSプラスのサポート外だが 昔のソースに実装があったので一応入れておく
            // 基本的にはありえない
            if (scanSettingsControlViewModel.DocumentSource.Value == (int)DocumentSource.Flatbed ||
                isSupport == false)
            {
                IsShowDuplexSideScanButton = false;
                IsShowSingleSideScanButton = false;
                IsShowScanButton = true;
            }
            // フラットベット以外の場合、「片面」「両面」ボタンを表示
            else
            {
                IsShowDuplexSideScanButton = true;
                IsShowSingleSideScanButton = true;
                IsShowScanButton = false;
            }

            // The button flags are plain auto-properties that raise nothing themselves, so
            // bindings learn of the new values only through this call.
            propertyChange();
        }

        /// <summary>
        /// Raises events for every bound property at once, because they all read from an inner
        /// model that may just have been replaced.
        /// </summary>
        private void propertyChange()
        {
            // プロパティの更新を通知
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(PaperSize)));
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(AvailablePaperSize)));

                PropertyChanged(this, new PropertyChangedEventArgs(nameof(SupportCustomUI)));
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(IsShowSingleSideScanButton)));
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(IsShowDuplexSideScanButton)));
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(IsShowScanButton)));

                PropertyChanged(this, new PropertyChangedEventArgs(nameof(TooltipText_Orientation)));
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(TooltipText_ImageType)));
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(TooltipText_Resolution)));
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(TooltipText_ProfileName)));
            }
        }


        public EnumInfo PaperSize
        {
            get
            {
                if (scanSettingsControlViewModel != null)
                {
                    return scanSettingsControlViewModel.PaperSize;
                }

                // Returns the default EnumInfo when no inner model exists yet.
                return default(EnumInfo);
            }
            set
            {
                if (scanSettingsControlViewModel != null)
                {
                    // Only a different value is written and saved, so reapplying the same
                    // selection does not rewrite the profile file.
                    if (scanSettingsControlViewModel.PaperSize != value)
                    {
                        scanSettingsControlViewModel.PaperSize = value;
                        scanSettingsControlViewModel.SaveProfilesToFile();
                    }
                }
            }
        }

        public IReadOnlyList<EnumInfo> AvailablePaperSize
        {
            get
            {
                if (scanSettingsControlViewModel != null)
                {
                    return scanSettingsControlViewModel.AvailablePaperSize;
                }
                return null;
            }
            private set { }
        }



        public bool SupportCustomUI
        {
            get
            {
                // False when the device or its capability data is missing.
                return deviceInfo?.Capability?.SupportCustomUI == true;
            }
        }

        /// <summary>
        /// Both side buttons start visible until ApplySettingChange evaluates the device.
        /// </summary>
        public bool IsShowSingleSideScanButton { get; set; } = true;

        public bool IsShowDuplexSideScanButton { get; set; } = true;

        public bool IsShowScanButton { get; set; }

        public ScanSetting GetCurrentScanSetting()
        {
            return this.scanSettingsControlViewModel?.ScanSetting;
        }

        // 各コンボのツールチップ用のテキスト
        public string TooltipText_Orientation
        {
            get { return scanSettingsControlViewModel.ScanOrientation.Name; }
        }
        public string TooltipText_ImageType
        {
            get { return scanSettingsControlViewModel.ImageType.Name; }
        }
        public string TooltipText_Resolution
        {
            // Appends the resolution resource label to the numeric resolution.
            get { return this.scanSettingsControlViewModel.Resolution + Resources.DpiLabel_Text; }
        }
        public string TooltipText_ProfileName
        {
            get { return scanSettingsControlViewModel.SelectedProfile.Name; }

        }


        public void ShowScanSettings(Window parent)
        {
            // Pending edits on the inner model are written before the dialog opens on the same
            // instance, so the dialog sees the current values.
            Save();

            var scanSettingView = new ScanSettingsWindow(scanSettingsControlViewModel);
            scanSettingView.Owner = parent;
            try
            {
                if (scanSettingView.ShowDialog() == true)
                {
                    // The selected profile id is stored as a string in the device settings, which
                    // are then written to their XML file.
                    scanSettingsControlViewModel.DeviceInfo.DeviceStting.SelectedSimpleScanProfileId = scanSettingsControlViewModel.SelectedProfileId.ToString();
                    scanSettingsControlViewModel.DeviceInfo.DeviceStting.SaveToXmlFile();

                    ApplySettingChange();
                    UpdateSimpleScanJob();
                }
            }
            catch (Exception)
            {
            }

            // Runs whatever the dialog result and even after an exception, so a cancelled dialog
            // still refreshes the buttons and raises notifications.
            ApplySettingChange();
        }

        /// <summary>
        /// Loads the device's stored simple-scan project and replaces its profile with the current
        /// setting. Nothing is saved when the project or its profile is null.
        /// </summary>
        public void UpdateSimpleScanJob()
        {
            ProjectManager projectManager = new ProjectManager(this.scanSettingsControlViewModel.DeviceInfo);

            ProjectInfo projectInfo = projectManager.GetSimpleScanProjectInfo();

            if (projectInfo != null && projectInfo.ScanProfile != null)
            {
                projectInfo.ScanProfile = this.scanSettingsControlViewModel.ScanSetting;
                projectManager.Save(projectInfo);
            }
        }

        public void Save()
        {
            // Does nothing when no inner model exists.
            this.scanSettingsControlViewModel?.SaveProfilesToFile();
        }
    }
}
