/*
 * Keeps the in-memory list of folder-monitoring action projects and an ActionStore loaded when the
 * manager is built. LoadProjects fills the list with the null project plus one project per .plg
 * file, then sorts by Id. CreateNewProject and DuplicateProject allocate an unused Id in 700–799
 * and append the project. Delete and ClearProjects change only the list, not files on disk.
 * LoadProjects appends without clearing, so ClearProjects has to run before a reload or every
 * project appears twice.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace DocumentCapture
{
    /// <summary>
    /// Action管理、フォルダ監視のプロジェクトを一元管理するためのクラスです
    /// </summary>
    class FolderActionManager
    {
        /// <summary>
        /// アクション用プロジェクトのリスト
        /// </summary>
        private List<FolderActionProjectInfo> projects = new List<FolderActionProjectInfo>();

        /// <summary>
        /// プロジェクトを列挙する列挙子
        /// </summary>
        public IEnumerable<FolderActionProjectInfo> Projects
        {
            get
            {
                // Yields lazily from the live list. Adding or deleting a project while a caller is
                // still enumerating makes List<T>'s enumerator throw InvalidOperationException.
                foreach (var pj in this.projects)
                {
                    yield return pj;
                }
            }
        }

        /// <summary>
        /// ActionのXMLを扱うストア
        /// </summary>        
        public ActionStore ActionDataStore { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FolderActionManager()
        {
            // Gets every .adi file in the extensions folder. Directory.GetFiles throws if that
            // folder does not exist.
            this.ActionDataStore = new ActionStore(Directory.GetFiles(SpecialPath.ActionExtensionsDir, "*.adi"), 0);
            this.ActionDataStore.Location = SpecialPath.MonitorFolderActionDir;
            this.ActionDataStore.Load();

        }

        /// <summary>
        /// 新規のプロジェクトを作成
        /// </summary>
        /// <returns>作成された新規プロジェクト</returns>
        public FolderActionProjectInfo CreateNewProject()
        {
            var newProject = new FolderActionProjectInfo();
            // The Id is allocated before the project is added, so the new project is not counted
            // as taking one.
            newProject.Id = this.AllocateId();
            this.AddProject(newProject);
            return newProject;
        }

        /// <summary>
        /// プロジェクトを削除
        /// </summary>
        /// <param name="pi">削除するプロジェクト</param>
        public void Delete(FolderActionProjectInfo pi)
        {
            // Removes by equality and only from the list. It does nothing if the project is
            // absent. Use DeleteProjectFile to remove files.
            this.projects.Remove(pi);
        }

        /// <summary>
        /// プロジェクトを複製する
        /// </summary>
        /// <param name="pi">複製するプロジェクト</param>
        /// <returns>複製されたプロジェクト</returns>
        public FolderActionProjectInfo DuplicateProject(FolderActionProjectInfo pi)
        {
            var newProject = new FolderActionProjectInfo(pi);
            // The copy takes every setting from pi through the base copy constructor, then gets a
            // fresh Id so it does not share pi's.
            newProject.Id = this.AllocateId();
            this.AddProject(newProject);
            return newProject;
        }

        /// <summary>
        /// プロジェクトのIDを割り当てます
        /// </summary>
        /// <returns>割り当てたプロジェクトのID</returns>
        private int AllocateId()
        {
            // Returns the lowest free Id from 700 to 799. For example, with projects 0, 700 and
            // 701 it returns 702.
            for (int searchId = 700; searchId < 800; ++searchId)
            {
                if (this.projects.FindIndex(project => project.Id == searchId) < 0)
                {
                    return searchId;
                }
            }

            // When all 100 Ids are in use, 700 is returned anyway, so two projects share it and
            // GetProject finds only the first.
            return 700;
        }

        /// <summary>
        /// dirToSetting以下のプロジェクトファイルをセットする。
        /// </summary>
        /// <param name="dirToSetting">プロジェクトファイルを探すフォルダ</param>
        internal void LoadProjects(string dirToSetting)
        {
            // The search is not recursive. Per .NET's three-character extension rule, the pattern
            // also matches extensions that begin with plg, such as .plgx.
            string[] fileNames = Directory.GetFiles(dirToSetting, "*.plg");

            // NULLプロジェクトの登録
            this.AddProject(FolderActionProjectInfo.CreateNullProject());

            // ファイルごとにプロジェクトを生成して登録
            foreach (string fileName in fileNames)
            {
                // Each file is parsed by the file constructor. An exception from any file stops
                // the loop and leaves the list partly filled.
                this.AddProject(new FolderActionProjectInfo(fileName));
            }

            // IDで昇順に並び変え
            this.projects.Sort(
                (item0, item1) =>
                    {
                        // List.Sort is unstable, so equal Ids keep no set order. A file without
                        // ProjectID defaults to 0 and ties with the null project.
                        if (item0.Id == item1.Id )
                        {
                            return 0;
                        }

                        return item0.Id < item1.Id
                                   ? -1
                                   : 1;
                    });
        }
        
        /// <summary>
        /// Action用プロジェクトのリストをクリアする。
        /// </summary>
        internal void ClearProjects()
        {
            // Only the list is cleared. The ActionStore and the files stay as they are.
            this.projects.Clear();
        }

        /// <summary>
        /// プロジェクトを追加する。
        /// </summary>
        /// <param name="project">追加するプロジェクト</param>
        internal void AddProject(FolderActionProjectInfo project)
        {
            this.projects.Add(project);
        }

        /// <summary>
        /// 指定したIDのプロジェクトを取得する。
        /// </summary>
        /// <param name="projectId">ID指定</param>
        /// <returns>プロジェクト</returns>
        internal FolderActionProjectInfo GetProject(int projectId)
        {
            // Linear search that returns the first project with the Id, or null when none matches.
            foreach (var project in this.projects)
            {
                if (project.Id == projectId)
                {
                    return project;
                }
            }

            return null;
        }
    }
}
