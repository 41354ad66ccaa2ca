/*
 * Shows a dialog that lists connectors not yet installed, downloads the ones the user checks and
 * passes the downloaded installers to an elevated launcher. The window owns one
 * CentralizationWrapper and passes it to every view-model call. SetCallback first wires the
 * wrapper's progress events to the bound status and progress properties. Loading and the
 * progress-area OK button both run GetConnectors and then CheckVersion. The Download button runs
 * DownloadProduct, and the progress-area Cancel button stops the wrapper and sets IsCanceled,
 * which the awaiting download handler reads once DownloadProduct returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Mivolix.DocumentCaptureCore;

namespace DocumentCapture
{
    /// <summary>
    /// AddConnectorWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class AddConnectorWindow : Window
    {
        /// <summary>
        /// Set as DataContext in the constructor, so every binding in the window reads this one
        /// instance.
        /// </summary>
        private AddConnectorWindowViewModel viewModel = new AddConnectorWindowViewModel();
        private CentralizationWrapper wrapper;

        public AddConnectorWindow()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
            this.DataContext = this.viewModel;
            // 処理を行うライブラリのインスタンスを生成 
            this.wrapper = new CentralizationWrapper();
            // 処理を行うライブラリインスタンスによる進捗情報のコールバック関数を登録
            viewModel.SetCallback(this.wrapper);
        }

        // Loadedイベント (ロード時処理)
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // GetConnectors logs a DownloadLibException and returns an empty list, so a failed
                // lookup and an empty result both reach the throw below and show the same error
                // text.
                List<PrdSoftInfo> prdSoftInfos = await this.viewModel.GetConnectors(this.wrapper);
                if (prdSoftInfos?.Count > 0)
                {
                    await this.viewModel.CheckVersion(this.wrapper, prdSoftInfos);
                }
                else
                {
                    // Thrown only to jump into the catch, which shows the connector-list error
                    // message.
                    throw new Exception();
                }
            }
            catch
            {
                // The resource text holds a backslash followed by n where a line break belongs,
                // and it becomes a real line break here.
                this.LoadedMessage.Text = Properties.Resources.GetConnectorErrorMessage_NavigationText.Replace("\\n", Environment.NewLine);
            }
        }

        // OKCancel処理
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// ダウンロード&インストール 処理(非同期) 
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// </summary>
        private async void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // DownloadProduct first narrows SoftwareInfos to the checked entries, so the list
                // shown shrinks to them while the download runs.
                var appInfoList = await this.viewModel.DownloadProduct(this.wrapper);
                // IsCanceled is tested before the count because two cases set it: a cancel from
                // the progress area and an unexpected exception inside DownloadProduct. Both must
                // show the cancel text rather than the download error.
                if (this.viewModel.IsCanceled)
                {
                    throw new OperationCanceledException();
                } 
                else if (appInfoList.Count == 0)
                {
                    throw new Exception();
                }
                // インストーラ起動処理 
                var setupFilePathList = from list in appInfoList select list.InstallerPath;

                if (setupFilePathList.ToList().Count > 0)
                {
                    string paramStr = string.Empty;
                    foreach (string setup in setupFilePathList)
                    {
                        if (!string.IsNullOrEmpty(setup))
                        {
                            // Each non-empty path loses any quote marks and is wrapped in quotes
                            // with a trailing space, so a path with spaces stays one argument. For
                            // paths a.exe and b c.exe the arguments become "a.exe" "b c.exe"
                            // followed by a space.
                            paramStr = paramStr + "\"" + setup.Replace("\"", string.Empty) + "\" ";
                        }
                    }
                    // インストーラを起動
                    var psi = new ProcessStartInfo
                    {
                        FileName = Path.Combine(DocumentCaptureCore.Utility.GetApplicationPath(), "SetupLauncher.exe"),
                        Verb = "RunAs", // UAC昇格
                        UseShellExecute = true,
                        Arguments = paramStr
                    };
                    // The RunAs verb asks Windows for elevation and works only with
                    // UseShellExecute set to true. If the elevation prompt is refused, Start
                    // throws Win32Exception, and the catch below shows that exception's message.
                    var process = new Process() { StartInfo = psi };
                    process.Start();
                    
                    // In a right-to-left layout the message box also gets RtlReading, so its text
                    // reads right to left like the window.
                    if (this.FlowDirection == FlowDirection.RightToLeft)
                    {
                        MessageBox.Show(this, Properties.Resources.ADD_CONNECTOR_MESSAGE_EXIT_DCP.Replace("\\n", Environment.NewLine),
                                    Properties.Resources.String_AppName,
                                    MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, MessageBoxOptions.RtlReading);
                    }
                    else
                    {
                        MessageBox.Show(this, Properties.Resources.ADD_CONNECTOR_MESSAGE_EXIT_DCP.Replace("\\n", Environment.NewLine),
                            Properties.Resources.String_AppName,
                            MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                    }

                    // Records in the shared settings that an update install has been launched,
                    // before the dialog closes.
                    DocumentCaptureCore.AppGlobalSettings.Instance.IsResrvedUpdateInstall = true;

                    this.Close();
                }
                else
                {
                    throw new Exception();
                }
            }
            catch (OperationCanceledException)
            {
                // Reached for a user cancel and also after DownloadProduct caught an unexpected
                // exception, since both set IsCanceled.
                this.viewModel.StatusString = Properties.Resources.CancelDownload_NavigationText;
            }
            catch (System.ComponentModel.Win32Exception we)
            {
                this.viewModel.StatusString = we.Message;
            }
            catch (Exception)
            {
                this.viewModel.StatusString = Properties.Resources.DownloadErrorMessage_NavigationText.Replace("\\n", Environment.NewLine);
            }
            finally
            {
                this.viewModel.IsBusy = true;
                this.viewModel.IsDownloading = false;
                this.viewModel.IsShowProgressAreaButton = true;
                // The flag is reset after every attempt, so the next download starts without a
                // leftover cancel.
                this.viewModel.IsCanceled = false;
            }
        }

        // ProgressOK
        private async void ProgressOKButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reloads the connector list the same way Window_Loaded does, giving a fresh list
                // after a finished, failed or canceled download.
                List<PrdSoftInfo> prdSoftInfos = await this.viewModel.GetConnectors(this.wrapper);
                if (prdSoftInfos?.Count > 0)
                {
                    await this.viewModel.CheckVersion(this.wrapper, prdSoftInfos);
                }
                else
                {
                    throw new Exception();
                }
            }
            catch
            {
                this.LoadedMessage.Text = Properties.Resources.GetConnectorErrorMessage_NavigationText.Replace("\\n", Environment.NewLine);
            }
        }

        // ProgressCancel
        private void ProgressCancelButton_Click(object sender, RoutedEventArgs e)
        {
            // The wrapper is stopped first. The flag is then set so that DownloadButton_Click,
            // still awaiting DownloadProduct, takes the cancel branch when it resumes.
            this.wrapper.CancelDownload();

            this.viewModel.IsCanceled = true;
        }

        // Row内のチェックボックスをクリックした時 
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // データバインディングを3回呼び出し(Total Sizeラベル・Downloadボタン・選択数ラベル)
            this.TotalSizeTextBlock.GetBindingExpression(TextBlock.TextProperty).UpdateTarget();
            // TotalSize, IsEnableDownload and CheckedSoftwareCount are computed and raise
            // PropertyChanged only when SoftwareInfos is replaced, so toggling a row's check needs
            // these manual target refreshes.
            this.DownloadButton.GetBindingExpression(Button.IsEnabledProperty).UpdateTarget();
            this.CheckedCountLabel.GetBindingExpression(Button.ContentProperty).UpdateTarget();
        }
    }
}
