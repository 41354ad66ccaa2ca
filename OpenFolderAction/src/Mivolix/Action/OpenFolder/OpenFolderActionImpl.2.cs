/*
 * Copies a queued list of files into a target folder, optionally connecting to a network share
 * with stored credentials first and opening the folder afterwards. DoAction drives the run: it
 * calls ConnectToTarget, creates a local target, calls CopyFile per file while raising
 * ProgressChanged, checks the flag set by Cancel, calls OpenTargetFolder, and releases any
 * connection it made. Settings round-trip as XML through WriteXml and ReadXml, with the password
 * passed through FileProtection on write. The export-protection members inspect, encrypt or
 * decrypt a saved settings file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Mivolix.Action.OpenFolder
{
    [XmlRoot("OpenFolderAction")]
    public partial class OpenFolderActionImpl : IXmlSerializable, IAction, IExportProtectionInfoProvider
    {
        /// <summary>
        /// Reset at the start of DoAction and read only after each copy, so the file in progress
        /// always finishes before the loop stops.
        /// </summary>
        private bool cancelled;

        /// <summary>
        /// True only when AddConnection2 returned 0; it decides whether the finally block cancels
        /// the connection.
        /// </summary>
        private bool connected;

        /// <summary>
        /// Filled by AddFile; nothing here removes entries, so repeated DoAction calls copy the
        /// same files again.
        /// </summary>
        private readonly List<IFileInfo> files = new List<IFileInfo>();

        /// <summary>
        /// Each new instance gets a fresh Id, which ReadXml may replace; empty credentials make
        /// ConnectToTarget skip the connection.
        /// </summary>
        public OpenFolderActionImpl()
        {
            Id = Guid.NewGuid();
            Password = string.Empty;
            UserName = string.Empty;
        }

        public event ProgressChangedEventHandler ProgressChanged;

        public string UserName { get; set; }

        public string Password { get; set; }

        public bool OpenFolder { get; set; }

        public string TargetFolder { get; set; }

        public bool OverwriteFile { get; set; }

        public bool IsExport { get; set; }

        public Guid Id { get; set; }

        public string Name { get; set; }

        public Guid TypeId
        {
            get { return new Guid(StringTable.cc(-1826436715)); }
        }

        private void ConnectToTarget()
        {
            if (string.IsNullOrEmpty(UserName))
            {
                return;
            }
            // A null password is passed as an empty string.
            string password = string.IsNullOrEmpty(Password) ? string.Empty : Password;
            NetworkResource resource = default(NetworkResource);
            resource.RemoteName = TargetFolder;
            resource.LocalName = string.Empty;
            // Type 1 requests a disk resource, and an empty LocalName connects without mapping a
            // drive letter.
            resource.Type = 1;
            resource.Provider = string.Empty;
            int result = NetworkConnection.AddConnection2(ref resource, password, UserName, 0);
            // A failed connection does not throw; later file access into an inaccessible share
            // surfaces as an IOException or UnauthorizedAccessException in DoAction.
            connected = result == 0;
        }

        private string FormatErrorMessage(Exception exception)
        {
            return ErrorMessages.DisplayError() + Environment.NewLine + exception.Message;
        }

        private void CopyFile(IFileInfo fileInfo)
        {
            // Default destination is the target root; for example, FileName C:\a\b.txt with
            // TargetFolder D:\out gives D:\out\b.txt.
            string destination = Path.Combine(TargetFolder, Path.GetFileName(fileInfo.FileName));
            try
            {
                // With a per-file subfolder x, the same file goes to D:\out\x\b.txt, and the
                // subfolder is created first if missing.
                string subFolder = (string)fileInfo.GetProperty(StringTable.cc(-1826436767));
                if (!string.IsNullOrEmpty(subFolder))
                {
                    subFolder = Path.Combine(TargetFolder, subFolder);
                    if (!Directory.Exists(subFolder))
                    {
                        Directory.CreateDirectory(subFolder);
                    }
                    destination = Path.Combine(subFolder, Path.GetFileName(fileInfo.FileName));
                }
            }
            catch (Exception)
            {
            }
            // With OverwriteFile false, an existing destination makes File.Copy throw IOException,
            // which DoAction wraps.
            File.Copy(fileInfo.FileName, destination, OverwriteFile);
        }

        public void AddFile(IFileInfo fileInfo)
        {
            files.Add(fileInfo);
        }

        public void DoAction()
        {
            // An empty queue returns before any connection is attempted.
            if (files.Count == 0)
            {
                return;
            }
            cancelled = false;
            connected = false;
            ConnectToTarget();
            if (string.IsNullOrEmpty(TargetFolder))
            {
                return;
            }
            try
            {
                int index = 0;
                Uri targetUri = new Uri(TargetFolder);
                // UNC targets are left for the share to provide; only a local target folder is
                // created here.
                if (!targetUri.IsUnc && !Directory.Exists(TargetFolder))
                {
                    Directory.CreateDirectory(TargetFolder);
                }
                foreach (IFileInfo fileInfo in files)
                {
                    CopyFile(fileInfo);
                    // Copying the delegate to a local keeps the null check and the call on the
                    // same list of subscribers.
                    ProgressChangedEventHandler handler = ProgressChanged;
                    if (handler != null)
                    {
                        // Multiplying before the integer division keeps early steps above zero;
                        // with 3 files this reports 33, 66 and 100.
                        int percentage = (index + 1) * 100 / files.Count;
                        handler(this, new ProgressChangedEventArgs(percentage, Path.GetFileName(fileInfo.FileName)));
                    }
                    index++;
                    // A cancelled run still falls through to OpenTargetFolder.
                    if (cancelled)
                    {
                        break;
                    }
                }
                OpenTargetFolder();
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new ActionException(FormatErrorMessage(ex), ex);
            }
            catch (NotSupportedException ex)
            {
                throw new ActionException(FormatErrorMessage(ex), ex);
            }
            catch (IOException ex)
            {
                throw new ActionException(FormatErrorMessage(ex), ex);
            }
            finally
            {
                if (connected)
                {
                    // Flags 0 and force false ask Windows to release the connection without
                    // forcing open files closed.
                    NetworkConnection.CancelConnection2(TargetFolder, 0, false);
                }
            }
        }

        private void OpenTargetFolder()
        {
            string folder = TargetFolder;
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.GetDirectoryName(files[0].FileName);
            }
            if (OpenFolder)
            {
                // Starting a folder path opens it through the shell; the using only disposes the
                // returned Process handle.
                using (Process.Start(folder))
                {
                }
            }
        }

        public void Save(string fileName)
        {
            // Because the class implements IXmlSerializable, the serializer writes the XmlRoot
            // element and delegates its contents to WriteXml.
            XmlSerializer serializer = new XmlSerializer(typeof(OpenFolderActionImpl));
            using (StreamWriter writer = new StreamWriter(fileName))
            {
                serializer.Serialize(writer, this);
            }
        }

        public void SetParameter(string name, object value)
        {
            // Every call throws; this action takes no parameters.
            throw new NotSupportedException();
        }

        public bool Cancel()
        {
            cancelled = true;
            // Always returns true; the stop takes effect after the current file.
            return cancelled;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            ReadContext context = new ReadContext();
            context.Owner = this;
            context.Reader = reader;
            Dictionary<string, ElementReader> readers = new Dictionary<string, ElementReader>();
            // Set before reading so that content without a version element keeps this default.
            context.FormatVersion = new Version(StringTable.cc(-1826436973));
            readers.Add(StringTable.cc(-1826436833), new ElementReader(context.ReadHeader));
            readers.Add(StringTable.cc(-1826436963), new ElementReader(context.ReadFormatVersion));
            readers.Add(StringTable.cc(-1826436981), new ElementReader(context.ReadName));
            readers.Add(StringTable.cc(-1826436940), new ElementReader(context.ReadId));
            readers.Add(StringTable.cc(-1826436929), new ElementReader(context.ReadTargetFolder));
            readers.Add(StringTable.cc(-1826436912), new ElementReader(context.ReadOpenFolder));
            readers.Add(StringTable.cc(-1826436663), new ElementReader(context.ReadPassword));
            readers.Add(StringTable.cc(-1826436925), new ElementReader(context.ReadUserName));
            readers.Add(StringTable.cc(-1826436880), new ElementReader(context.ReadOverwriteFile));
            // Each child element whose name matches a key runs its bound reader, which fills Owner
            // through the shared context.
            XmlHelper.ReadXml(context.Reader, readers, StringTable.cc(-1826436656));
        }

        public void WriteXml(XmlWriter writer)
        {
            // A null writer writes nothing.
            if (writer == null)
            {
                return;
            }
            writer.WriteElementString(StringTable.cc(-1826436963), StringTable.cc(-1826436830));
            writer.WriteElementString(StringTable.cc(-1826436981), Name);
            writer.WriteElementString(StringTable.cc(-1826436929), TargetFolder);
            writer.WriteElementString(StringTable.cc(-1826436925), UserName);
            // The password is stored only in protected form, with null written as an empty
            // protected string.
            writer.WriteElementString(StringTable.cc(-1826436663), FileProtection.Protect(Password ?? string.Empty));
            writer.WriteElementString(StringTable.cc(-1826436940), Id.ToString(StringTable.cc(-1826436892)));
            // TypeId and IsExport are not written, so they do not survive a Save and load.
            XmlHelper.WriteElementString(writer, StringTable.cc(-1826436912), OpenFolder);
            XmlHelper.WriteElementString(writer, StringTable.cc(-1826436880), OverwriteFile);
        }

        public bool HasExportProtectionRequiredInfo(string path)
        {
            XmlDocument document = new XmlDocument();
            // Clearing the resolver stops the load from fetching external DTDs or entities.
            document.XmlResolver = null;
            document.Load(path);
            foreach (XmlNode node in document[StringTable.cc(-1826436656)])
            {
                // Matches the element name WriteXml uses for the protected password; an empty
                // element counts as no protected data.
                if (node.Name == StringTable.cc(-1826436663) && !string.IsNullOrEmpty(node.InnerText))
                {
                    return true;
                }
            }
            return false;
        }

        public bool EncryptForImport(string file)
        {
            // Always reports success; failures from FileProtection propagate as exceptions.
            FileProtection.ProtectFile(file);
            return true;
        }

        public bool DecryptForExport(string file)
        {
            // Always reports success; failures from FileProtection propagate as exceptions.
            FileProtection.UnprotectFile(file);
            return true;
        }

        private sealed partial class ReadContext
        {
            /// <summary>
            /// Owner, Reader and FormatVersion are shared by all element readers that ReadXml binds
            /// to one context.
            /// </summary>
            public OpenFolderActionImpl Owner;

            public XmlReader Reader;

            public Version FormatVersion;
        }
    }
}
