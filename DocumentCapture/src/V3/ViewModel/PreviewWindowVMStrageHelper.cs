/*
 * Moves pages to a new position relative to an anchor page, updating both the ImageDatabase order
 * and the DcpImageStorageDirectory tree. MovePages splits a batch into single moves and chains
 * each target onto the one placed just before it, so the batch keeps its order. In the tree, pages
 * inside multi-page files are moved between page lists, while other files are moved between
 * directories and renamed through the supplied delegate on a name clash. Moves that cross files or
 * directories end with DeleteEmpties, which prunes files with no pages and directories left with
 * nothing.
 */
using DocumentCapture.V3.StorageModel;
using System;
using System.IO;
using System.Linq;

namespace DocumentCapture.V3.ViewModel
{
    internal static class PreviewWindowVMStrageHelper
    {
        /// <summary>
        /// Called only when a file moved into another directory has the same FileName as a file
        /// already there; its return value becomes the moved file's new FileName.
        /// </summary>
        public delegate string CreateNewFileName(DcpImageStorageDirectory dir, DcpVirtualImageFile file);

        /// <summary>
        /// The database is reordered first, then the directory tree; a null imageDatabase or
        /// rootDir skips that side.
        /// </summary>
        internal static void MovePages(PageInfo toItem, PageInfo[] targetItems, Behaviors.InsertPos insertPos, DcpImageStorageDirectory rootDir, ImageDatabase imageDatabase, CreateNewFileName createNewFileName)
        {
            if (imageDatabase != null)
            {
                imageDatabase.MovePages(toItem, targetItems, insertPos);
            }
            if (rootDir != null)
            {
                rootDir.MovePages(toItem, targetItems, insertPos, createNewFileName);
            }
        }
        private static void MovePages(this ImageDatabase imageDatabase, PageInfo toItem, PageInfo[] targetItems, Behaviors.InsertPos insertPos)
        {
            // prev starts at the anchor and then follows the last placed target, so each target
            // lands next to the previous one.
            var prev = toItem;
            if (insertPos == Behaviors.InsertPos.Back)
            {
                foreach (var target in targetItems)
                {
                    if (imageDatabase != null)
                    {
                        imageDatabase.MovePages(prev, target, insertPos);
                    }
                    prev = target;
                }
            }
            else
            {
                // For Front the targets go in reverse: with anchor X and targets [A, B], B is put
                // before X, then A before B, giving A, B, X; Back gives X, A, B.
                foreach (var target in Enumerable.Reverse(targetItems))
                {
                    if (imageDatabase != null)
                    {
                        imageDatabase.MovePages(prev, target, insertPos);
                    }
                    prev = target;
                }
            }
        }
        private static void MovePages(this ImageDatabase imageDatabase, PageInfo toItem, PageInfo targetItem, Behaviors.InsertPos insertPos)
        {
            // A null anchor is looked up as Guid.Empty; Back inserts one slot past the anchor's
            // index, Front at the anchor's index.
            int index = imageDatabase.FindIndex(toItem?.ImageId ?? Guid.Empty);
            if (insertPos == Behaviors.InsertPos.Back)
            {
                imageDatabase.MoveImage(index + 1, targetItem.ImageId);
            }
            else if (insertPos == Behaviors.InsertPos.Front)
            {
                imageDatabase.MoveImage(index, targetItem.ImageId);
            }
        }

