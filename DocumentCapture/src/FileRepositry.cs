/*
 * Holds a copied list of file entries and, when marked temporary, deletes those files from disk on
 * Dispose; callers read them through Files and Count.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DocumentCapture
{
    class FileRepositry : IDisposable
    {
        List<Mivolix.Action.IFileInfo> _files;
        private bool isTemporary;

        public FileRepositry(IEnumerable<Mivolix.Action.IFileInfo> files, bool isTempFile)
        {
            // A null sequence gives an empty list, and the entries are copied, so later changes to
            // the source are not seen here.
            _files = new List<Mivolix.Action.IFileInfo>(files ?? new Mivolix.Action.IFileInfo[0]);
            this.isTemporary = isTempFile;
        }

        public FileRepositry()
        {
            _files = new List<Mivolix.Action.IFileInfo>();
        }
        public void Dispose()
        {
            foreach (var f in _files)
            {
                try
                {
                    // A repository that is not temporary leaves its files alone; a failed delete
                    // is ignored so the remaining files are still tried.
                    if (this.isTemporary && File.Exists(f.FileName))
                    {
                        File.Delete(f.FileName);
                    }
                }
                catch { }
            }
        }

        public IEnumerable<Mivolix.Action.IFileInfo> Files
        {
            get
            {
                foreach (var f in _files)
                {
                    yield return f;
                }
            }
        }

        public int Count => _files.Count;
    }
}
