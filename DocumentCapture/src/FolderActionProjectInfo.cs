/*
 * Holds one folder-monitoring project, built in one of three ways. The default constructor gives
 * an ActionOnly type, the copy constructor copies another project, and the file constructor parses
 * a .plg file read as an INI document. A static null project (Id 0, empty Uid, ScanOnly) serves as
 * the "take no action" entry. DeleteProjectFile removes the project file, the caption file and the
 * caption's folder when it is empty.
 */
using System;
using System.Windows.Controls;
using System.IO;
using System.Windows;

namespace DocumentCapture
{
    /// <summary>
    ///  フォルダ監視で使用するプロジェクト設定を管理するクラス
    /// </summary>
    class FolderActionProjectInfo : ProjectInfoBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FolderActionProjectInfo()
        {
            this.ProjectTypeMask = (int)ProjectType.ActionOnly;
        }

        /// <summary>
        /// コピーコンストラクタ
        /// </summary>
        public FolderActionProjectInfo(FolderActionProjectInfo pi) : base(pi)
        {
        }

        public FolderActionProjectInfo(string fileName)
        {
            //ファイル名を取得しておきます。
            this.ProjectFile = fileName;

            //Iniファイル読み込み
            var item = new IniDocument();
            item.Load(fileName);

            //プロジェクトIDを決定する
            this.Id = item.GetValueAsInt("Launch", "ProjectID", 0);
            // A missing ProjectUid gets a new random Guid on every load, so it differs between
            // loads. A malformed value throws FormatException.
            this.Uid = new Guid(item.GetValueAsString("Launch", "ProjectUid", Guid.NewGuid().ToString()));

            //アクションを決定する。
            this.Action = new ActionProject();
            this.Action.Id = item.GetValueAsInt("Launch", "ActionID", 0);
            // Missing ExtActionUid or ExtActionTypeId leave Guid.Empty.
            this.Action.Uid = new Guid(item.GetValueAsString("Event_Launch_Win", "ExtActionUid", Guid.Empty.ToString()));
            this.Action.TypeId = new Guid(item.GetValueAsString("Event_Launch_Win", "ExtActionTypeId", Guid.Empty.ToString()));

            // ProjectType is parsed as hexadecimal, and Convert.ToInt32 with base 16 accepts the
            // 0x prefix. For example, "0x3" gives 3 and a missing key gives 0.
            this.ProjectTypeMask = Convert.ToInt32(item.GetValueAsString("Launch", "ProjectType", "0x0").Trim(), 16);

            //プロジェクトの名前を取得する
            this.LoadCaptionString(fileName);
        }

        /// <summary>
        /// プロジェクト用のファイル群を削除する
        /// </summary>
        public void DeleteProjectFile()
        {
            //エラー処理としては何もしない。
            if (string.IsNullOrEmpty(this.ProjectFile)) return;
            // File.Delete does not throw for a missing file. Only IOException is swallowed, so
            // others such as UnauthorizedAccessException reach the caller.
            try
            {
                File.Delete(this.ProjectFile);
                // Directory.Delete is not recursive and throws IOException on a non-empty folder.
                // That exception is caught, so a shared folder survives.
                File.Delete(this.CaptionFileName);
                //キャプションファイルをフォルダに入れていた時にはフォルダを消します。
                Directory.Delete(Path.GetDirectoryName(this.CaptionFileName));
            }
            catch (IOException)
            {
                // ファイルの削除を失敗しても通らない
            }
        }

        /// <summary>
        /// Nullプロジェクトの生成
        /// </summary>
        /// <returns></returns>
        internal static FolderActionProjectInfo CreateNullProject()
        {
            // Id 0 and Guid.Empty mark the entry that stands for taking no action. LoadProjects
            // always adds it first.
            return new FolderActionProjectInfo()
            {
                Name = Properties.Resources.Label_TakeNoAction,
                Id = 0,  //vb6の時と同じ
                Uid = Guid.Empty,  //vb6の時と同じ
                ProjectTypeMask = (int)ProjectType.ScanOnly
            };
        }
    }
}