        private static void MovePages(this DcpImageStorageDirectory rootDir, PageInfo toItem, PageInfo[] targetItems, Behaviors.InsertPos insertPos, CreateNewFileName createNewFileName)
        {
            var prev = toItem;
            if (insertPos == Behaviors.InsertPos.Back)
            {
                foreach (var target in targetItems)
                {
                    if (rootDir != null)
                    {
                        rootDir.MovePages(prev, target, insertPos, createNewFileName);
                    }
                    prev = target;
                }
            }
            else
            {
                foreach (var target in Enumerable.Reverse(targetItems))
                {
                    if (rootDir != null)
                    {
                        rootDir.MovePages(prev, target, insertPos, createNewFileName);
                    }
                    prev = target;
                }
            }
        }
        /// <summary>
        /// The anchor and target are each looked up by ImageId in the tree; if either is missing,
        /// nothing changes.
        /// </summary>
        private static void MovePages(this DcpImageStorageDirectory rootDir, PageInfo toItem, PageInfo targetItem, Behaviors.InsertPos insertPos, CreateNewFileName createNewFileFullPath)
        {
            if (rootDir != null)
            {
                DcpVirtualImageFile toFile = rootDir.FindFile(toItem.ImageId);
                DcpVirtualImageFile targetFile = rootDir.FindFile(targetItem.ImageId);
                if (toFile != null && targetFile != null)
                {
                    if (toFile.IsMultiPageFormat)
                    {
                        // The page positions are found by matching each page's image id, and the
                        // target page is inserted next to the anchor before it is removed from its
                        // old place.
                        int toIndex = toFile.Pages.IndexOf(toFile.Pages.Where(p => ((DcpImagePage)p).ImageFile.GetImageId() == toItem.ImageId).FirstOrDefault());
                        int targetIndex = targetFile.Pages.IndexOf(targetFile.Pages.Where(p => ((DcpImagePage)p).ImageFile.GetImageId() == targetItem.ImageId).FirstOrDefault());
                        if (insertPos == Behaviors.InsertPos.Back)
                        {
                            toFile.Pages.Insert(toIndex + 1, targetFile.Pages[targetIndex]);
                        }
                        else if (insertPos == Behaviors.InsertPos.Front)
                        {
                            toFile.Pages.Insert(toIndex, targetFile.Pages[targetIndex]);
                        }
                        // In the same file, inserting before the old position shifts it by one:
                        // pages [A, B, C], anchor A, target C, Back inserts at 1 giving [A, C, B,
                        // C], so C's old copy is now at 3 and removing there leaves [A, C, B].
                        if (toFile == targetFile && toIndex < targetIndex)
                        {
                            targetIndex++;
                        }
                        targetFile.Pages.RemoveAt(targetIndex);
                        if (toFile != targetFile)
                        {
                            // Only a move between files can leave the source file with no pages,
                            // so pruning is done from the root only then.
                            rootDir.DeleteEmpties();
                        }
                    }
                    else
                    {
                        DcpImageStorageDirectory toDir = rootDir.FindDirectory(toFile);
                        DcpImageStorageDirectory targetDir = rootDir.FindDirectory(targetFile);
                        // Positions within each directory are found by FileName rather than by
                        // reference.
                        int toIndex = toDir.Files.IndexOf(toDir.Files.Where(f => f.FileName == toFile.FileName).FirstOrDefault());
                        int targetIndex = targetDir.Files.IndexOf(targetDir.Files.Where(f => f.FileName == targetFile.FileName).FirstOrDefault());
                        var targetFileItem = targetDir.Files[targetIndex] as DcpVirtualImageFile;
                        if (toDir != targetDir)
                        {
                            // ディレクトリが異なる場合、親ディレクトリと同名のファイル名が無いかチェック
                            targetFileItem.Parent = toDir;
                            if (toDir.Files.Where(f => f.FileName == targetFileItem.FileName).Any())
                            {
                                targetFileItem.FileName = createNewFileFullPath(toDir, targetFileItem);
                            }
                            targetFileItem.FullPath = Path.Combine(toDir.Path, targetFileItem.FileName);
                        }
                        if (insertPos == Behaviors.InsertPos.Back)
                        {
                            toDir.InsertFile(toIndex + 1, targetFileItem);
                        }
                        else if (insertPos == Behaviors.InsertPos.Front)
                        {
                            toDir.InsertFile(toIndex, targetFileItem);
                        }
                        // Same index shift as for pages: inserting ahead of the old position in
                        // the same directory moves the old entry one slot later.
                        if (toDir == targetDir && toIndex < targetIndex)
                        {
                            targetIndex++;
                        }
                        targetDir.RemoveFile(targetIndex);
                        if (toDir != targetDir)
                        {
                            rootDir.DeleteEmpties();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// A directory counts as empty only with no files and no subdirectories.
        /// </summary>
        internal static bool IsEmpty(this IStorageDirectory dir)
        {
            if (dir.Files.Count == 0 && dir.Directories.Count == 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// A file counts as empty when it has no pages.
        /// </summary>
        internal static bool IsEmpty(this IStorageFile file)
        {
            if (file.Pages.Count == 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Depth-first search by reference; returns the first directory whose Files holds the file,
        /// or null if none does.
        /// </summary>
        internal static IStorageDirectory FindDirectory(this IStorageDirectory parent, IStorageFile file)
        {
            if (parent.Files.Where(f => f == file).FirstOrDefault() != null)
            {
                return parent;
            }
            foreach (var dir in parent.Directories)
            {
                var found = dir.FindDirectory(file);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
        /// <summary>
        /// Depth-first search for the directory whose Directories holds dir by reference; null if
        /// none does.
        /// </summary>
        internal static IStorageDirectory FindParentDirectory(this IStorageDirectory parent, IStorageDirectory dir)
        {
            if (parent.Directories.Where(f => f == dir).FirstOrDefault() != null)
            {
                return parent;
            }
            foreach (DcpImageStorageDirectory child in parent.Directories)
            {
                var found = child.FindParentDirectory(dir);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns whether parent ends up empty, so a caller can remove a child directory that this
        /// call emptied.
        /// </summary>
        internal static bool DeleteEmpties(this IStorageDirectory parent)
        {
            // Both loops run backwards so RemoveAt does not shift the indices still to be visited.
            for (int i = parent.Files.Count - 1; i >= 0; i--)
            {
                var file = parent.Files[i];
                if (file.IsEmpty())
                {
                    var dir = parent.FindDirectory(file);
                    // Concrete types are removed through DeleteFile or DeleteDirectory; other
                    // types fall back to removing the list entry.
                    if (dir is DcpImageStorageDirectory d && file is DcpVirtualImageFile f)
                    {
                        d.DeleteFile(f);
                        continue;
                    }
                    dir?.Files.RemoveAt(i);
                }
            }
            for (int i = parent.Directories.Count - 1; i >= 0; i--)
            {
                var dir = parent.Directories[i];
                if (dir.DeleteEmpties())
                {
                    if (parent is DcpImageStorageDirectory d && dir is DcpImageStorageDirectory dd)
                    {
                        d.DeleteDirectory(dd);
                        continue;
                    }
                    parent.Directories.RemoveAt(i);
                }
            }
            return parent.IsEmpty();
        }
    }
}
