using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Mivolix.Action;

namespace Mivolix.DocumentCapture.Action
{
    /// <summary>
    /// Specifies what type of folder the SugarSync uses.
    /// </summary>
    public enum SugarSyncFolderType
    {
        /// <summary>
        /// MagicBriefcase
        /// </summary>
        MagicBriefcase = 0,

        /// <summary>
        /// WebArchive
        /// </summary>
        WebArchive = 1,
    }

    /// <summary>
    /// SugarSyncAction
    /// </summary>
    [XmlRoot("SugarSyncAction")]
    public class SugarSyncActionImpl : IAction, IXmlSerializable, IExportProtectionInfoProvider
    {
        /// <summary>
        /// Contains the files to be uploaded
        /// </summary>
        private List<IFileInfo> files = new List<IFileInfo>();
        /// <summary>
        /// If this value is true, upload of files is canceled.
        /// </summary>
        private bool isCancel;
        /// <summary>
        /// The folder type.
        /// </summary>
        private SugarSyncFolderType folderType;
        /// <summary>
        /// User account
        /// </summary>
        private string userName;
        /// <summary>
        /// Password
        /// </summary>
        private string password;
        /// <summary>
        /// True if files are overwritten.
        /// </summary>
        private bool overwriteFile;
        /// <summary>
        /// The folder to which files are uploaded
        /// </summary>
        private string folder;
        /// <summary>
        /// If this value is true, this action is a export, otherwise a send.
        /// </summary>
        private bool exportAction;
        /// <summary>
        /// The unique ID of the registration information.
        /// </summary>
        private Guid id;
        /// <summary>
        /// The name of the registration information.
        /// </summary>
        private string name;
        /// <summary>
        /// the authorization string of SugarSync.
        /// </summary>
        private string authorization = string.Empty;
        /// <summary>
        /// the response string of 'user'
        /// </summary>
        private string userInfo = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="SugarSyncActionImpl"/> class.
        /// </summary>
        public SugarSyncActionImpl()
        {
            // Every new instance gets a fresh ID. ReadXml replaces it with the ID that was saved.
            Id = Guid.NewGuid();
        }

        /// <summary>
        /// Gets or sets the type of the folder.
        /// </summary>
        /// <value>The type of the folder.</value>
        public SugarSyncFolderType FolderType
        {
            get { return folderType; }
            set { folderType = value; }
        }

        /// <summary>
        /// Gets or sets the user account.
        /// </summary>
        /// <value>The user account.</value>
        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [overwrite file].
        /// </summary>
        /// <value><c>true</c> if [overwrite file]; otherwise, <c>false</c>.</value>
        public bool OverwriteFile
        {
            get { return overwriteFile; }
            set { overwriteFile = value; }
        }

