/*
 * Copies a queue of image files into a target folder, can open that folder in the shell
 * afterwards, and saves or loads its own settings as XML. Callers queue files with AddFile and
 * then call DoAction. DoAction connects to a remote share when a user name is set and creates a
 * missing local folder. It then copies each file, reports progress after each copy and stops early
 * once Cancel has set a flag. A connection made here is dropped in a finally block only if adding
 * it succeeded. WriteXml and ReadXml use the same string-table element names, so a written action
 * can be read back.
 */
using Mivolix.Document.ImageCapture;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Mivolix.Action.OpenFolder
{
    /// <summary>
    ///  This action copies images to a target folder
    /// </summary>
    [System.Xml.Serialization.XmlRoot("OpenFolderAction")]
    public class OpenFolderActionImpl : IXmlSerializable, IAction
    {
        /// <summary>
        /// Public constructor
        /// </summary>
        public OpenFolderActionImpl()
        {
            Id = Guid.NewGuid();
            Password = string.Empty;
            UserName = string.Empty;
        }

        /// <summary>
        /// Gets or sets user name
        /// </summary>
        public string UserName
        {
            get
            {
                return m_userName;
            }

            set
            {
                m_userName = value;
            }
        }

        /// <summary>
        /// Gets or sets password
        /// </summary>
        public string Password
        {
            get
            {
                return m_password;
            }

            set
            {
                m_password = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether open folder.
        /// </summary>
        public bool OpenFolder
        {
            get
            {
                return m_openFolder;
            }

            set
            {
                m_openFolder = value;
            }
        }

        /// <summary>
        /// Gets or sets target folder
        /// </summary>
        public string TargetFolder
        {
            get
            {
                return m_targetFolder;
            }

            set
            {
                m_targetFolder = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether overwrite file
        /// </summary>
        public bool OverwriteFile
        {
            get
            {
                return m_overwriteFile;
            }

            set
            {
                m_overwriteFile = value;
            }
        }

        /// <summary>
        /// Runs only when a user name is set. It registers a connection to TargetFolder with
        /// WNetAddConnection2 using these credentials and no local drive name. Type 1 is the disk
        /// resource type in the Windows networking API.
        /// </summary>
        private void AddConnection()
        {
            if (!string.IsNullOrEmpty(UserName))
            {
                string password = string.Empty;

                // A null Password and an empty one both reach the native call as an empty string.
                if (string.IsNullOrEmpty(Password))
                {
                    password = string.Empty;
                }
                else
                {
                    password = Password;
                }

                NetResource netResource = default(NetResource);
                netResource.RemoteName = TargetFolder;
                netResource.LocalName = string.Empty;
                netResource.Type = 1;
                netResource.Provider = string.Empty;

                int rVal = NetworkNative.WNetAddConnection2(
                    ref netResource,
                    password,
                    UserName,
                    0);

                // WNetAddConnection2 returns 0 on success, so any error code leaves the flag false
                // and DoAction will not try to cancel a connection it never made.
                m_newConnection = rVal == 0 ? true : false;
            }
        }

        /// <summary>
        /// The shared display-error text comes first, then the exception message on its own line.
        /// </summary>
        private string OnException(Exception e)
        {
            return ErrorMessages.DisplayError() + Environment.NewLine + e.Message;
        }

        /// <summary>
        /// Add file to this action
        /// </summary>
        /// <param name="fileInfo">extend data from image</param>
        public void AddFile(IFileInfo fileInfo)
        {
            m_fileInfoList.Add(fileInfo);
        }

        /// <summary>
        /// Execute action: copy the files to the target folder and open it.
        /// </summary>
        public void DoAction()
        {
            // With nothing queued, DoAction returns at once: it makes no connection, creates no
            // folder and opens nothing.
            if (m_fileInfoList.Count == 0)
            {
                return;
            }

            // These flags are reset on each run, so a Cancel or a connection from an earlier run
            // does not carry over.
            m_cancel = false;
            m_newConnection = false;

            // Connect to remote path
            AddConnection();

            // With an empty TargetFolder, nothing is copied or opened, although AddConnection has
            // already run.
            if (!string.IsNullOrEmpty(TargetFolder))
            {
                try
                {
                    int index = 0;

                    // Create the folder for a local path
                    Uri info = new Uri(TargetFolder);
                    // UNC paths skip folder creation because the share must already exist.
                    // Directory.CreateDirectory also creates any missing parent folders.
                    if (!info.IsUnc && !Directory.Exists(TargetFolder))
                    {
                        Directory.CreateDirectory(TargetFolder);
                    }

                    foreach (var fileInfo in m_fileInfoList)
                    {
                        SaveImage(fileInfo);

                        if (ProgressChanged != null)
                        {
                            // Integer percentage of the files done so far. With 4 files, after the
                            // second copy index is 1, so (2*100)/4 = 50. After the last file it is
                            // always n*100/n = 100.
                            int ratio = ((index + 1) * 100) / m_fileInfoList.Count;
                            ProgressChanged(this, new ProgressChangedEventArgs(ratio, Path.GetFileName(fileInfo.FileName)));
                        }

                        index++;

                        // The flag is checked only after the current file has been copied and
                        // reported. After a cancel the loop still falls through to
                        // OpenTargetFolder.
                        if (m_cancel)
                        {
                            break;
                        }
                    }

                    OpenTargetFolder();
                }
                catch (UnauthorizedAccessException error)
                {
                    // Only these three I/O-related exception types are wrapped in ActionException
                    // with the combined message; any other exception propagates unchanged.
                    throw new ActionException(OnException(error), error);
                }
                catch (NotSupportedException error)
                {
                    throw new ActionException(OnException(error), error);
                }
                catch (IOException error)
                {
                    throw new ActionException(OnException(error), error);
                }
                finally
                {
                    // Runs after success, cancel or exception alike. It cancels only a connection
                    // this run added, without forcing it closed.
                    if (m_newConnection)
                    {
                        NetworkNative.WNetCancelConnection2(TargetFolder, 0, false);
                    }
                }
            }
        }

        /// <summary>
        /// By default the file goes straight into TargetFolder. If the file's folder property holds
        /// a relative path, the file goes into that subfolder instead. For example, TargetFolder
        /// C:\Out, file D:\img\a.jpg and folder property Job\Set1 give C:\Out\Job\Set1\a.jpg.
        /// </summary>
        private void SaveImage(IFileInfo fileInfo)
        {
            string targetFile = string.Empty;
            targetFile = Path.Combine(TargetFolder, Path.GetFileName(fileInfo.FileName));

            // If reading the property, casting it or creating the subfolder throws, targetFile
            // keeps the root-folder path and the copy still goes ahead.
            try
            {
                // FolderName property includes the sub-folders that must be created below the Root Destination Folder.
                string folderPath = (string)fileInfo.GetProperty(StringTable.GetString(671681210));
                if (!string.IsNullOrEmpty(folderPath))
                {
                    // Create the subfolder under Root Path
                    folderPath = Path.Combine(TargetFolder, folderPath);
                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }

                    targetFile = Path.Combine(folderPath, Path.GetFileName(fileInfo.FileName));
                }
            }
            catch (Exception)
            {
            }

            // If the target exists and OverwriteFile is false, File.Copy throws IOException.
            // DoAction wraps that in ActionException and stops copying the remaining files.
            File.Copy(fileInfo.FileName, targetFile, OverwriteFile);
        }

        /// <summary>
        /// With an empty TargetFolder, this falls back to the directory of the first queued file,
        /// so at least one file must be queued. Process.Start hands the folder path to the shell,
        /// and the returned Process is disposed at once without waiting.
        /// </summary>
        private void OpenTargetFolder()
        {
            string targetFolder = TargetFolder;
            if (string.IsNullOrEmpty(targetFolder))
            {
                targetFolder = Path.GetDirectoryName(m_fileInfoList[0].FileName);
            }

            if (OpenFolder)
            {
                using (Process.Start(targetFolder))
                {
                }
            }
        }

        /// <summary>
        /// Gets or sets id to identify this action
        /// </summary>
        public Guid Id
        {
            get
            {
                return m_id;
            }

            set
            {
                m_id = value;
            }
        }

        /// <summary>
        /// Gets or sets name of this action
        /// </summary>
        public string Name
        {
            get
            {
                return m_name;
            }

            set
            {
                m_name = value;
            }
        }

        /// <summary>
        /// Save this action to a file.
        /// </summary>
        /// <param name="fileName">a file name</param>
        public void Save(string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(OpenFolderActionImpl));
            using (StreamWriter writer = new StreamWriter(fileName))
            {
                serializer.Serialize(writer, this);
            }
        }

        /// <summary>
        /// Set parameter by name
        /// </summary>
        /// <param name="name">parameter name</param>
        /// <param name="value">parameter value</param>
        public void SetParameter(string name, object value)
        {
            // Every call throws; settings can be changed only through the properties or ReadXml.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets type id
        /// </summary>
        public Guid TypeId
        {
            // A new Guid is parsed from the string table on every get.
            get { return new Guid(StringTable.GetString(671681232)); }
        }

        /// <summary>
        /// Cancel this action
        /// </summary>
        /// <returns>true for Cancel successful</returns>
        public bool Cancel()
        {
            // Cancel only sets a flag that DoAction reads between files, so it always returns true
            // and takes effect after the file being copied.
            m_cancel = true;
            return m_cancel;
        }

        /// <summary>
        /// Implementation of ProgressChangedEventHandler.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// Return null since we don't modify schema here.
        /// </summary>
        /// <returns>XML Schema for current format</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Read XML to get parameters for this action.
        /// </summary>
        /// <param name="reader">xml reader to read parameters</param>
        public void ReadXml(XmlReader reader)
        {
            // These locals are captured by the lambdas below; despite the m_ prefix they are not
            // fields.
            XmlReader m_xmlReader = reader;
            Version m_version;
            OpenFolderActionImpl m_action = this;

            // This dictionary maps each element name to the handler that reads its text into the
            // matching property. It is passed, together with the reader and one more string-table
            // name, to XmlHelper.ReadXml.
            Dictionary<string, ElementHandler> readers
                    = new Dictionary<string, ElementHandler>();

            m_version = new Version(StringTable.GetString(671681108));

            readers.Add(StringTable.GetString(671681118), () =>
            {
                // A type-id that differs from the value WriteXml writes raises a plain Exception,
                // so settings for another kind of action are not loaded into this one.
                if (new Guid(m_xmlReader.ReadString()) != new Guid(StringTable.GetString(671681253)))
                {
                    throw new Exception(ErrorMessages.ActionIDException());
                }
            });

            readers.Add(StringTable.GetString(671681100), () => m_action.Name = m_xmlReader.ReadString());
            readers.Add(StringTable.GetString(671681144), () => m_action.TargetFolder = m_xmlReader.ReadString());
            readers.Add(StringTable.GetString(671681035), () => m_action.UserName = m_xmlReader.ReadString());
            readers.Add(StringTable.GetString(671681028), () => m_action.Password = m_xmlReader.ReadString());
            // new Guid here and bool.Parse below throw FormatException on malformed element text.
            readers.Add(StringTable.GetString(671681143), () => m_action.Id = new Guid(m_xmlReader.ReadString()));
            readers.Add(StringTable.GetString(671681131), () => m_action.OpenFolder = bool.Parse(m_xmlReader.ReadString()));
            readers.Add(StringTable.GetString(671681082), () => m_action.OverwriteFile = bool.Parse(m_xmlReader.ReadString()));

            XmlHelper.ReadXml(m_xmlReader, readers, StringTable.GetString(671681494));
        }

        /// <summary>
        /// Write parameters to XML.
        /// </summary>
        /// <param name="writer">xml writer to write parameters.</param>
        public void WriteXml(XmlWriter writer)
        {
            // A null writer makes this a no-op, so nothing is written.
            if (writer == null)
            {
                return;
            }

            // These element names are the same keys ReadXml registers. The first element holds the
            // type-id value that ReadXml checks.
            writer.WriteElementString(StringTable.GetString(671681118), StringTable.GetString(671681253));
            writer.WriteElementString(StringTable.GetString(671681100), Name);
            writer.WriteElementString(StringTable.GetString(671681144), TargetFolder);
            writer.WriteElementString(StringTable.GetString(671681035), UserName);
            // Password goes through the optional-element helper with a further string-table value,
            // unlike the plain elements around it.
            XmlWriteHelper.WriteOptionalElementString(writer, StringTable.GetString(671681028), Password, StringTable.GetString(671681256));
            // Id is formatted with a format string from the string table, and ReadXml parses it
            // back with new Guid.
            writer.WriteElementString(StringTable.GetString(671681143), Id.ToString(StringTable.GetString(671681485)));
            XmlHelper.WriteElementString(writer, StringTable.GetString(671681131), OpenFolder);
            XmlHelper.WriteElementString(writer, StringTable.GetString(671681082), OverwriteFile);
        }

        /// <summary>
        /// AddFile fills this list, and DoAction and OpenTargetFolder read it; nothing in this
        /// class removes entries.
        /// </summary>
        private List<IFileInfo> m_fileInfoList = new List<IFileInfo>();
        private bool m_cancel;
        /// <summary>
        /// This is true only while a connection added by the current DoAction call needs
        /// cancelling.
        /// </summary>
        private bool m_newConnection;
        private string m_userName;
        private string m_password;
        private bool m_openFolder;
        private string m_targetFolder;
        private bool m_overwriteFile;
        private Guid m_id;
        private string m_name;
    }
}
