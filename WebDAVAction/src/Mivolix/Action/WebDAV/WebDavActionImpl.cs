/*
 * Configures and runs one WebDAV upload action and stores its settings as XML. DoAction normalizes
 * the target folder URL and builds optional network credentials. For each queued file it then
 * resolves a subfolder, probing with PROPFIND and creating missing levels with MKCOL. It refuses
 * files that already exist unless overwriting is on, PUTs the file and raises progress. Cancel
 * sets a flag that the loop checks after each upload. ReadXml and WriteXml pass the password and
 * target URL through FileCrypto, and TestConnection sends an OPTIONS request to check
 * reachability.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;
using System.Net;
using System.ComponentModel;
using System.Collections.Generic;
using System.Security;
using Mivolix.Action;

namespace Mivolix.Action.WebDAV
{
    /// <summary>
    /// WebDAVアクションのXMLシリアライズ用のクラスです。
    /// </summary>
    [XmlRoot("WebDavAction")]
    public partial class WebDavActionImpl : IAction, IXmlSerializable ,IExportProtectionInfoProvider
    {
        /// <summary>
        /// Folder URL the files go to; DoAction and GetCorrectUrl make it end with '/' so file
        /// names are appended beneath it rather than replacing its last segment.
        /// </summary>
        private Uri _targetUri;
        /// <summary>
        /// Holds whatever ReadXml got from FileCrypto.Decode or a caller set; WriteXml stores it
        /// through FileCrypto.Encode, and CreateCredential uses it as is.
        /// </summary>
        private string _password;
        private string _userName;
        private bool _overwriteFile;

        //旧アクションとのパスワード互換用フラグ
        private bool _hasConfirmedSettings = false;
        /// <summary>
        /// Exposed as LegacyEncoding; when set, ReadXml decodes a TargetUri from a pre-update file
        /// with the older crypto mode instead of taking the raw text.
        /// </summary>
        private bool _needTransitionFromOldAction = false;
        private bool _isExport = false;
        //Importの時は'false', Exportの時は'true'です

        private List<IFileInfo> _fileList = new List<IFileInfo>();

        /// <summary>
        /// Reset at the start of DoAction, set by Cancel and checked by DoAction after each file.
        /// </summary>
        private bool _isCanceling;

        public WebDavActionImpl()
        {
            // Each new instance gets a fresh Id; ReadXml replaces it when the XML has an Id
            // element.
            Id = Guid.NewGuid();
        }

        public Uri TargetUri
        {
            get
            {
                return _targetUri;
            }
            set
            {
                _targetUri = value;
            }
        }
        /// <summary>
        /// 以下のパスワードを暗号化した値をセットする。
        /// ・ログイン WebDAV サーバー パスワード
        /// </summary>
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
            }
        }
        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
            }
        }
        public bool OverwriteFile
        {
            get
            {
                return _overwriteFile;
            }
            set
            {
                _overwriteFile = value;
            }
        }
        public bool hasConfirmedSettings
        {
            get
            {
                return _hasConfirmedSettings;
            }
            set
            {
                _hasConfirmedSettings = value;
            }
        }
        public bool LegacyEncoding
        {
            get
            {
                return _needTransitionFromOldAction;
            }
            set
            {
                _needTransitionFromOldAction = value;
            }
        }
        public bool IsExport
        {
            get
            {
                return _isExport;
            }
            set
            {
                _isExport = value;
            }
        }

        /// <summary>
        /// Sends DELETE for the file's name under the target folder. WebExceptions, including error
        /// statuses, are swallowed, so a missing file is not an error; other exceptions still
        /// propagate.
        /// </summary>
        private static void DeleteFile(Uri targetUri, ICredentials credential, string fileName)
        {
            try
            {
                HttpWebRequest request = GetHttpWebRequest(targetUri, credential, fileName, "DELETE");
                request.KeepAlive = true;

                using (request.GetResponse()) 
                {
                }
            }
            catch (WebException)
            {
                //エラーは無視
            }
        }

        private static HttpWebRequest GetHttpWebRequest(Uri targetUri, ICredentials credential, string fileName,string method)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(GetCorrectUrl(targetUri), Path.GetFileName(fileName)));

            request.KeepAlive = true;
            request.Method = method;
            if (credential != null)
            {
                request.Credentials = credential;
            }

            return request;
        }

        /// <summary>
        /// PUTs the local file to the folder URL plus its file name through the given client. Web
        /// and invalid-operation failures become ActionException with the connection-failed text
        /// and the original message between head and tail; other exceptions pass through.
        /// </summary>
        private void UploadFile(IWebClient webClient, Uri targetUri, string fileName)
        {
            //パス整備
            try
            {
                Uri u = new Uri(GetCorrectUrl(targetUri), Path.GetFileName(fileName));
                webClient.UploadFile(u, "PUT", fileName);
            }
            catch (WebException e)
            {
                throw new ActionException(ErrorMessages.ConnectionFailed() + ErrorMessages.MessgeHead+e.Message+ErrorMessages.MessageTail,e);
            }
            catch (InvalidOperationException e)
            {
                throw new ActionException(ErrorMessages.ConnectionFailed() + ErrorMessages.MessgeHead + e.Message + ErrorMessages.MessageTail,e);
            }
        }

        private static Uri GetCorrectUrl(Uri targetUri)
        {
            //いったん文字列化(AbsoluteUriで取ると%がエスケープするので注意)
            string url = targetUri.ToString();

            //最後が"/"で終わっていない場合は付与する
            if (string.IsNullOrEmpty(url))
            {
                return targetUri;
            }
            if (!url.EndsWith(@"/", StringComparison.OrdinalIgnoreCase))
            {
                return new Uri(url + "/");
            }
            else
            {
                return targetUri;
            }
        }

        /// <summary>
        /// Files are uploaded in the order added; DoAction does not clear the list, so running it
        /// again uploads the same files again.
        /// </summary>
        public void AddFile(IFileInfo fileInfo)
        {
            _fileList.Add(fileInfo);
        }
        /// <summary>
        /// A new client is made for each DoAction run, which disposes it when the run ends.
        /// </summary>
        private IWebClient CreateWebClient()
        {
            return new WebDavClient();
        }

        /// <summary>
        /// Issues MKCOL for folderPath relative to the slash-terminated URL; an error status
        /// surfaces as a WebException from GetResponse and is left to the caller.
        /// </summary>
        private void CreateDirecotry(Uri URL, ICredentials credential, string folderPath)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(GetCorrectUrl(URL), folderPath));
            request.Method = "MKCOL";
            request.KeepAlive = true;
            if (credential != null)
            {
                request.Credentials = credential;
            }
            request.KeepAlive = true;
            request.Method = "MKCOL";
            using (request.GetResponse())
            {
            }
        }

        /// <summary>
        /// Returns true only when the PROPFIND request gets a success response; error statuses and
        /// invalid-operation failures give false.
        /// </summary>
        private static bool CheckFolder(ICredentials credential, Uri URL)
        {
            try
            {
                // PROPFIND with depth 0 asks for the folder itself; a server answers OPTIONS for a
                // missing folder too, so OPTIONS cannot tell whether it is there.
                HttpWebRequest request = GetHttpWebRequest(GetCorrectUrl(URL), credential, string.Empty, "PROPFIND");
                request.Headers.Add("Depth", "0");
                using (request.GetResponse())
                {
                }
            }
            catch (WebException)
            {
                return false;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
            return true;
        }

        private Uri GetDestinationFolder(ICredentials credential, Uri URL, IFileInfo file)
        {
            Uri dest = URL;
            try
            {
                string folderPath = string.Empty;
                // A property value that is not a string throws on this cast; the outer catch then
                // keeps the base URL.
                folderPath = (string)file.GetProperty(SaveProperies.SaveFolderPath);
                if (!string.IsNullOrEmpty(folderPath))
                {
                    // By Uri combination rules, a path starting with '/' resolves from the host
                    // root rather than under the base URL.
                    folderPath = folderPath.Replace(Path.DirectorySeparatorChar, '/');
                    if (!folderPath.EndsWith("/"))
                        folderPath += "/";

                    //パス整備
                    URL = GetCorrectUrl(URL);

                    // A folder is probed with PROPFIND; any web or invalid-operation failure
                    // counts as missing and triggers creation.
                    if (!CheckFolder(credential, new Uri(URL, folderPath)))
                    {
                        string[] delimitedFolderPath = null;
                        //サーバーフォルダの再接続時、保存先フォルダパスでエラーが起こる
                        //対策"XXX/"単位のパス名でサーバーに確認
                        if (folderPath.Contains("/"))
                        {
                            // For "a/b/" the split gives "a", "b" and an empty last entry; each
                            // non-empty level that is missing is created in turn. Errors from these
                            // calls are swallowed.
                            delimitedFolderPath = folderPath.Split('/');
                        }

                        if (delimitedFolderPath != null)
                        {
                            try
                            {
                                string partialPath = string.Empty;
                                foreach (string part in delimitedFolderPath)
                                {
                                    if (string.IsNullOrEmpty(part))
                                    {
                                        continue;
                                    }
                                    partialPath += part + "/";
                                    // Levels are probed and created parent before child, since
                                    // MKCOL needs the parent collection to exist; the catch
                                    // surrounds the whole loop, so the first failure abandons the
                                    // remaining levels.
                                    if (!CheckFolder(credential, new Uri(URL, partialPath)))
                                    {
                                        CreateDirecotry(URL, credential, partialPath);
                                    }
                                }
                                
                            }catch 
                            {
                            }

                        }else
                        {
                            CreateDirecotry(URL, credential, folderPath);
                        }

                        dest = new Uri(URL, folderPath);
                    }
                    else
                    {
                        dest = new Uri(URL, folderPath);
                    }
                }
            }
            catch (Exception)
            {
                //エラーは無視
            }
            return dest;
        }

        /// <summary>
        /// Uploads every queued file in order. The stored TargetUri is normalized in place, and the
        /// client gets credentials only when a user name and password are both set. A host
        /// containing '.*' is rejected before any request. If a file name already exists while
        /// overwriting is off, FileAlreadyExists is thrown, and files sent earlier stay uploaded.
        /// </summary>
        public void DoAction()
        {
            _isCanceling = false;
            TargetUri = GetCorrectUrl(_targetUri);

            NetworkCredential credential = null;
            using (IWebClient webClient = CreateWebClient())
            {
                credential = CreateCredential();
                if (credential != null)
                {
                    webClient.Credentials = credential;
                }

                //コアアクションで正規表現から固定値に変更されたため
                if (TargetUri != null && TargetUri.Host.IndexOf(".*", StringComparison.InvariantCulture)>=0)
                {
                    throw new ActionException(ErrorMessages.ConnectionFailed());
                }
                
                int startNum = 0;
                Uri _destURL;
                //ターゲットベースURIの更新用変数
                Uri _targetURL = TargetUri;
                foreach (IFileInfo file in _fileList)
                {
                    _destURL = TargetUri;
                    // fileTemp is the same element as file, since startNum tracks the loop
                    // position.
                    IFileInfo fileTemp = _fileList[startNum];
                    //保存先フォルダパスを取得する
                    _destURL = GetDestinationFolder(credential, _targetURL, fileTemp);

                    if (!_overwriteFile)
                    {
                        if (webClient.FileExists(_destURL, credential, file.FileName))
                        {
                            throw new ActionException(ErrorMessages.FileAlreadyExists());
                        }
                    }
                    UploadFile(webClient, _destURL, file.FileName);
                    if (ProgressChanged != null)
                    {
                        // Integer percentage of files done: with 3 files the events carry 33, 66
                        // and 100.
                        int pecent = (startNum + 1) * 100 / _fileList.Count;
                        ProgressChanged(this, new ProgressChangedEventArgs(pecent, Path.GetFileName(file.FileName)));
                    }
                    startNum++;
                    // Cancel takes effect only here, after the current file has been uploaded and
                    // reported; the method then returns without an exception.
                    if (_isCanceling)
                    {
                        return;
                    }
                }
            }
        }

        private NetworkCredential CreateCredential()
        {
            NetworkCredential credential = null;
            if (!string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password))
            {
                credential = new NetworkCredential();
                credential.UserName = UserName;
                credential.Password = Password;

                if (UserName.IndexOf(@"\", StringComparison.OrdinalIgnoreCase) >= 1)
                {
                    int domainIdx = UserName.IndexOf(@"\", StringComparison.OrdinalIgnoreCase);
                    string domain = UserName.Substring(0, domainIdx);
                    string user = UserName.Substring(domainIdx + 1, UserName.Length - domainIdx - 1);
                    credential.Domain = domain;
                    credential.UserName = user;
                }
            }
            return credential;
        }

        private Guid _id;
        private string _name;

        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Serializes through XmlSerializer, which calls WriteXml inside a WebDavAction root
        /// element, replacing any existing file at the path.
        /// </summary>
        public void Save(string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(WebDavActionImpl));
            using (StreamWriter stream = new StreamWriter(fileName))
            {
                serializer.Serialize(stream, this);
            }
        }

        /// <summary>
        /// Ignores every name and value.
        /// </summary>
        public void SetParameter(string name, object value)
        {
        }

        /// <summary>
        /// Constant type identifier shared by every instance, unlike the per-instance Id.
        /// </summary>
        public Guid TypeId
        {
            get { return new Guid("DE39C694-1CB9-41D0-B59B-A52843D7FBF3"); }
        }


        /// <summary>
        /// Only raises the flag and always returns true; an upload in progress is not interrupted.
        /// </summary>
        public bool Cancel()
        {
            _isCanceling = true;
            return _isCanceling;
        }

        public event System.ComponentModel.ProgressChangedEventHandler ProgressChanged;

        public XmlSchema GetSchema()
        {
            // Null is the usual answer for IXmlSerializable.GetSchema.
            return null;
        }

        /// <summary>
        /// Maps each element name to a handler that reads its text and lets XmlHelper.Read walk the
        /// WebDavAction element; a file with no Version element counts as 1.0.0.0. TargetUri text
        /// is kept aside because its decoding depends on the version, IsExport and LegacyEncoding,
        /// so both flags must be set before ReadXml runs.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            Dictionary<string, ElementHandler> elements = new Dictionary<string, ElementHandler>();

            Version version = new Version("1.0.0.0");
            string targetBaseUri = string.Empty;
            elements.Add("Version", delegate() { version = new Version(reader.ReadString()); });
            elements.Add("Name", delegate() { Name = reader.ReadString(); });
            elements.Add("Id", delegate() { Id = new Guid(reader.ReadString()); });
            elements.Add("UserName", delegate() { UserName = reader.ReadString(); });
            elements.Add("OverwriteFile", delegate() { OverwriteFile = bool.Parse(reader.ReadString()); });
            elements.Add("Password", delegate() { Password = FileCrypto.Decode(reader.ReadString()); });
            elements.Add("TargetUri", delegate() { targetBaseUri = reader.ReadString(); });
            // The two certificate elements are read only to consume them; their values are
            // dropped.
            elements.Add("win8WriteActionIfCertificateUntrusted", delegate() { reader.ReadString(); });
            elements.Add("DoActionIfCertificateUntrusted", delegate() { reader.ReadString(); });

            XmlHelper.Read(reader, elements, "WebDavAction");

            // Files written at or after the current version hold an encoded TargetUri: it is
            // decoded except during export, and an empty result leaves TargetUri as it was.
            if (version >= new Version(ACTION_UPDATE_VERSION))
            {
                if(!IsExport) 
                {
                    string decodeUrl = FileCrypto.Decode(targetBaseUri);
                    if (!string.IsNullOrEmpty(decodeUrl))
                    {
                        TargetUri = new Uri(decodeUrl);
                    }
                }
                return;
            }

            // Older files hold TargetUri in the older encoding when LegacyEncoding is set, or as
            // plain text otherwise; an empty or missing element makes the Uri constructor throw.
            if (LegacyEncoding)
            {
                targetBaseUri = FileCrypto.Decode(targetBaseUri, CryptMode.EncodeBeforeVer4_1);
            }

            TargetUri = new Uri(targetBaseUri);
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                return;
            }
            // Always writes the current version, so a saved file is read back through the encoded
            // TargetUri branch of ReadXml.
            writer.WriteElementString("Version", ACTION_UPDATE_VERSION);
            writer.WriteElementString("Name", this.Name);
            // The B format wraps the GUID in braces, which the Guid constructor in ReadXml
            // accepts.
            writer.WriteElementString("Id", this.Id.ToString("B"));
            writer.WriteElementString("UserName", this.UserName);
            XmlHelper.Write(writer, "OverwriteFile", this.OverwriteFile);
            // A null password or TargetUri is written as the encoding of an empty string.
            writer.WriteElementString("Password", FileCrypto.Encode(this.Password ?? string.Empty));
            writer.WriteElementString("TargetUri", FileCrypto.Encode(TargetUri?.ToString() ?? string.Empty));

            // Both certificate flags are always written as true; ReadXml discards them.
            XmlHelper.Write(writer, "DoActionIfCertificateUntrusted", true);
            XmlHelper.Write(writer, "win8WriteActionIfCertificateUntrusted", true);
        }

        /// <summary>
        /// Reports whether a saved action file has a non-empty Password or TargetUri among the
        /// root's child elements. A file whose root is not WebDavAction makes the foreach throw on
        /// a null node.
        /// </summary>
        public bool HasExportProtectionRequiredInfo(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            foreach (XmlNode node in doc["WebDavAction"])
            {
                if (node.Name == "Password" && !string.IsNullOrEmpty(node.InnerText))
                { return true; }
                if ((node.Name == "TargetUri" && !string.IsNullOrEmpty(node.InnerText)))
                { return true; }
            }
            return false;
        }

        /// <summary>
        /// Encodes the file through FileCrypto and always returns true; exceptions from FileCrypto
        /// propagate.
        /// </summary>
        public bool EncryptForImport(string file)
        {
            FileCrypto.EncodeFile(file);
            return true;
        }
        public bool DecryptForExport(string file)
        {
            FileCrypto.DecodeFile(file);
            return true;
        }

        /// <summary>
        /// Unlike DoAction, this leaves TargetUri unchanged. Any exception, including one from a
        /// null TargetUri or a failed OPTIONS request, gives false, as does a '.*' host.
        /// </summary>
        public bool TestConnection()
        {
            try
            {
                //保存先ディレクトリパスを取得
                Uri correctUri = GetCorrectUrl(TargetUri);

                //ホスト名に".*"が含まれていればエラーとする
                if (correctUri != null && correctUri.Host.IndexOf(".*")>=0 )
                {
                    return false;
                }
                //取得したパスに接続できるかを確認
                HttpConnect(correctUri ,CreateCredential());
            }
            catch (WebException)
            {
                return false;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends OPTIONS with a small DAV XML body to the folder URL; returning without an
        /// exception means the server answered with a success status. The response body is not
        /// read.
        /// </summary>
        private static void HttpConnect(Uri targetUri, ICredentials credential)
        {
            HttpWebRequest request = GetHttpWebRequest(targetUri, credential, string.Empty,"OPTIONS");

            // Headers must be added before the request stream is obtained, and the stream before
            // GetResponse; GetResponse throws on a non-success status, which callers treat as unreachable.
            request.Headers.Add("X-WebDAV-Version", "1.0");
            // Obtained outside the try, so a failure here leaves nothing to dispose.
            Stream requestSendStream = request.GetRequestStream();

            try
            {
                
                string sendDAV = string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<D:options xmlns:D=\"DAV:\">" +
                "<D:activity-collection-set/>" +
                "</D:options>");

                //ストリームへの書き込み用にデータをエンコードする
                byte[] sendBytes = System.Text.Encoding.UTF8.GetBytes(sendDAV);

                requestSendStream.Write(sendBytes, 0, sendBytes.Length);
                // Closing ends the request body before GetResponse; the Dispose in finally also
                // covers a failed Write.
                requestSendStream.Close();

                using (WebResponse response = request.GetResponse())
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        
                    }
                }
            }
            finally
            {
                if(requestSendStream!=null)
                {
                    requestSendStream.Dispose();
                }
            }
        }
    }
}