        /// <summary>
        /// Gets or sets the folder.
        /// </summary>
        /// <value>The folder.</value>
        public string Folder
        {
            get { return folder; }
            set { folder = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [export action].
        /// </summary>
        /// <value><c>true</c> if [export action]; otherwise, <c>false</c>.</value>
        public bool IsExport
        {
            get { return exportAction; }
            set { exportAction = value; }
        }

        /// <summary>
        /// Adds the file.
        /// </summary>
        /// <param name="fileInfo">The file info.</param>
        public void AddFile(IFileInfo fileInfo)
        {
            this.files.Add(fileInfo);
        }

        /// <summary>
        /// Cancels this instance.
        /// </summary>
        /// <returns>The result of cancel, return true when cancel succeed, otherwise false.</returns>
        public bool Cancel()
        {
            this.isCancel = true;
            return true;
        }

        /// <summary>
        /// Does the action.
        /// </summary>
        /// <exception cref="ActionException">
        /// Failed to login SugarSync
        /// or
        /// The same file exists.
        /// </exception>
        public void DoAction()
        {
            // The cancel flag is reset so that a Cancel from a previous run does not stop this
            // one.
            this.isCancel = false;

            try
            {
                // The token from any earlier run is cleared so that every run logs in afresh.
                this.authorization = string.Empty;

                // Log in to SugarSync.
                try
                {
                    this.LoginSugarSync();
                }
                catch
                {
                    // Any failure during login, whatever its cause, is reported with the login
                    // error message.
                    throw new ActionException(SugarSyncAction.Properties.Resources.Message_LoginError);
                }

                // The user document is kept in userInfo. GetFolder(string) reads the base folder
                // URIs from it.
                this.userInfo = this.GetCurrentUserInfo();
                string result = string.Empty;

                // Get the base folder of the selected type.
                if (this.FolderType == SugarSyncFolderType.MagicBriefcase)
                {
                    result = this.GetFolder("magicBriefcase");
                }
                else
                {
                    result = this.GetFolder("webArchive");
                }

                string destinationFolder = result;

                // Get the folder to which the file is uploaded.
                if (this.Folder == null)
                {
                    this.Folder = string.Empty;
                }

                string folder = this.Folder.Trim();
                if (!String.IsNullOrEmpty(folder))
                {
                    result = this.GetSubFolder(result, folder);
                }

                destinationFolder = result;

                int uploadedFiles = 0;

                // Upload the file.
                foreach (var file in this.files)
                {
                    if (this.isCancel)
                    {
                        break;
                    }

                    // Each file starts from the chosen destination folder, so one file's relative
                    // path does not affect the next file.
                    result = destinationFolder;

                    // Get the folder to which the file must be uploaded.
                    try
                    {
                        object fileMetadata = file.GetProperty(FileInfoPropertyNames.SugarSync.RelativePath);
                        if (fileMetadata != null)
                        {
                            string relativePath = (string)fileMetadata;
                            if (!String.IsNullOrEmpty(relativePath))
                            {
                                result = this.GetSubFolder(destinationFolder, relativePath);
                            }
                        }
                    }
                    catch
                    {
                        // ignore
                    }

                    // If the same file exists and the overwrite flag is false, an exception will be thrown.
                    if (!this.OverwriteFile)
                    {
                        // The existence check runs per file. When it throws, files uploaded
                        // earlier in the loop stay on the server.
                        if (this.CheckFileExists(result, Path.GetFileName(file.FileName)))
                        {
                            throw new ActionException(SugarSyncAction.Properties.Resources.Message_Error_Overwrite);
                        }
                    }

                    // Upload the file.
                    this.UploadFile(result, file.FileName);
                    uploadedFiles++;

                    if (ProgressChanged != null)
                    {
                        // Progress is a whole-number percentage of files finished, truncated by
                        // integer division. For example, 3 of 8 files gives 300 / 8 = 37.
                        // files.Count cannot be zero here because the loop body only runs when
                        // there is a file.
                        ProgressChanged(this, new ProgressChangedEventArgs(uploadedFiles * 100 / files.Count, null));
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception, including ActionException, is rewrapped as an ActionException
                // carrying only the original message.
                throw new ActionException(ex.Message);
            }
        }

        /// <summary>
        /// Gets the sub folder.
        /// </summary>
        /// <param name="parentFolder">The parent folder.</param>
        /// <param name="subFolderPath">The sub folder path.</param>
        /// <returns></returns>
        private string GetSubFolder(string parentFolder, string subFolderPath)
        {
            // Both '/' and '\' separate levels. For example, "a\b" becomes ["a", "b"]. An empty
            // path gives [""], which the empty-segment check below returns on.
            String[] folders = subFolderPath.Split('/', '\\');

            if (folders.Length != 0)
            {
                // An empty first segment ends the walk and returns the folder reached so far. The
                // trailing "/" added when rebuilding the rest of the path relies on this to stop
                // the recursion.
                if (String.IsNullOrEmpty(folders[0]))
                {
                    return parentFolder;
                }

                // Each level is looked up by display name and created only when missing. Running
                // the same path again therefore reuses the folders already made instead of adding
                // duplicates.
                if (!this.CheckFolderExists(parentFolder, folders[0]))
                {
                    parentFolder = this.CreateFolder(parentFolder, folders[0]);
                }
                else
                {
                    parentFolder = this.GetFolder(parentFolder, folders[0]);
                }

                if (folders.Length > 1)
                {
                    subFolderPath = string.Empty;

                    // The remaining segments are rejoined with '/' and walked one level at a time.
                    // For example, "a/b/c" walks "a", then "b/c/", then "c/", then "", and ends in
                    // folder c.
                    for (int i = 1; i < folders.Length; i++)
                    {
                        subFolderPath += folders[i];
                        subFolderPath += "/";
                    }

                    return GetSubFolder(parentFolder, subFolderPath);
                }
            }

            return parentFolder;
        }

        /// <summary>
        /// Gets a unique ID for registration information.
        /// </summary>
        /// <value>A unique ID for registration information.</value>
        public Guid Id
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }

        /// <summary>
        /// Gets or sets a short character string of the registration information.
        /// </summary>
        /// <value>A short character string of registration information.</value>
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// Occurs when [progress changed].
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// Saves the specified configuration file name.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        public void Save(string fileName)
        {
            // Serialize to XmlFile.
            XmlSerializer xs = new XmlSerializer(typeof(SugarSyncActionImpl));
            using (StreamWriter sw = new StreamWriter(fileName))
            {
                xs.Serialize(sw, this);
            }
        }

        /// <summary>
        /// Sets a parameter.
        /// </summary>
        /// <param name="name">name</param>
        /// <param name="value">value</param>
        public void SetParameter(string name, object value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets action type ID.
        /// </summary>
        /// <value>The type id.</value>
        public Guid TypeId
        {
            // A constant, so every instance reports the same type ID.
            get { return new Guid("C7531DE3-D5E3-4B72-9924-12DCF65C0FC5"); }
        }

        /// <summary>
        /// Upload the file.
        /// </summary>
        /// <param name="folderUri">name of SugarSync folder.</param>
        /// <param name="fileName">full path of uploaded file.</param>
        private void UploadFile(string folderUri, string fileName)
        {
            string fileUri;

            string dispFileName = Path.GetFileName(fileName);

            // Get the URI of uploaded files.
            fileUri = this.GetFileUri(folderUri, dispFileName);

            bool retry = true;
            // Zero means the first attempt sends the whole file. After an IOException or
            // WebException, the loop asks the server how many bytes it already holds and continues
            // from there.
            int startRange = 0;

            // An existing file of the same name is reused as the upload target. This is the path
            // taken when overwriting is allowed. Otherwise a new file entry is created in the
            // folder.
            if (string.IsNullOrEmpty(fileUri))
            {
                fileUri = this.CreateFile(ref folderUri, fileName);
            }

            string upLoadUri = this.GetUploadUri(fileUri);

            try
            {
                // resumable upload loop
                while (retry)
                {
                    bool resumeUpload = false;

                    try
                    {
                        this.UploadMetadata(upLoadUri, fileName, startRange);
                        retry = false;
                    }
                    catch (System.IO.IOException)
                    {
                        resumeUpload = true;
                    }
                    catch (System.Net.WebException)
                    {
                        resumeUpload = true;
                    }

                    // On cancel the file entry is deleted, including a pre-existing entry that was
                    // reused for overwriting. Files finished earlier in the run are kept.
                    if (this.isCancel)
                    {
                        // delete the uploaded file.
                        this.DeleteFile(fileUri);
                        break;
                    }

                    if (resumeUpload)
                    {
                        // get how much has been uploaded
                        startRange = this.GetStartRange(upLoadUri);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Deletes the file.
        /// </summary>
        /// <param name="fileUri">The file URI.</param>
        private void DeleteFile(string fileUri)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this.GetFileUri(fileUri));
            request.Method = "DELETE";
            request.Headers.Add("Authorization", this.authorization);

            using (WebResponse httpResponse = request.GetResponse())
            {
                StreamReader sr = new System.IO.StreamReader(httpResponse.GetResponseStream());
                try
                {
                }
                finally
                {
                    sr.Dispose();
                }
            }
        }

        /// <summary>
        /// Gets the size of the uploaded file.
        /// </summary>
        /// <param name="upload">The upload.</param>
        /// <returns>The size of the uploaded file, or 0 if unknown</returns>
        private int GetStartRange(string upload)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this.GetFileUri(upload));
            request.Method = "GET";
            request.Headers.Add("Authorization", this.authorization);

            using (WebResponse httpResponse = request.GetResponse())
            {
                StreamReader streamReader = new System.IO.StreamReader(httpResponse.GetResponseStream());
                try
                {
                    string sContent = streamReader.ReadToEnd();

                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(sContent);

                    // The first "size" element is parsed as an int. A value outside the int range
                    // makes int.Parse throw.
                    return int.Parse(xmlDoc.GetElementsByTagName("size")[0].InnerText);
                }
                finally
                {
                    streamReader.Dispose();
                }
            }
        }

        /// <summary>
        /// Gets the URI of uploaded file.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>The URI of uploaded file, or String.Empty if file could not be found</returns>
        private string GetUploadUri(string file)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this.GetFileUri(file));
            request.Method = "GET";
            request.Headers.Add("Authorization", this.authorization);

            WebResponse httpResponse;
            string responseXML = string.Empty;

            httpResponse = request.GetResponse();

            using (httpResponse)
            {
                using (System.IO.StreamReader sr = new System.IO.StreamReader(httpResponse.GetResponseStream()))
                {
                    responseXML = sr.ReadToEnd();
                }
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(responseXML);

            foreach (XmlNode node in xmlDoc.GetElementsByTagName("fileData"))
            {
                if (node is System.Xml.XmlElement)
                {
                    {
                        HttpWebRequest httpRequest2 = (HttpWebRequest)WebRequest.Create(((System.Xml.XmlElement)node).InnerText);
                        httpRequest2.Method = "POST";
                        httpRequest2.Headers.Add("Authorization", this.authorization);

                        using (WebResponse response2 = httpRequest2.GetResponse())
                        {
                            // The address to upload data to is taken from the Location header of
                            // the POST to the first fileData element. If no fileData element is
                            // found, an empty string is returned.
                            return response2.Headers["Location"];
                        }
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the file URI.
        /// </summary>
        /// <param name="folder">The folder URI.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>The File URI, or String.Empty if file could not be found</returns>
        private string GetFileUri(string folder, string fileName)
        {
            bool bLoop = true;
            int startIndex = 0;

            WebResponse httpResponse;

            // Get all files.
            while (bLoop)
            {
                // Listings are fetched in pages of 500. startIndex is advanced before the request
                // is sent, so the next page starts at 500, 1000, and so on. Paging continues only
                // while the server marks hasMore as true.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this.GetFileUri(folder) + "contents?max=500&start=" + startIndex.ToString(CultureInfo.InvariantCulture) + "&type=file");
                request.Method = "GET";
                request.Headers.Add("Authorization", this.authorization);

                bLoop = false;
                startIndex += 500;

                httpResponse = request.GetResponse();

                using (httpResponse)
                {
                    using (StreamReader sr = new System.IO.StreamReader(httpResponse.GetResponseStream()))
                    {
                        string responseXml = sr.ReadToEnd();
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(responseXml);

                        // Check to see if there are any more create next results page URI.
                        XmlNodeList listLink = xmlDoc.GetElementsByTagName("collectionContents");
                        if (listLink.Count > 0)
                        {
                            // hasMore is compared case-insensitively. A missing collectionContents
                            // element leaves bLoop false, so only one page is read.
                            bLoop = string.Compare("true", ((XmlElement)listLink[0]).GetAttribute("hasMore"), StringComparison.OrdinalIgnoreCase) == 0;
                        }

                        // Check for existing files.
                        foreach (XmlNode fileNode in xmlDoc.GetElementsByTagName("file"))
                        {
                            if (fileNode.NodeType == System.Xml.XmlNodeType.Element)
                            {
                                System.Xml.XmlElement fileElem = (System.Xml.XmlElement)fileNode;
                                XmlNodeList displayName = fileElem.GetElementsByTagName("displayName");
                                if (displayName.Count > 0)
                                {
                                    string sName = ((XmlElement)displayName[0]).InnerText.Trim();
                                    // Names match case-insensitively after trimming. The first
                                    // match wins, and its "ref" value is the file URI.
                                    if (string.Compare(fileName, sName, StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        XmlNodeList fileRef = fileElem.GetElementsByTagName("ref");
                                        if (fileRef.Count > 0)
                                        {
                                            return fileRef[0].InnerText;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Gets the folder URI.
        /// </summary>
        /// <param name="folder">The folder URI.</param>
        /// <param name="sFolderName">Name of the folder.</param>
        /// <returns>The folder URI, or String.Empty if folder could not be found</returns>
        private string GetFolder(string folder, string sFolderName)
        {
            bool bLoop = true;
            int startIndex = 0;

            WebResponse httpResponse;
            while (bLoop)
            {
                // GetFileUri is idempotent, so normalizing the folder again on each page leaves it
                // unchanged after the first pass.
                folder = this.GetFileUri(folder);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(folder + "contents?max=500&start=" + startIndex.ToString(CultureInfo.InvariantCulture) + "&type=folder");
                bLoop = false;
                request.Method = "GET";
                request.Headers.Add("Authorization", this.authorization);
                startIndex += 500;

                httpResponse = request.GetResponse();

                using (httpResponse)
                {
                    using (StreamReader sr = new System.IO.StreamReader(httpResponse.GetResponseStream()))
                    {
                        string responseXml = sr.ReadToEnd();
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(responseXml);

                        // Check to see if there are any more create next results page URI.
                        XmlNodeList xl = xmlDoc.GetElementsByTagName("collectionContents");
                        if (xl.Count > 0)
                        {
                            bLoop = string.Compare("true", ((XmlElement)xl[0]).GetAttribute("hasMore"), StringComparison.OrdinalIgnoreCase) == 0;
                        }

                        // Check for existing folders.
                        foreach (XmlNode node in xmlDoc.GetElementsByTagName("collection"))
                        {
                            if (node.NodeType == System.Xml.XmlNodeType.Element)
                            {
                                System.Xml.XmlElement elem = (System.Xml.XmlElement)node;
                                if (elem.GetAttribute("type") == "folder")
                                {
                                    XmlNodeList displayName = elem.GetElementsByTagName("displayName");
                                    if (displayName.Count > 0)
                                    {
                                        string sName = ((XmlElement)displayName[0]).InnerText.Trim();
                                        // Folder names match case-insensitively. Only collection
                                        // elements whose type attribute is "folder" are
                                        // considered.
                                        if (string.Compare(sFolderName, sName, StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            XmlNodeList xh = elem.GetElementsByTagName("ref");
                                            if (xh.Count > 0)
                                            {
                                                return xh[0].InnerText;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Creates the file.
        /// </summary>
        /// <param name="folder">The folder to be created.</param>
        /// <param name="fileName">full path of uploaded file.</param>
        /// <returns>The file URI.</returns>
        private String CreateFile(ref string folder, string fileName)
        {
            folder = this.GetFileUri(folder);
            string file = Path.GetFileName(fileName);

            // Determined content-type.
            HttpWebRequest createFileRequest = (HttpWebRequest)WebRequest.Create(folder);
            string sContentType = this.GetContentType(Path.GetExtension(fileName));

            createFileRequest.Method = "POST";
            createFileRequest.Headers.Add("Authorization", this.authorization);
            using (Stream stream = createFileRequest.GetRequestStream())
            {
                // The name and media type are escaped so that characters such as '<' or '&' cannot
                // break the request XML.
                string requestXml = "<file><displayName>" + SecurityElement.Escape(file) + "</displayName><mediaType>" + SecurityElement.Escape(sContentType) + "</mediaType></file>";
                byte[] bytes = Encoding.UTF8.GetBytes(requestXml);
                stream.Write(bytes, 0, bytes.Length);
                stream.Close();

                using (WebResponse webResponse = createFileRequest.GetResponse())
                {
                    using (StreamReader sr = new System.IO.StreamReader(webResponse.GetResponseStream()))
                    {
                        sr.ReadToEnd();
                    }

                    // The Location header of the create response is the URI of the new file.
                    return webResponse.Headers["Location"];
                }
            }
        }

        /// <summary>
        /// Uploads the metadata.
        /// </summary>
        /// <param name="upload">The upload target URI.</param>
        /// <param name="fileName">full path of uploaded file.</param>
        /// <param name="startRange">The start size of upload.</param>
        private void UploadMetadata(String upload, String fileName, int startRange)
        {
            // Start the upload from the existing path
            HttpWebRequest uploadFileRequest = (HttpWebRequest)WebRequest.Create(this.GetFileUri(upload) + "/data");
            uploadFileRequest.Method = "PUT";
            uploadFileRequest.Headers.Add("Authorization", this.authorization);

            // Set the size of the bytes to be uploaded.
            uploadFileRequest.ContentLength = new System.IO.FileInfo(fileName).Length;

            // If the value of startRange is more than 0, it will carry out from the startRange value.
            uploadFileRequest.AllowWriteStreamBuffering = false;
            if (startRange > 0)
            {
                // When resuming, only the unsent tail is declared and sent. For example, with a
                // 10000-byte file and 4096 bytes already on the server, ContentLength becomes
                // 5904, a Range from 4096 is added, and the file is read from offset 4096.
                uploadFileRequest.ContentLength = uploadFileRequest.ContentLength - startRange;
                uploadFileRequest.AddRange(startRange);
            }

            using (Stream upFileRequestStream = uploadFileRequest.GetRequestStream())
            {
                // read file
                byte[] readStreamData = new byte[1024];
                int writeByteSize = 0;

                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    // Set fs.Position to a position where the file wasn't uploaded
                    fs.Seek(startRange, SeekOrigin.Begin);

                    int readByteSize;
                    while ((readByteSize = fs.Read(readStreamData, 0, 1024)) > 0)
                    {
                        upFileRequestStream.Write(readStreamData, 0, readByteSize);
                        writeByteSize += readByteSize;

                        // Cancel is checked after every chunk. The request is aborted and the
                        // method returns without reading a response, so the caller's loop sees
                        // isCancel and deletes the file entry.
                        if (this.isCancel)
                        {
                            uploadFileRequest.Abort();
                            return;
                        }
                    }
                }

                using (WebResponse webResponse = uploadFileRequest.GetResponse())
                {
                    using (StreamReader sr = new System.IO.StreamReader(webResponse.GetResponseStream()))
                    {
                        sr.ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the type of the content.
        /// </summary>
        /// <param name="extension">The extension.</param>
        /// <returns>The Content Type.</returns>
        private string GetContentType(string extension)
        {
            if (string.Compare(extension, ".jpg", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "image/jpeg";
            }
            else if (string.Compare(extension, ".jpeg", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "image/jpeg";
            }
            else if (string.Compare(extension, ".jpe", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "image/jpeg";
            }
            else if (string.Compare(extension, ".png", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "image/png";
            }
            else if (string.Compare(extension, ".txt", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "text/plain";
            }
            else if (string.Compare(extension, ".html", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "text/html";
            }
            else if (string.Compare(extension, ".htm", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "text/html";
            }
            else if (string.Compare(extension, ".xml", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "text/xml";
            }
            else if (string.Compare(extension, ".csv", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "text/csv";
            }
            else if (string.Compare(extension, ".pdf", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "application/pdf";
            }
            else if (string.Compare(extension, ".odt", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "application/vnd.oasis.opendocument.text";
            }

            // Extensions not listed here give an empty media type.
            return string.Empty;
        }

        /// <summary>
        /// Gets the URI of the requested folder.
        /// </summary>
        /// <param name="searchFolder">The folder requested.</param>
        /// <returns>The folder URI.</returns>
        private string GetFolder(string searchFolder)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(this.userInfo);

            string folder;
            foreach (XmlNode xn in xmlDoc.GetElementsByTagName(searchFolder))
            {
                if (xn.NodeType == XmlNodeType.Element)
                {
                    folder = ((XmlElement)xn).InnerText;
                    // A trailing '/' is added so that "contents?..." can be appended directly to
                    // the URI.
                    if (!folder.EndsWith("/", StringComparison.OrdinalIgnoreCase))
                    {
                        folder += "/";
                    }

                    return folder;
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Determines whether file exists.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>
        /// 	<c>true</c> if [file exists] [the specified folder]; otherwise, <c>false</c>.
        /// </returns>
        private bool CheckFileExists(string folder, string fileName)
        {
            String sURI = GetFileUri(folder, fileName);

            if (!String.IsNullOrEmpty(sURI))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether folder exists.
        /// </summary>
        /// <param name="folder">The folder URI.</param>
        /// <param name="sFolderName">Name of the folder.</param>
        /// <returns>
        /// 	<c>true</c> if [folder exists]; otherwise, <c>false</c>.
        /// </returns>
        private bool CheckFolderExists(string folder, string sFolderName)
        {
            String sURI = GetFolder(folder, sFolderName);

            if (!String.IsNullOrEmpty(sURI))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Normalizes the URI so that it ends with '/'.
        /// </summary>
        /// <param name="folder">The URI.</param>
        /// <returns>the normalized folder.</returns>
        private string GetFileUri(string folder)
        {
            // Returns the URI unchanged if it already ends with '/', so calling it more than once
            // is harmless.
            if (folder.EndsWith("/", StringComparison.OrdinalIgnoreCase))
            {
                return folder;
            }

            return folder + "/";
        }

        /// <summary>
        /// Creates the folder.
        /// </summary>
        /// <param name="folder">The parent folder URI.</param>
        /// <param name="sFolderName">Name of the folder to be created.</param>
        /// <returns>The URI of the created folder.</returns>
        private string CreateFolder(string folder, string sFolderName)
        {
            folder = GetFileUri(folder);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(folder);

            request.Method = "POST";
            request.Headers.Add("Authorization", this.authorization);
            using (Stream stream = request.GetRequestStream())
            {
                string requestXml = "<folder><displayName>" + SecurityElement.Escape(sFolderName) + "</displayName></folder>";
                byte[] bytes = Encoding.UTF8.GetBytes(requestXml);
                stream.Write(bytes, 0, bytes.Length);
                stream.Close();

                using (WebResponse webResponse = request.GetResponse())
                {
                    using (StreamReader sr = new System.IO.StreamReader(webResponse.GetResponseStream()))
                    {
                        sr.ReadToEnd();
                    }

                    // The Location header of the create response is the URI of the new folder.
                    return webResponse.Headers["Location"];
                }
            }
        }

        /// <summary>
        /// Gets the current user information.
        /// </summary>
        /// <returns>the response which contains user information.</returns>
        private string GetCurrentUserInfo()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ApiUri + "/user");
            request.Method = "GET";
            request.Headers.Add("Authorization", this.authorization);

            using (WebResponse httpResponse = request.GetResponse())
            {
                StreamReader streamReader = new System.IO.StreamReader(httpResponse.GetResponseStream());
                try
                {
                    return streamReader.ReadToEnd();
                }
                finally
                {
                    streamReader.Dispose();
                }
            }
        }

        /// <summary>
        /// The service address: SugarSync's own, unless the setting SUGARSYNC_API_URI
        /// (environment) names another.
        /// </summary>
        private static string ApiUri
        {
            get { return Environment.GetEnvironmentVariable("SUGARSYNC_API_URI") ?? "https://api.sugarsync.com"; }
        }

        /// <summary>
        /// Log in to SugarSync
        /// </summary>
        private void LoginSugarSync()
        {
            // Access to the Authorizations Resource URI
            HttpWebRequest authorizationRequest = (HttpWebRequest)WebRequest.Create(ApiUri + "/authorization");
            authorizationRequest.Method = "POST";
            using (Stream stream = authorizationRequest.GetRequestStream())
            {
                string requestXml = @"<authRequest><username>{0}</username><password>{1}</password><accessKeyId>YOUR_ACCESS_KEY_ID</accessKeyId><privateAccessKey>YOUR_PRIVATE_ACCESS_KEY</privateAccessKey></authRequest>";
                requestXml = string.Format(
                    requestXml,
                    SecurityElement.Escape(this.UserName),
                    SecurityElement.Escape(this.Password));

                byte[] bytes = Encoding.UTF8.GetBytes(requestXml);
                stream.Write(bytes, 0, bytes.Length);
                stream.Close();

                WebResponse webResponse = authorizationRequest.GetResponse();

                using (webResponse)
                {
                    using (StreamReader sr = new System.IO.StreamReader(webResponse.GetResponseStream()))
                    {
                        sr.ReadToEnd();
                    }

                    // The Location header of the authorization response becomes the Authorization
                    // value sent with every later request.
                    this.authorization = webResponse.Headers["Location"];
                }
            }
        }

        #region IXmlSerializable メンバー

        /// <summary>
        /// Gets the schema.
        /// </summary>
        /// <returns>The schema.</returns>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the XML.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            Dictionary<string, XmlElementFoundEventHandler> dict = new Dictionary<string, XmlElementFoundEventHandler>();
            // The version stays 1.0.0 if the XML has no Version element.
            Version actionVersion = new Version("1.0.0");

            dict.Add(
                "ActionType",
                delegate
                {
                    SerializationUtility.ReadElementValue(reader);
                });

            dict.Add(
                "Version",
                delegate
                {
                    actionVersion = new Version(SerializationUtility.ReadElementValue(reader));
                });

            dict.Add(
                "ID",
                delegate
                {
                    this.id = new Guid(SerializationUtility.ReadElementValue(reader));
                });

            dict.Add(
                "Name",
                delegate
                {
                    this.name = SerializationUtility.ReadElementValue(reader);
                });

            dict.Add(
                "UserName",
                delegate
                {
                    this.userName = SerializationUtility.ReadElementValue(reader);
                });

            dict.Add(
                "OverwriteFile",
                delegate
                {
                    this.overwriteFile = SerializationUtility.ReadBooleanElementValue(reader);
                });

            dict.Add(
                "Password",
                delegate
                {
                    // The stored password is decrypted with DPAPI on load. WriteXml encrypts it
                    // with DPAPI.
                    this.password = EncryptUtility.DecryptDpapi(SerializationUtility.ReadElementValue(reader));
                });

            dict.Add(
                "Type",
                delegate
                {
                    this.folderType = (SugarSyncFolderType)int.Parse(
                        SerializationUtility.ReadElementValue(reader),
                        CultureInfo.InvariantCulture);
                });

            dict.Add(
                "Folder",
                delegate
                {
                    this.folder = SerializationUtility.ReadElementValue(reader);
                });

            SerializationUtility.ParseTree(reader, dict, "SugarSyncAction");
        }

        /// <summary>
        /// Writes the XML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            if (writer == null)
            {
                return;
            }

            writer.WriteElementString("Version", "1.0.0.0");
            writer.WriteElementString("Name", this.Name);
            writer.WriteElementString("ID", this.Id.ToString("D"));
            writer.WriteElementString("UserName", this.UserName);
            SerializationUtility.WriteBooleanElement(writer, "OverwriteFile", this.OverwriteFile);
            writer.WriteElementString(
                "Password",
                EncryptUtility.EncryptDpapi(this.Password ?? string.Empty));
            // The folder type is stored as its integer value. ReadXml casts that number back to
            // the enum.
            writer.WriteElementString("Type", ((int)this.FolderType).ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Folder", this.Folder);
        }
        #endregion

        #region IExportProtectionInfoProvider メンバー

        public bool HasExportProtectionRequiredInfo(string path)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(path);

            foreach (XmlNode node in xmlDoc["SugarSyncAction"])
            {
                // Only direct children of the SugarSyncAction root are checked. A non-empty
                // Password element means protection info is present.
                if (node.Name == "Password" && !string.IsNullOrEmpty(node.InnerText))
                {
                    return true;
                }
            }

            return false;
        }

        public bool EncryptForImport(string file)
        {
            EncryptUtility.EncryptForImport(file);
            return true;
        }

        public bool DecryptForExport(string file)
        {
            EncryptUtility.DecryptForExport(file);
            return true;
        }

        #endregion

        /// <summary>
        /// Test connection to SugarSync server with current settings.
        /// </summary>
        /// <returns>true, if connection established.</returns>
        public bool TestConnection()
        {
            try
            {
                this.LoginSugarSync();
                // The test succeeds only when login returns a non-empty authorization value. Any
                // exception counts as failure.
                return !String.IsNullOrEmpty(this.authorization);
            }
            catch
            {
                return false;
            }
        }
    }
}
