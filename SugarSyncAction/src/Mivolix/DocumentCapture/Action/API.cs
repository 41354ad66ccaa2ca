/*
 * Uploads a list of local files to a SugarSync account over its XML REST API, as a configurable,
 * XML-serializable action. DoAction drives each run. Login stores the Location header of the
 * authorization response in _authorization, and every later request sends it. FolderList fetches
 * the user XML, which BritcaseFolder reads for the Magic Briefcase or Web Archives root, and
 * PopulateFolder finds or creates the configured path and any per-file subfolder below it.
 * UploadFile then creates or reuses each file entry and streams its bytes, resuming from the
 * server-reported length after I/O or web errors. The _isCancel flag, set by Cancel, is checked
 * between files, after each upload attempt and after each chunk. ReadXml and WriteXml persist the
 * settings, with the password passed through EncryptUtility.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;
using Mivolix.Action;

namespace Mivolix.DocumentCapture.Action
{
    /// <summary>
    /// Folder type.
    /// </summary>
    public enum SugarSyncFolderType
    {
        /// <summary>
        /// Magic Briefcase.
        /// </summary>
        MagicBriefcase,

        /// <summary>
        /// Web Archive.
        /// </summary>
        WebArchive,
    }

    /// <summary>
    /// Action for upload to SugarSync.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("SugarSyncAction")]
    public class SugarSyncActionImpl : IAction, System.Xml.Serialization.IXmlSerializable
    {
        /// <summary>
        /// List of scan file.
        /// </summary>
        private List<IFileInfo> _files = new List<IFileInfo>();

        /// <summary>
        /// Is cancel.
        /// </summary>
        private bool _isCancel;

        /// <summary>
        /// Authorization.
        /// </summary>
        private string _authorization = string.Empty;

        /// <summary>
        /// Folder list.
        /// </summary>
        private string _folderList = string.Empty;

        /// <summary>
        /// Folder type.
        /// </summary>
        private SugarSyncFolderType _folderType;

        /// <summary>
        /// User Name.
        /// </summary>
        private string _userName;

        /// <summary>
        /// Password.
        /// </summary>
        private string _password;

        /// <summary>
        /// Overwrite if same name exist.
        /// </summary>
        private bool _overwrite;

        /// <summary>
        /// Output folder.
        /// </summary>
        private string _folder;

        /// <summary>
        /// Action id.
        /// </summary>
        private Guid _id;

        /// <summary>
        /// Action name.
        /// </summary>
        private string _name;

        /// <summary>
        /// The ProgressChanged event is raised when the value of progress bar is changed.
        /// </summary>
        private ProgressChangedEventHandler _onProgressChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="SugarSyncActionImpl" /> class. 
        /// </summary>
        public SugarSyncActionImpl()
        {
            // Each new instance gets a fresh identifier, and ReadXml replaces it with the stored
            // one when settings are loaded.
            Id = Guid.NewGuid();
        }

        /// <summary>
        /// Gets or sets folder type.
        /// </summary>
        /// <value>Folder type.</value>
        public SugarSyncFolderType FolderType
        {
            // Chooses which root DoAction resolves: MagicBriefcase maps to the magicBriefcase
            // element of the user XML, and the only other member, WebArchive, maps to webArchives.
            get
            {
                return _folderType;
            }

            set
            {
                _folderType = value;
            }
        }

        /// <summary>
        /// Gets or sets user name.
        /// </summary>
        /// <value>User name.</value>
        public string UserName
        {
            // Sent XML-escaped as the username in the Login request, and written by WriteXml as a
            // plain element.
            get
            {
                return _userName;
            }

            set
            {
                _userName = value;
            }
        }

        /// <summary>
        /// Gets or sets password.
        /// </summary>
        /// <value>Password.</value>
        public string Password
        {
            // Escaped into the Login request; WriteXml stores it through EncryptUtility with
            // XmlEncryption.Key, and ReadXml decodes it straight into the backing field.
            get
            {
                return _password;
            }

            set
            {
                _password = value;
            }
        }

        /// <summary>
        ///  Gets or sets a value whether to overwrite while saving if the file exists.
        /// </summary>
        /// <value>
        /// TRUE to overwrite. 
        /// FALSE to generate a new file name.
        /// </value>
        public bool OverwriteFile
        {
            // When false, DoAction looks the name up in the target folder and stops the whole run
            // with an error on a match; when true, UploadFile writes the new data into the
            // existing entry of that name.
            get
            {
                return _overwrite;
            }

            set
            {
                _overwrite = value;
            }
        }

        /// <summary>
        /// Gets or sets folder to save the image.
        /// </summary>
        /// <value>Folder to save the image.</value>
        public string Folder
        {
            // A path of segments separated by slash or backslash under the chosen root; DoAction
            // turns null into an empty string and trims it, and an empty path uploads straight
            // into the root.
            get
            {
                return _folder;
            }

            set
            {
                _folder = value;
            }
        }

        /// <summary>
        /// Add a file to action.
        /// </summary>
        /// <param name="fileInfo">File to be added.</param>
        public void AddFile(IFileInfo fileInfo)
        {
            // Files are uploaded in the order they were added, and the list's count is the
            // denominator for progress.
            _files.Add(fileInfo);
        }

        /// <summary>
        /// Cancel action.
        /// </summary>
        /// <returns>true if success to cancel.</returns>
        public bool Cancel()
        {
            // Only raises the flag. The running upload sees it between files, after each upload
            // attempt and after each 1,024-byte chunk, so this always reports success.
            _isCancel = true;
            return true;
        }

        /// <summary>
        /// Execute the action.
        /// </summary>
        public void DoAction()
        {
            // Reset so that a Cancel from an earlier run does not stop this one at once.
            _isCancel = false;
            try
            {
                // Cleared first so that a failed Login leaves no token from an earlier run behind.
                _authorization = string.Empty;

                try
                {
                    this.Login();
                }
                catch
                {
                    // Any failure during Login, whether network or parsing, is reported with the
                    // same localized login message, and the original exception is dropped.
                    throw new ActionException(SugarSyncAction.Properties.Resources.Message_LoginError);
                }

                // Needs the token from Login; the returned user XML is kept in _folderList so that
                // BritcaseFolder can read it next.
                _folderList = this.FolderList();
                string folderString = string.Empty;
                if (this.FolderType == SugarSyncFolderType.MagicBriefcase)
                {
                    folderString = this.BritcaseFolder("magicBriefcase");
                }
                else
                {
                    folderString = this.BritcaseFolder("webArchives");
                }

                string parentURL = folderString;

                // Normalized so that the Trim below cannot throw and a missing path is treated as
                // the root.
                if (Folder == null)
                {
                    Folder = string.Empty;
                }

                string folder = Folder.Trim();
                if (!string.IsNullOrEmpty(folder))
                {
                    // Walks or creates each path segment below the root; the resulting URL becomes
                    // the base for every file.
                    folderString = this.PopulateFolder(folderString, folder);
                }

                parentURL = folderString;
                int index = 0;
                foreach (IFileInfo fileinfo in _files)
                {
                    if (_isCancel)
                    {
                        break;
                    }

                    // Reset per file so that one file's subfolder does not carry over to the next.
                    folderString = parentURL;
                    // Errors while resolving the subfolder are swallowed. Because folderString is
                    // only reassigned after PopulateFolder returns, the file then goes into the
                    // base folder, and any folders created before the failure remain.
                    try
                    {
                        // An optional per-file subfolder, resolved relative to the configured
                        // folder rather than the root.
                        object subFolderObj = fileinfo.GetProperty(ActionConst.PropSubfolder);
                        if (subFolderObj != null)
                        {
                            string subfolder = (string)subFolderObj;
                            if (!string.IsNullOrEmpty(subfolder))
                            {
                                folderString = this.PopulateFolder(parentURL, subfolder);
                            }
                        }
                    }
                    catch
                    {
                    }

                    if (!this.OverwriteFile)
                    {
                        // Only the bare file name is compared, ignoring case, with the file
                        // display names in the target folder.
                        if (this.IsFileExistsInFolder(folderString, Path.GetFileName(fileinfo.FileName)))
                        {
                            // Throwing here ends the loop, so later files are not uploaded while
                            // earlier ones stay uploaded.
                            throw new ActionException(SugarSyncAction.Properties.Resources.Message_Error_Overwrite);
                        }
                    }

                    this.UploadFile(folderString, fileinfo.FileName);
                    index++;
                    if (_onProgressChanged != null)
                    {
                        // Integer percentage of files finished: with 3 files the handler sees 33,
                        // 66 and 100. _files.Count cannot be zero inside the loop.
                        _onProgressChanged(this, new ProgressChangedEventArgs(index * 100 / _files.Count, null));
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the ActionExceptions above, is rewrapped keeping only
                // its message, so callers always receive an ActionException.
                throw new ActionException(ex.Message);
            }
        }

        /// <summary>
        /// Populate folder.
        /// </summary>
        /// <param name="parentURL">Parent folder.</param>
        /// <param name="folder">Folder to populate.</param>
        /// <returns>Result.</returns>
        private string PopulateFolder(string parentURL, string folder)
        {
            // get absolute folder
            string[] subFolderArr = folder.Split(new char[] { '/', '\\' });
            // Split returns at least one element, so this check always passes. The method resolves
            // only the first segment and recurses on the rest, rejoined with '/'. Example: "a\b"
            // resolves a, recurses on "b/", resolves b, then recurses on "/", whose empty first
            // segment returns b's URL.
            if (subFolderArr.Length != 0)
            {
                // An empty first segment, from a leading or doubled separator, returns the current
                // URL and ignores everything after it; this is also what ends the recursion on the
                // trailing '/' added below.
                if (string.IsNullOrEmpty(subFolderArr[0]))
                {
                    return parentURL;
                }

                // Names match existing non-deleted subfolders ignoring case. Reusing a folder
                // costs two listings, one here and one in GetFolderUrl; otherwise a new folder is
                // created and its Location URL is used.
                if (!this.IsFolderExists(parentURL, subFolderArr[0]))
                {
                    parentURL = this.CreateFolder(parentURL, subFolderArr[0]);
                }
                else
                {
                    parentURL = this.GetFolderUrl(parentURL, subFolderArr[0]);
                }
         
                if (subFolderArr.Length > 1)
                {
                    folder = string.Empty;
                    for (int i = 1; i < subFolderArr.Length; i++)
                    {
                        folder += subFolderArr[i];
                        folder += "/";
                    }

                    return this.PopulateFolder(parentURL, folder);
                }
            }

            return parentURL;
        }

        /// <summary>
        /// Upload a file to SugarSync.
        /// </summary>
        /// <param name="folderUrl">URL of folder.</param>
        /// <param name="fileName">Name of file.</param>
        private void UploadFile(string folderUrl, string fileName)
        {
            string fileUrl;
            bool isContinue;
            int offset;
            // Only the bare name is matched against the folder, while the full path is still
            // needed to read the bytes.
            string fileNameOnly = Path.GetFileName(fileName);
            fileUrl = this.GetFileUrl(folderUrl, fileNameOnly);

            // strat upload
            isContinue = true;
            offset = 0;
            // No file of this name exists, so the entry is created first; through ref,
            // CreateOneFile also appends a trailing slash to folderUrl.
            if (string.IsNullOrEmpty(fileUrl))
            {
                fileUrl = this.CreateOneFile(ref folderUrl, fileName);
            }

            // Bytes go to a temporary upload resource obtained from the file entry, not to the
            // entry itself; on retry GetFileDataSize queries this same URL.
            string tempUploadUrl = this.GetTempUploadFileUrl(fileUrl);
            try
            {
                while (isContinue)
                {
                    bool hasException = false;
                    try
                    {
                        // Exceptions other than IOException and WebException leave the loop and
                        // propagate unchanged.
                        this.UploadLocalFile(tempUploadUrl, fileName, offset);
                        isContinue = false;
                    }
                    catch (IOException)
                    {
                        hasException = true;
                    }
                    catch (WebException)
                    {
                        hasException = true;
                    }

                    // Checked after every attempt, including one cut short inside UploadLocalFile,
                    // which returns normally on cancel. The file entry at fileUrl is deleted, not
                    // the temporary upload.
                    if (_isCancel)
                    {
                        this.DeleteFile(fileUrl);
                  
                        // cancel
                        break;
                    }

                    // After an I/O or web error, the server's currentContentLength becomes the
                    // offset for the next attempt. Example: with 4,096 bytes stored, the retry
                    // sends from byte 4,096. Retries continue until an attempt succeeds or cancel
                    // is set; an error from the length query itself propagates.
                    if (hasException)
                    {
                        /////// get offset
                        offset = this.GetFileDataSize(tempUploadUrl);
                    }
                }
            }
            catch (Exception)
            {
                // Rethrows with the original stack trace, and DoAction then wraps it.
                throw;
            }
        }

        /// <summary>
        /// Delete file.
        /// </summary>
        /// <param name="fileUrl">URL of file to delete.</param>
        private void DeleteFile(string fileUrl)
        {
            // Sends a DELETE with the session token and disposes the response unread; an error
            // status surfaces as a WebException from GetResponse.
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(this.AddEndSlash(fileUrl));
            httpWebRequest.Method = "DELETE";
            httpWebRequest.Headers.Add("Authorization", _authorization);
            using (WebResponse webResponse = httpWebRequest.GetResponse())
            {
                using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Get the size of uploaded file.
        /// </summary>
        /// <returns>Size of the file that is upload successfully.</returns>
        /// <param name="uploadedUrl">URL of file is uploading.</param>
        private int GetFileDataSize(string uploadedUrl)
        {
            // Reads the status XML of the temporary upload and parses the first
            // currentContentLength element as the byte count already stored; a missing element or
            // a non-integer value throws.
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(this.AddEndSlash(uploadedUrl));
            httpWebRequest.Method = "GET";
            httpWebRequest.Headers.Add("Authorization", _authorization);
            using (WebResponse webResponse = httpWebRequest.GetResponse())
            {
                using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
                {
                    string response = streamReader.ReadToEnd();
                    XmlDocument xmlDocument = new XmlDocument();
                    // With no resolver the parser fetches no external DTDs or entities; every
                    // response parsed in this class is loaded this way.
                    xmlDocument.XmlResolver = null;
                    xmlDocument.LoadXml(response);
                    return int.Parse(xmlDocument.GetElementsByTagName("currentContentLength")[0].InnerText);
                }
            }
        }

        /// <summary>
        /// Get the url of the temporary uploading file.
        /// </summary>
        /// <param name="fileUrl">URL of file.</param>
        /// <returns>URL of the temporary uploading file.</returns>
        private string GetTempUploadFileUrl(string fileUrl)
        {
            // GETs the file entry, POSTs to the URL in the first link element, and returns that
            // POST's Location header as the temporary upload URL; returns an empty string when the
            // entry has no link element.
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(this.AddEndSlash(fileUrl));
            httpWebRequest.Method = "GET";
            httpWebRequest.Headers.Add("Authorization", _authorization);
            using (WebResponse webResponse = httpWebRequest.GetResponse())
            {
                using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
                {
                    string response = streamReader.ReadToEnd();
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.XmlResolver = null;
                    xmlDocument.LoadXml(response);
                    foreach (XmlNode node in xmlDocument.GetElementsByTagName("link"))
                    {
                        if (node is XmlElement)
                        {
                            HttpWebRequest link = (HttpWebRequest)WebRequest.Create(((XmlElement)node).InnerText);
                            link.Method = "POST";
                            link.Headers.Add("Authorization", _authorization);
                            using (WebResponse uploadResponse = link.GetResponse())
                            {
                                return uploadResponse.Headers["Location"];
                            }
                        }
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Check the folder whether exists.
        /// </summary>
        /// <param name="parentUrl">URL of parent folder.</param>
        /// <param name="folderName">Name of folder to check.</param>
        /// <returns>URL of the folder.</returns>
        private string GetFolderUrl(string parentUrl, string folderName)
        {
            // Pages through the folder's contents 500 entries at a time, with start=0, then 500,
            // then 1000, for as long as the collectionContents element carries hasMore="true".
            bool isContinue = true;
            int index = 0;
            while (isContinue)
            {
                parentUrl = this.AddEndSlash(parentUrl);
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(parentUrl + "/contents?start=" + index.ToString(CultureInfo.InvariantCulture) + "&max=500");
                // Set false before the request so that a response without collectionContents ends
                // the paging after this page.
                isContinue = false;
                httpWebRequest.Method = "GET";
                httpWebRequest.Headers.Add("Authorization", _authorization);
                // Advanced before the request, so the next page starts where this one ends.
                index += 500;
                using (WebResponse webResponse = httpWebRequest.GetResponse())
                {
                    using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
                    {
                        string response = streamReader.ReadToEnd();
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.XmlResolver = null;
                        xmlDocument.LoadXml(response);
                        XmlNodeList listCollection = xmlDocument.GetElementsByTagName("collectionContents");
                        if (listCollection.Count > 0)
                        {
                            isContinue = string.Compare("true", ((XmlElement)listCollection[0]).GetAttribute("hasMore"), StringComparison.OrdinalIgnoreCase) == 0;
                        }

                        foreach (XmlNode folderNode in xmlDocument.GetElementsByTagName("collection"))
                        {
                            if (folderNode.NodeType == XmlNodeType.Element)
                            {
                                XmlElement collection = (XmlElement)folderNode;
                                // Only collections whose deleted attribute is exactly "false"
                                // count; one without the attribute is skipped.
                                if (collection.GetAttribute("deleted") == "false")
                                {
                                    XmlNodeList subList = collection.GetElementsByTagName("displayName");
                                    if (subList.Count > 0)
                                    {
                                        string displayName = ((XmlElement)subList[0]).InnerText.Trim();
                                        // Names are compared ordinally, ignoring case, after
                                        // trimming the display name; the first match's ref text is
                                        // returned at once, without reading further pages.
                                        if (string.Compare(folderName, displayName, StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            XmlNodeList refList = collection.GetElementsByTagName("ref");
                                            if (refList.Count > 0)
                                            {
                                                return refList[0].InnerText;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // An empty string means no match, which IsFolderExists relies on.
            return string.Empty;
        }

        /// <summary>
        /// Check the folder whether exists.
        /// </summary>
        /// <param name="parentUrl">URL of parent folder.</param>
        /// <param name="fileName">Name of file to check.</param>
        /// <returns>URL of the file.</returns>
        private string GetFileUrl(string parentUrl, string fileName)
        {
            // Uses the same 500-entry paging as GetFolderUrl, but scans file elements and does not
            // check a deleted attribute.
            bool isContinue = true;
            int index = 0;
            while (isContinue)
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(this.AddEndSlash(parentUrl) + "/contents?start=" + index.ToString(CultureInfo.InvariantCulture) + "&max=500");
                httpWebRequest.Method = "GET";
                httpWebRequest.Headers.Add("Authorization", _authorization);
                isContinue = false;
                index += 500;
                using (WebResponse webResponse = httpWebRequest.GetResponse())
                {
                    using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
                    {
                        string response = streamReader.ReadToEnd();
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.XmlResolver = null;
                        xmlDocument.LoadXml(response);
                        XmlNodeList collectionList = xmlDocument.GetElementsByTagName("collectionContents");
                        if (collectionList.Count > 0)
                        {
                            isContinue = string.Compare("true", ((XmlElement)collectionList[0]).GetAttribute("hasMore"), StringComparison.OrdinalIgnoreCase) == 0;
                        }

                        foreach (XmlNode fileNode in xmlDocument.GetElementsByTagName("file"))
                        {
                            if (fileNode.NodeType == XmlNodeType.Element)
                            {
                                XmlElement folderNode = (XmlElement)fileNode;
                                XmlNodeList subList = folderNode.GetElementsByTagName("displayName");
                                if (subList.Count > 0)
                                {
                                    string displayName = ((XmlElement)subList[0]).InnerText.Trim();
                                    if (string.Compare(fileName, displayName, StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        XmlNodeList refList = folderNode.GetElementsByTagName("ref");
                                        if (refList.Count > 0)
                                        {
                                            return refList[0].InnerText;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // An empty result makes UploadFile create a new entry and makes IsFileExistsInFolder
            // return false.
            return string.Empty;
        }

        /// <summary>
        /// Create one file.
        /// </summary>
        /// <returns>URL of the file.</returns>
        /// <param name="parentURL">URL of parent folder</param>
        /// <param name="fileName">name of file.</param>
        private string CreateOneFile(ref string parentURL, string fileName)
        {
            // Through the ref parameter, the slashed URL is written back to the caller's variable.
            parentURL = this.AddEndSlash(parentURL);
            string fileOnly = Path.GetFileName(fileName);
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(parentURL);
            // The extension comes from Path.GetExtension; an extension with no listed type yields
            // an empty mediaType element.
            string mimeType = this.GetRequiredMIMEType(Path.GetExtension(fileName));

            // create xml
            httpWebRequest.Method = "POST";
            httpWebRequest.Headers.Add("Authorization", _authorization);
            using (Stream requestStream = httpWebRequest.GetRequestStream())
            {
                // SecurityElement.Escape replaces &, <, >, quotes and apostrophes, so a name such
                // as "A&B.pdf" still forms valid XML.
                string folderXCML = "<file><displayName>" + SecurityElement.Escape(fileOnly) + "</displayName><mediaType>" + SecurityElement.Escape(mimeType) + "</mediaType></file>";
                byte[] folderByte = Encoding.UTF8.GetBytes(folderXCML);
                requestStream.Write(folderByte, 0, folderByte.Length);
                // Closed before GetResponse so that the request body is complete when the request
                // is sent.
                requestStream.Close();
                using (WebResponse webResponse = httpWebRequest.GetResponse())
                {
                    using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
                    {
                        streamReader.ReadToEnd();
                    }

                    // The Location header of the creation response is the new file's URL.
                    return webResponse.Headers["Location"];
                }
            }
        }

        /// <summary>
        /// Upload the local file to SugarSync.
        /// </summary>
        /// <param name="fileUrl">URL of file.</param>
        /// <param name="fileName">Name of file.</param>
        /// <param name="offset">Offset.</param>
        private void UploadLocalFile(string fileUrl, string fileName, int offset)
        {
            // PUTs the file bytes to the temporary upload URL with "data" appended.
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(this.AddEndSlash(fileUrl) + "data");
            httpWebRequest.Method = "PUT";
            httpWebRequest.Headers.Add("Authorization", _authorization);
            // Streaming without write buffering needs ContentLength set in advance. With an
            // offset, the length shrinks and a Range header starting at that byte is added: for a
            // 10,000-byte file resumed at 4,096, ContentLength is 5,904 and the file is read from
            // byte 4,096.
            httpWebRequest.ContentLength = new FileInfo(fileName).Length;
            httpWebRequest.AllowWriteStreamBuffering = false;
            if (offset > 0)
            {
                httpWebRequest.ContentLength = httpWebRequest.ContentLength - offset;
                httpWebRequest.AddRange(offset);
            }

            using (Stream requestStream = httpWebRequest.GetRequestStream())
            {
                // Copies in 1,024-byte chunks, and FileShare.ReadWrite lets other handles keep the
                // file open while it is read.
                int length = 1024;
                byte[] bytes = new byte[length];
                int dataSize = 0;

                // start uploading
                using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    fileStream.Seek(offset, SeekOrigin.Begin);
                    int i;

                    while ((i = fileStream.Read(bytes, 0, length)) > 0)
                    {
                        requestStream.Write(bytes, 0, i);
                        dataSize += i;
                        // Cancel aborts the request and returns normally without reading a
                        // response; UploadFile then sees the flag and deletes the entry.
                        if (_isCancel)
                        {
                            // cancel upload
                            httpWebRequest.Abort();
                            return;
                        }
                    }
                }

                // The response body is read to the end; an error status throws a WebException,
                // which UploadFile answers by resuming.
                using (WebResponse webResponse = httpWebRequest.GetResponse())
                {
                    using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
                    {
                        streamReader.ReadToEnd();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Get the MIME type based on extension key.
        /// </summary>
        /// <returns>MIME type.</returns>
        /// <param name="extensionKey">The key of extension name.</param>
        private string GetRequiredMIMEType(string extensionKey)
        {
            // Compares the extension with the EsicImage.FileExtension names, ignoring case; JPG
            // and JPEG both give image/jpeg, and TIF and TIFF both give image/tiff.
            if (string.Compare(extensionKey, EsicImage.FileExtension.BMP, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "image/bmp";
            }

            if (string.Compare(extensionKey, EsicImage.FileExtension.JPG, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "image/jpeg";
            }

            if (string.Compare(extensionKey, EsicImage.FileExtension.JPEG, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "image/jpeg";
            }

            if (string.Compare(extensionKey, EsicImage.FileExtension.PDF, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "application/pdf";
            }

            if (string.Compare(extensionKey, EsicImage.FileExtension.TIF, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "image/tiff";
            }

            if (string.Compare(extensionKey, EsicImage.FileExtension.TIFF, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "image/tiff";
            }

            if (string.Compare(extensionKey, EsicImage.FileExtension.TXT, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "text/plain";
            }

            if (string.Compare(extensionKey, EsicImage.FileExtension.DOCX, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
            }

            if (string.Compare(extensionKey, EsicImage.FileExtension.DOC, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "application/msword";
            }

            if (string.Compare(extensionKey, EsicImage.FileExtension.PNG, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "image/png";
            }

            if (string.Compare(extensionKey, EsicImage.FileExtension.GIF, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "image/gif";
            }

            if (string.Compare(extensionKey, EsicImage.FileExtension.XSLX, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            }

            // Unlisted extensions get an empty media type, which CreateOneFile still sends.
            return string.Empty;
        }

        /// <summary>
        /// Get folder's url by folder type.
        /// </summary>
        /// <param name="key">Name of folder.</param>
        /// <returns>Url of the folder.</returns>
        private string BritcaseFolder(string key)
        {
            // Parses the user XML saved by FolderList, so FolderList must run first. The first
            // element named key supplies the root URL, given a trailing slash, so text "x" becomes
            // "x/".
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.LoadXml(this._folderList);

            foreach (XmlNode node in xmlDocument.GetElementsByTagName(key))
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    string element = ((XmlElement)node).InnerText;
                    if (!element.EndsWith("/", StringComparison.OrdinalIgnoreCase))
                    {
                        element = element + "/";
                    }
                    
                    return element;
                }
            }

            // Empty when the user XML has no element of that name.
            return string.Empty;
        }

        /// <summary>
        /// Gets a value indicating whether the folder exists.
        /// </summary>
        /// <returns>True if the folder exists; otherwise, false.</returns>
        /// <param name="parentURL">URL of parent folder.</param>
        /// <param name="folderName">Name of folder.</param>
        private bool IsFolderExists(string parentURL, string folderName)
        {
            // Costs a full paged listing of the parent folder.
            return !string.IsNullOrEmpty(this.GetFolderUrl(parentURL, folderName));
        }

        /// <summary>
        /// Gets a value indicating whether the file is exist.
        /// </summary>
        /// <returns>True if the file is exist; otherwise, false.</returns>
        /// <param name="folderURL">URL of folder.</param>
        /// <param name="fileName">Name of file.</param>
        private bool IsFileExistsInFolder(string folderURL, string fileName)
        {
            return !string.IsNullOrEmpty(this.GetFileUrl(folderURL, fileName));
        }

        /// <summary>
        /// Add end slash.
        /// </summary>
        /// <returns>Target string.</returns>
        /// <param name="originStr">Origin string.</param>
        private string AddEndSlash(string originStr)
        {
            // Example: "abc" becomes "abc/", while "abc/" is returned unchanged.
            if (originStr.EndsWith("/", StringComparison.OrdinalIgnoreCase))
            {
                return originStr;
            }

            return originStr + "/";
        }

        /// <summary>
        /// Create folder.
        /// </summary>
        /// <param name="parentURL">URL of parent folder.</param>
        /// <param name="folderName">Name of folder.</param>
        /// <returns>URL of created folder name.</returns>
        private string CreateFolder(string parentURL, string folderName)
        {
            // POSTs an escaped folder element to the parent URL and returns the Location header of
            // the creation response as the new folder's URL.
            parentURL = this.AddEndSlash(parentURL);
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(parentURL);
            httpWebRequest.Method = "POST";
            httpWebRequest.Headers.Add("Authorization", _authorization);
            using (Stream requestStream = httpWebRequest.GetRequestStream())
            {
                string folderXCML = "<folder><displayName>" + SecurityElement.Escape(folderName) + "</displayName></folder>";
                byte[] folderByte = Encoding.UTF8.GetBytes(folderXCML);
                requestStream.Write(folderByte, 0, folderByte.Length);
                requestStream.Close();
                using (WebResponse webResponse = httpWebRequest.GetResponse())
                {
                    using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
                    {
                        streamReader.ReadToEnd();
                    }

                    return webResponse.Headers["Location"];
                }
            }
        }

        /// <summary>
        /// Obtain the folder list.
        /// </summary>
        /// <returns>Folder list.</returns>
        private string FolderList()
        {
            // Fetches the user resource with the session token and returns the raw XML unparsed,
            // for BritcaseFolder.
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create("https://api.sugarsync.com/user");
            httpWebRequest.Method = "GET";
            httpWebRequest.Headers.Add("Authorization", _authorization);
            using (WebResponse webResponse = httpWebRequest.GetResponse())
            {
                using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Login to SugarSync.
        /// </summary>
        private void Login()
        {
            // Posts an authRequest carrying the user name, password and application credentials;
            // this is the only request here without an Authorization header.
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create("https://api.sugarsync.com/authorization");
            httpWebRequest.Method = "POST";
            using (Stream requestStream = httpWebRequest.GetRequestStream())
            {
                string requestXml = "<authRequest><username>{0}</username><password>{1}</password><application>YOUR_APPLICATION_ID</application><accessKeyId>YOUR_ACCESS_KEY_ID</accessKeyId><privateAccessKey>YOUR_PRIVATE_ACCESS_KEY</privateAccessKey></authRequest>";
                // Escaping keeps characters such as < or & in the user name or password from
                // breaking the request XML.
                requestXml = string.Format(requestXml, SecurityElement.Escape(this.UserName), SecurityElement.Escape(this.Password));
                byte[] requestByte = Encoding.UTF8.GetBytes(requestXml);
                requestStream.Write(requestByte, 0, requestByte.Length);
                requestStream.Close();
                using (WebResponse webResponse = httpWebRequest.GetResponse())
                {
                    using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
                    {
                        streamReader.ReadToEnd();
                    }

                    // The Location header of the authorization response is kept as the token that
                    // every later request sends in its Authorization header.
                    this._authorization = webResponse.Headers["Location"];
                    return;
                }
            }
        }

        #region IAction interface methods
        /// <summary>
        /// Gets or sets action ID.
        /// </summary>
        /// <value>Action ID.</value>
        public Guid Id
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
            }
        }

        /// <summary>
        /// Gets or sets action name.
        /// </summary>
        /// <value>Action name.</value>
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Event that notifies the progress state.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged
        {
            add
            {
                // Handlers are combined into _onProgressChanged, which DoAction invokes after each
                // uploaded file.
                _onProgressChanged = (ProgressChangedEventHandler)System.Delegate.Combine(_onProgressChanged, value);
            }

            remove
            {
                _onProgressChanged = (ProgressChangedEventHandler)System.Delegate.Remove(_onProgressChanged, value);
            }
        }

        /// <summary>
        /// Save action data to file.
        /// </summary>
        /// <param name="fileName">File to save.</param>
        public void Save(string fileName)
        {
            // Through IXmlSerializable, XmlSerializer defers to WriteXml, wrapping the output in
            // the SugarSyncAction root element named by the XmlRoot attribute.
            System.Xml.Serialization.XmlSerializer xmlSerializer1 = new System.Xml.Serialization.XmlSerializer(typeof(SugarSyncActionImpl));
            StreamWriter streamWriter = new StreamWriter(fileName);
            try
            {
                xmlSerializer1.Serialize(streamWriter, this);
            }
            finally
            {
                // Disposed in finally so that the file is released even when serialization throws.
                streamWriter.Dispose();
            }
        }

        /// <summary>
        /// Set parameter of action.
        /// </summary>
        /// <param name="name">Property name.</param>
        /// <param name="value">Property value.</param>
        public void SetParameter(string name, object value)
        {
            // Every call throws, so parameters can be set only through the properties or ReadXml.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets action type id.
        /// </summary>
        /// <value>Action type id.</value>
        public Guid TypeId
        {
            get
            {
                // A new Guid is parsed from the same constant on each read, so every instance
                // reports the same type id.
                return new Guid(ActionConst.SugarSyncActionTypeId);
            }
        }
        #endregion

        #region IXmlSerializable Members
        /// <summary>
        /// Gets schema of xml serializable.
        /// </summary>
        /// <returns>Returns XmlSchema instance in most cases. Null in other case.</returns>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            // Returns null, so no schema is supplied.
            return null;
        }

        /// <summary>
        /// Reads XML string and converts it to an object.
        /// </summary>
        /// <param name="reader">XML reader.</param>
        public void ReadXml(XmlReader reader)
        {
            // Maps each child element name to a handler that reads that element's content from the
            // shared reader; SerializationUtility.ParseTree receives the map together with the
            // SugarSyncActionNode name.
            Dictionary<string, XmlElementFoundEventHandler> handlerDirectory = new Dictionary<string, XmlElementFoundEventHandler>();
            Version version = new Version(ActionConst.SchemaBaseVersion);
            handlerDirectory.Add(ActionConst.Schema, () =>
            {
                // Empty version text falls back to ActionConst.SchemaBaseVersion; any other text
                // must parse as a Version or the constructor throws.
                string sVersion = reader.ReadString();
                if (string.IsNullOrEmpty(sVersion))
                {
                    // no verion info, using origin version (v1.80)
                    version = new Version(ActionConst.SchemaBaseVersion);
                    return;
                }

                version = new Version(sVersion);
            });
            
            handlerDirectory.Add(ActionConst.ActionName, () => this.Name = reader.ReadString());
            handlerDirectory.Add(ActionConst.ActionId, () => this.Id = new Guid(reader.ReadString()));
            handlerDirectory.Add(ActionConst.SugarSync.UserName, () => this.UserName = reader.ReadString());
            handlerDirectory.Add(ActionConst.Overwrite, () =>
            {
                this.OverwriteFile = SerializationUtility.ReadBooleanElement(reader);
            });

            // The folder type is stored as its integer, so "0" reads as MagicBriefcase and "1" as
            // WebArchive, matching what WriteXml writes.
            handlerDirectory.Add(ActionConst.SugarSync.FolderType, () => this.FolderType = (SugarSyncFolderType)int.Parse(reader.ReadString(), CultureInfo.InvariantCulture));
            handlerDirectory.Add(
                    ActionConst.SugarSync.Password,
                    () =>
                    {
                        // Decodes directly into the backing field through ref rather than through
                        // the Password setter.
                        EncryptUtility.ReadDecodeTextFromXml(reader, ref _password);
                    });

            handlerDirectory.Add(ActionConst.Folder, () => this.Folder = reader.ReadString());
            SerializationUtility.ParseTree(reader, handlerDirectory, ActionConst.SugarSyncActionNode);
        }

        /// <summary>
        /// Converts an object into its XML string representation.
        /// </summary>
        /// <param name="writer">XML writer.</param>
        public void WriteXml(XmlWriter writer)
        {
            // A null writer writes nothing and returns without error.
            if (writer == null)
            {
                return;
            }

            // Each element name written here is one of the keys that ReadXml registers, so every
            // setting written can be read back.
            writer.WriteElementString(ActionConst.Schema, ActionConst.CurrentSchemaVersion);
            writer.WriteElementString(ActionConst.ActionName, Name);
            // The "B" format writes the id as hyphenated hex digits in braces, which new
            // Guid(string) in ReadXml accepts.
            writer.WriteElementString(ActionConst.ActionId, Id.ToString("B"));
            writer.WriteElementString(ActionConst.SugarSync.UserName, this.UserName);
            SerializationUtility.WriteBooleanElement(writer, ActionConst.Overwrite, this.OverwriteFile);
            // A null password is written as an empty string before encoding.
            EncryptUtility.WriteEncodeTextToXml(writer, ActionConst.SugarSync.Password, this.Password ?? string.Empty, XmlEncryption.Key);
            writer.WriteElementString(ActionConst.SugarSync.FolderType, ((int)this.FolderType).ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(ActionConst.Folder, this.Folder);
        }
        #endregion

        #region ITestAction Members

        /// <summary>
        /// Test connection.
        /// </summary>
        /// <returns> Successful connection or not.</returns>
        public bool TestConnection()
        {
            try
            {
                // Runs the same Login as DoAction and counts a non-empty token as success; any
                // exception yields false, and the token stays in _authorization afterwards.
                this.Login();
                return !string.IsNullOrEmpty(_authorization);
            }
            catch
            {
                return false;
            }
        }
        #endregion
    }
}
