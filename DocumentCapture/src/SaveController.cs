using DocumentCapture.V3.StorageModel;
using DocumentCaptureCore;
using Mivolix.Action;
using Mivolix.Imaging.IO;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace DocumentCapture
{
    /// <summary>
    /// Names and writes the pages of an image database as files through the core's
    /// FileEncodeManager, and reports progress: PrefilterProgressChanged while the save setting's
    /// separation filters run, SaveProgressChanged while the files are written.
    /// </summary>
    public class SaveController
    {
        /// <summary>
        /// The folder of a result file below the save folder (as the core's job runner records it).
        /// </summary>
        private const string DirectoryKey = "RelativeDir";

        private readonly SaveSetting saveSetting;
        private readonly Window owner;
        private readonly bool applyFilters;
        private IStorageDirectory savedDirectory;

        public event ProgressChangedEventHandler PrefilterProgressChanged;
        public event ProgressChangedEventHandler SaveProgressChanged;

        /// <param name="saveSetting">Format, folder, naming and separation of the files.</param>
        /// <param name="owner">Owner of the file-name confirmation window.</param>
        /// <param name="applyFilters">Whether Prepare applies the save setting's page modifiers and
        /// separation filters to the database (a save outside a job: simple scan, loaded files).</param>
        public SaveController(SaveSetting saveSetting, Window owner, bool applyFilters)
        {
            this.saveSetting = saveSetting;
            this.owner = owner;
            this.applyFilters = applyFilters;
        }

        /// <summary>
        /// Gets the database ready to be saved with the setting: applies the page modifiers and runs
        /// the separation filters, where the controller was made to do so.
        /// </summary>
        public void Prepare(IImageDatabase database)
        {
            if (!applyFilters)
            {
                return;
            }
            ImageDatabaseModifier.ApplyModifier(database, saveSetting);
            if (saveSetting.JobSeparationSettings.UseJobSeparation)
            {
                var filterManager = new JobSeparationFilterManager(database, saveSetting);
                filterManager.ProgressChanged += (o, e) => PrefilterProgressChanged?.Invoke(o, e);
                if (filterManager.ProcessFilter() != ProcessResult.OK)
                {
                    throw new OperationCanceledException();
                }
            }
        }

        /// <summary>
        /// Saves the database; the encoder a job context calls, after the job runner has applied
        /// the save setting's modifiers and separation filters.
        /// </summary>
        public async Task<FilesDatabase> DoSave(IImageDatabase database, object[] args)
        {
            return await SaveFiles(database);
        }

        /// <summary>
        /// Prepares and saves the database for sending: the saved files for an action.
        /// </summary>
        /// <param name="promptFileName">Whether a name that is taken is asked about
        /// (FileNameConfirmationWindow); otherwise a counter is added to it.</param>
        public async Task<IEnumerable<IFileInfo>> DoBatchSave(IImageDatabase database, bool promptFileName)
        {
            Prepare(database);
            var filesDb = await SaveFiles(database, promptFileName ? (FileNameRequiredDelegate)DoFileNamePrompt : AddCounterToTakenName);
            return filesDb.Files;
        }

        /// <summary>
        /// Names and writes every page of the database.
        /// </summary>
        public Task<FilesDatabase> SaveFiles(IImageDatabase database)
        {
            return SaveFiles(database, DoFileNamePrompt);
        }

        private async Task<FilesDatabase> SaveFiles(IImageDatabase database, FileNameRequiredDelegate fileNameRequired)
        {
            var encodeManager = new FileEncodeManager();
            for (int i = 0; i < database.ItemCount; i++)
            {
                encodeManager.AddSourceFile(database.GetImageFile(i));
            }
            encodeManager.ProgressChanged += OnSaveProgressChanged;
            await Task.Run(() => encodeManager.Save(saveSetting, fileNameRequired));
            return CreateFilesDatabase(encodeManager.ResultFiles, encodeManager.Annotations);
        }

        /// <summary>
        /// Names the files as a save would, without writing them: the folders and files the pages
        /// would go to, for the user to look over, rename and rearrange (ScanPreviewWindow's file
        /// tree) before SaveWithVirtualDirecotry writes them.
        /// </summary>
        public async Task<IStorageDirectory> CreateVirtualSaveResult(SaveSetting setting, IImageDatabase database)
        {
            var encodeManager = new FileEncodeManager();
            for (int i = 0; i < database.ItemCount; i++)
            {
                encodeManager.AddSourceFile(database.GetImageFile(i));
            }
            var directory = new DcpImageStorageDirectory(setting.GetSaveFolder(), !setting.IsMultiPageFormat);
            encodeManager.FileSystem = new VirtualFileSystem(directory);
            encodeManager.EncoderFactoryMethod = () => new VirtualEncoder(setting, directory);
            await Task.Run(() => encodeManager.Save(setting, DoFileNamePrompt));
            return directory;
        }

        /// <summary>
        /// Writes the files of a tree CreateVirtualSaveResult made, under the names and in the
        /// folders the user left them, each with its pages in their order.
        /// </summary>
        public async Task<FilesDatabase> SaveWithVirtualDirecotry(IImageDatabase database, IStorageDirectory directory)
        {
            savedDirectory = directory;
            var encodeManager = new FileEncodeManager();
            var files = new List<IStorageFile>();
            CollectFiles(directory, files);
            var sources = new List<IImageFile>();
            var fileNames = new List<string>();
            int done = 0;
            await Task.Run(() =>
            {
                foreach (var file in files)
                {
                    var pages = file.Pages.OfType<DcpImagePage>().ToList();
                    if (pages.Count == 0)
                    {
                        continue;
                    }
                    var encoder = encodeManager.CreateEncoder(saveSetting);
                    foreach (var page in pages)
                    {
                        encoder.AddFile(page.ImageFile);
                    }
                    string folder = Path.GetDirectoryName(file.FullPath);
                    Directory.CreateDirectory(folder);
                    int before = encodeManager.ResultFiles.Count();
                    encoder.Save(new FixedFileName(Path.Combine(folder, file.FileName)), encodeManager);
                    var written = encodeManager.ResultFiles.Skip(before).ToList();
                    for (int j = 0; j < pages.Count; j++)
                    {
                        sources.Add(pages[j].ImageFile);
                        fileNames.Add(written.Count > 0 ? written[Math.Min(j, written.Count - 1)] : null);
                    }
                    done++;
                    OnSaveProgressChanged(this, new ProgressChangedEventArgs(done * 100 / files.Count, null));
                }
            });
            return CreateFilesDatabase(encodeManager.ResultFiles, AnnotationGenerator.CreateAnnotationList(saveSetting, sources, fileNames));
        }

        /// <summary>
        /// Ends a save made through the file tree: the tree's temporary files are removed and the
        /// end of the save is reported.
        /// </summary>
        public void CompleteTask(IImageDatabase database, FilesDatabase filesDb)
        {
            (savedDirectory as IDisposable)?.Dispose();
            savedDirectory = null;
            OnSaveProgressChanged(this, new ProgressChangedEventArgs(100, filesDb));
        }

        private static void CollectFiles(IStorageDirectory directory, List<IStorageFile> files)
        {
            files.AddRange(directory.Files);
            foreach (var child in directory.Directories)
            {
                CollectFiles(child, files);
            }
        }

        private FilesDatabase CreateFilesDatabase(IEnumerable<string> resultFiles, PageAnnotationList annotations)
        {
            var targets = new List<TargetFileInfo>();
            string baseFolder = saveSetting.GetSaveFolder();
            foreach (var file in resultFiles)
            {
                var target = new TargetFileInfo(file);
                string saveDir = Path.GetDirectoryName(file);
                if (saveDir.Length > baseFolder.Length && saveDir.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                {
                    target.SetProperty(DirectoryKey, saveDir.Substring(baseFolder.Length).TrimStart(Path.DirectorySeparatorChar));
                }
                targets.Add(target);
            }
            return new FilesDatabase(targets, annotations);
        }

        private void OnSaveProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            SaveProgressChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Where the setting leaves a taken name to the user, asks with FileNameConfirmationWindow
        /// (the job context's prompt).
        /// </summary>
        private FileNameCreationMode DoFileNamePrompt(FileNameCreationMode defaultFileNameCreationMode)
        {
            return new ApplicationUtility.DummyProgressCallback(owner).DoFileNamePrompt(defaultFileNameCreationMode);
        }

        private static FileNameCreationMode AddCounterToTakenName(FileNameCreationMode defaultFileNameCreationMode)
        {
            return defaultFileNameCreationMode == FileNameCreationMode.None
                ? FileNameCreationMode.Counter : defaultFileNameCreationMode;
        }

        /// <summary>
        /// The one name (without extension, which the encoder adds) a file of the tree is written under.
        /// </summary>
        private sealed class FixedFileName : IFileNameGenerator
        {
            private readonly string fileName;

            public FixedFileName(string fileName)
            {
                this.fileName = fileName;
            }

            public string CreateFileName(int pageIndex)
            {
                return fileName;
            }
        }
    }
}
