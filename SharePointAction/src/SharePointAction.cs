/*
 * Uploads a queue of local files to a remote HTTP folder using WebDAV methods, and saves and loads
 * its connection settings as XML. Callers queue files with AddFile and then call DoAction.
 * DoAction builds credentials, probes with PROPFIND and creates with MKCOL any missing folders
 * named by each file's Path property, and can refuse files that already exist. It then sends each
 * file with PUT, using a two-request unbuffered path for files over 256 MiB. Progress goes out
 * through ProgressChanged after each file, and the isCanceled flag set by Cancel stops both the
 * chunk loops and the file loop. ReadXml and WriteXml keep the password and URI encrypted through
 * CryptoUtil, and UsesLegacyEncoding and IsExport must be set before ReadXml runs because it reads
 * them to decide how the URI is restored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Mivolix.Action.SharePoint
{
	/// <summary>
	/// SharePoint連携を行なうAction
	/// </summary>
	[XmlRoot("SharePointAction")]
	public partial class SharePointActionImpl : IAction, IXmlSerializable, IExportProtectionInfoProvider
	{
        #region Class Members
        #region Field
        /// <summary>
        /// URI
        /// </summary>
        private Uri uri;

        /// <summary>
        /// Password
        /// </summary>
		private string password;

        /// <summary>
        /// UserName
        /// </summary>
		private string userName;

        /// <summary>
        /// 同名FILEがあった場合の上書き許可falgの取得/設定
        /// </summary>
        private bool overwriteFile;

        /// <summary>
        /// Runtime Settings
        /// true  : convert from OPSFile setting
        /// false : convert from Predefined setting
        /// </summary>
        private bool confirmedSettings;

        /// <summary>
        /// legacy encoding option: used=true, Otherwise=false
        /// </summary>
        private bool usesLegacyEncoding;

        /// <summary>
        /// true  : at Mivolix Project Navi for Export OPS function.
        /// false : at else.
        /// </summary>
        private bool isExport;
        #endregion
        /// <summary>
        /// List of Files
        /// </summary>
		private List<IFileInfo> fileList = new List<IFileInfo>();

        /// <summary>
        /// ID
        /// </summary>
        private Guid actionId;

        /// <summary>
        /// Name
        /// </summary>
        private System.String actionName;

        /// <summary>
        /// キャンセルフラグ
        /// </summary>
        private bool isCanceled;
        #endregion /* Class Members */

        #region ConstructorA
        /// <summary>
        /// Each new instance gets a fresh random Id; ReadXml replaces it when the loaded XML has an
        /// Id element.
        /// </summary>
        public SharePointActionImpl()
		    : base()
	    {
            this.Id = Guid.NewGuid();
        }
        #endregion

        #region set/get プロパティの実装
        /// <summary>
        /// Target URI property
        /// Get : 設定されているURIを取得
        /// Set : URIの設定
        /// </summary>
        public Uri TargetUri
        {
            get { return this.uri; }
            set { this.uri = value; }
        }

        /// <summary>
        /// Password property
        /// Get : 設定されているパスワードを取得
        /// Set : パスワードの設定
        /// </summary>
	    public string Password
	    {
		    set { this.password = value; }
		    get { return this.password; }
	    }

        /// <summary>
        /// UserName property
        /// Get : 設定されているユーザー名を取得
        /// Set : ユーザー名の設定
        /// </summary>
        public string UserName
	    {
		    set { this.userName = value; }
		    get { return this.userName; }
	    }

        /// <summary>
        /// OverwriteFile property
        /// Set : overwriteFileの設定
        /// Get : 設定されているoverwriteFileを取得
        /// </summary>
        public bool OverwriteFile
        {
            set { this.overwriteFile = value; }
            get { return this.overwriteFile; }
        }

        /// <summary>
        /// hasConfirmedSettings
        /// Set : hasConfirmedSettingsの設定
        /// Get : hasConfirmedSettingsの取得
        /// </summary>
        public bool hasConfirmedSettings
        {
            set { this.confirmedSettings = value; }
            get { return this.confirmedSettings; }
        }

        /// <summary>
        /// UsesLegacyEncoding
        /// Set : usesLegacyEncodingの設定
        /// Get : usesLegacyEncodingの取得
        /// </summary>
        public bool UsesLegacyEncoding
        {
            set { this.usesLegacyEncoding = value; }
            get { return this.usesLegacyEncoding; }
        }

        /// <summary>
        /// IsExport
        /// Set : isExportの設定
        /// Get : isExportの取得
        /// </summary>
        public bool IsExport
        {
            set { this.isExport = value; }
            get { return this.isExport; }
        }

        #endregion /* set/get プロパティの実装 */

        #region Method Of Class
        /// <summary>
        /// SharePointとのPing
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="credential"></param>
        private static void PingSharePoint(Uri uri, ICredentials credential, string message)
        {
            // Sends one request and disposes the response unread; a WebException from any failure
            // status is swallowed, so the caller gets no signal either way.
            try
            {
                // CreateMethod appends the bare file name of message to the formatted uri and sets
                // MessageType.kPing as the HTTP method.
                HttpWebRequest request = CreateMethod(uri, credential, message, MessageType.kPing);
                request.KeepAlive = true;

                // 実際にPing！
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                }
            }
            catch (WebException wex)
            {
            }
        }

        /// <summary>
        /// SharePointとのPing mode
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="credential"></param>
        /// <param name="message"></param>
        private static bool PingSharePointMode(Uri uri, ICredentials credential, string message)
        {
            try
            {
                // Same request shape as PingSharePoint, but with MessageType.kPingMode as the
                // method and the response headers inspected.
                HttpWebRequest request = CreateMethod(uri, credential, message, MessageType.kPingMode);
                request.KeepAlive = true;

                // 実際にPing！
                using (WebResponse response = (WebResponse)request.GetResponse())
                {
                    // Returns true only when the response carries a non-empty header named by
                    // C_VW_IS_SHAREPOINT_NAME; a reachable resource without that header counts as
                    // not found.
                    if (string.IsNullOrEmpty(response.Headers[C_VW_IS_SHAREPOINT_NAME]))
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            catch (WebException wex)
            {
            }
            // Reached when GetResponse throws a WebException, which HttpWebRequest does for error
            // statuses such as 404, so a missing file yields false and DoAction goes on to upload
            // it.
            return false;
        }

        /// <summary>
        /// リクエストの生成
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="credential"></param>
        /// <param name="message"></param>
        /// <param name="messageState"></param>
        private static HttpWebRequest CreateMethod(Uri uri, ICredentials credential, string message, string messageState)
        {
            uri = GetFormatUri(uri);
            // Path.GetFileName drops any directory part of message, so only the last segment is
            // sent; an empty message resolves to the folder URI itself, which FolderIsExist and
            // TestConnection use.
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(new System.Uri(uri, Path.GetFileName(message)));
            request.KeepAlive = true;
            request.Method = messageState;
            // With no credential, Credentials is left unset, so a null from CreateCredential sends
            // the request without a supplied user name and password.
            if (credential != null)
            {
                request.Credentials = credential;
            }
            return request;
        }

        /// <summary>
        /// 単一ファイル転送
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="fileName"></param>
        /// <param name="credential"></param>
		private void UploadFile( Uri uri , string fileName , ICredentials credential ) 
		{
			// Upload transaction buffer size 
			const int BufferSize = 2048;
			// The file is read in 2048-byte chunks, so the read buffer stays fixed in size; unlike
			// UploadFileBigFile, AllowWriteStreamBuffering is left at its default here.
			byte[] buffer = new byte[BufferSize];

            try
            {
                // Built directly rather than through CreateMethod, but by the same rule: the
                // formatted folder URI plus the bare file name.
                WebRequest request = HttpWebRequest.Create(new System.Uri(GetFormatUri(uri), Path.GetFileName(fileName)));

                if (credential != null)
                {
                    request.Credentials = credential;
                }

                // File Open
                int readSize = 0;
                // Opened for reading only, so a read-only file or one another process holds open
                // for writing can still be sent.
                using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // Set content length
                    ((HttpWebRequest)request).ContentLength = fileStream.Length;
                    // Upload
                    request.Method = MessageType.kPut;

                    // ContentLength and Method are set before GetRequestStream because the request
                    // headers are fixed once the stream is opened.
                    using (Stream outStream = request.GetRequestStream())
                    {
                        // Write Stream
                        while ((readSize = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            outStream.Write(buffer, 0, readSize);
                            outStream.Flush();

                            // Cancel is checked after each chunk; on cancel the loop stops writing
                            // and the method still goes on to GetResponse.
                            if (this.isCanceled)
                            {
                                break;
                            }
                        } /* while */
                    } /* using */
                } /* using */
                // GetResponse completes the request and waits for the server status; an error
                // status surfaces here as WebException and is wrapped below.
                request.GetResponse().Close();
            }
            catch (OutOfMemoryException oome)
            {
                // Each caught failure is rethrown as ActionException whose message joins the
                // resource text, the inner message and a fixed hint with newlines, keeping the
                // original exception as InnerException; other exception types pass through
                // unwrapped.
                throw new ActionException(R.MSG_E001_SharePointActionException + "\n" + oome.Message + "\n" + "Please check State of Printer", oome);

            }
            catch (IOException iox)
            {
                throw new ActionException(R.MSG_E001_SharePointActionException + "\n" + iox.Message + "\n" + "Please check State of Printer", iox);
            }
            catch (WebException wx)
            {
                throw new ActionException(R.MSG_E001_SharePointActionException + "\n" + wx.Message + "\n" + "Please check State of Printer", wx);
            }
            catch (InvalidOperationException ioe)
            {
                throw new ActionException(R.MSG_E001_SharePointActionException + "\n" + ioe.Message + "\n" + "Please check State of Printer", ioe);
            }
        }

        /// <summary>
        /// appned "/"
        /// </summary>
        /// <param name="uri"></param>
        private static Uri GetFormatUri(Uri uri)
        {
            string resultStr = uri.ToString();
            if (string.IsNullOrEmpty(resultStr))
            {
                return uri;
            }

            if( !resultStr.EndsWith( "/", StringComparison.OrdinalIgnoreCase ) )
            {
                resultStr = resultStr + "/";
                return new System.Uri(resultStr);
            }
            else
            {
                return uri;
            }
        }

		/// <summary>
		/// 送信用ファイルを追加する
		/// </summary>
		/// <param name="fileInfo"></param>
		public void AddFile( IFileInfo fileInfo )
		{            
			// Files are only queued here; nothing is sent until DoAction walks the list in
			// insertion order, and duplicates are not checked.
			this.fileList.Add( fileInfo );
		}

        /// <summary>
        /// フォルダ作成
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="credential"></param>
        /// <param name="folderName"></param>
        private void UploadDirectory(Uri uri, ICredentials credential, string folderName)
        {
            {
                // folderName may hold several levels such as a/b, but MKCOL creates only the last
                // one, so CreateDir calls this once per level from the top down.
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(new System.Uri(GetFormatUri(uri), folderName));
                request.Method = MessageType.kMkcol;
                request.KeepAlive = true;

                if (credential != null)
                {
                    request.Credentials = credential;
                }
                request.KeepAlive = true;
                request.Method = "MKCOL";

                // The response is disposed unread; a failure status comes out of GetResponse as
                // WebException and goes to the caller.
                using (request.GetResponse())
                {
                }
            }
        }

        /// <summary>
        /// フォルダ存在確認
        /// </summary>
        /// <param name="credential"></param>
        /// <param name="uriFull"></param>
        /// <returns></returns>
		private static bool FolderIsExist(ICredentials credential , Uri uriFull)
		{
			try
			{
				// PROPFIND serves as an existence probe; passing an empty name to CreateMethod
				// keeps the formatted folder URI as the target.
				HttpWebRequest request	= CreateMethod(GetFormatUri(uriFull), credential, string.Empty, "PROPFIND");
				// 子フォルダを返却しない提示
				request.Headers.Add("Depth" , "0");

                // The body asks only for the getcontenttype property, so the reply stays small;
                // the body is written and the stream closed before GetResponse sends the request.
                using (Stream requestStream = request.GetRequestStream())
                {
				    string requestXMLMessage= @"<?xml version=""1.0"" encoding=""UTF-8"" ?><D:propfind xmlns:D=""DAV:""><D:prop><D:getcontenttype/></D:prop></D:propfind>";
				    byte[] requestXML		= Encoding.UTF8.GetBytes(requestXMLMessage);
				    requestStream.Write(requestXML , 0 , requestXML.Length);

				    // 後片付け
				    requestStream.Close();

                    // レスポンスが正しく返って来ることで、フォルダ存在が判断できる
				    using (WebResponse response = request.GetResponse())
				    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
				    {
				    }
                }

				// Any success status means the folder exists. A WebException such as 404, or an
				// InvalidOperationException, returns false, so authentication and network failures
				// also read as a missing folder.
				return true;
			}
			catch (WebException )
			{
				return false;
			}
			catch (InvalidOperationException )
			{
				return false;
			}
		}

        /// <summary>
        /// URL順次作成
        /// </summary>
        /// <param name="credential"></param>
        /// <param name="uri"></param>
        /// <param name="fileInfo"></param>
        /// <returns></returns>
        private Uri CreateDir( ICredentials credential , Uri uri , IFileInfo fileInfo )
		{
			// Falls back to the caller's uri when the file has no Path property or when anything
			// below throws, since uriFull is assigned only in the last steps.
			Uri uriFull = uri;
			
            try
            {
                string pathPropertyValue = string.Empty;
				// The Path property gives the subfolder relative to the target, e.g. sub\doc; a
				// non-string value makes the cast throw, the catch below absorbs it, and the
				// target is returned unchanged.
				pathPropertyValue = (string)fileInfo.GetProperty ( FileInfoPropertyKey.Path );
                if (!string.IsNullOrEmpty(pathPropertyValue))
                {
                    // Backslashes become '/' and a trailing '/' is added, so sub\doc becomes
                    // sub/doc/ and the resolved URI is treated as a folder.
                    pathPropertyValue = pathPropertyValue.Replace(Path.DirectorySeparatorChar, '/');
                    if (!pathPropertyValue.EndsWith("/"))
                    {
                        pathPropertyValue += "/";
                    }
                    uri = GetFormatUri(uri);
                    // One probe on the full folder path lets an existing hierarchy skip all the
                    // per-level work.
                    if (!FolderIsExist(credential, new Uri(uri, pathPropertyValue)))
                    {
                        string[] pathPropertyValueList = null;
                        if (pathPropertyValue.Contains("/"))
                        {
                            // The trailing '/' leaves an empty last element, e.g. sub/doc/ splits
                            // into sub, doc and an empty string; empty elements are skipped below.
                            pathPropertyValueList = pathPropertyValue.Split('/');
                        }
                        if (pathPropertyValueList == null)
                        {
                            UploadDirectory(uri, credential, pathPropertyValue);
                        }
                        else
                        {
                            try
                            {
                                // 上位の階層から順に、存在しないフォルダのみ作成する
                                string folderPath = string.Empty;
                                foreach (string folderName in pathPropertyValueList)
                                {
                                    if (string.IsNullOrEmpty(folderName))
                                    {
                                        continue;
                                    }
                                    // folderPath grows by one level per pass, so sub/doc/ is
                                    // probed and created as sub and then sub/doc, parents before
                                    // children as MKCOL needs.
                                    folderPath = string.IsNullOrEmpty(folderPath) ? folderName : folderPath + "/" + folderName;
                                    if (!FolderIsExist(credential, new Uri(uri, folderPath)))
                                    {
                                        // A level that the probe missed but the server already
                                        // has is refused; the next level is still created. A
                                        // folder that truly could not be made fails the upload.
                                        try
                                        {
                                            UploadDirectory(uri, credential, folderPath);
                                        }
                                        catch (WebException)
                                        {
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                        // Both branches give the same result: the target folder plus the
                        // normalized relative path with its trailing slash.
                        uriFull = new System.Uri(uri, pathPropertyValue);
                    }
                    else
                    {
                        uriFull = new System.Uri(uri, pathPropertyValue);
                    }
                }
			}
            catch (Exception )
            { 
			}

			return uriFull;
        }


        #region AXFControllerAction Interface Method
        /// <summary>
        /// Do upload.
        /// </summary>
		public void DoAction()
		{
            // Reset so that a Cancel from an earlier run does not stop this one; a Cancel called
            // before DoAction starts is therefore lost.
            this.isCanceled = false;

			// The stored target is normalized once, so every URI later built from it resolves
			// under the folder.
			this.TargetUri = GetFormatUri( this.TargetUri );

            // ユーザー名とパスワードを認証情報オブジェクトに格納しておく
            NetworkCredential credential = null;
            // Null when the user name or the password is empty.
            credential = this.CreateCredential();

			// A host name containing a dot, such as a fully qualified name or an IPv4 address, is
			// rejected before any request is sent; only single-label host names go on.
			if( this.TargetUri != null && this.TargetUri.Host.IndexOf( "." ) >= 0 )
			{
				throw new ActionException(R.MSG_E001_SharePointActionException);
			}
			int count = 0;
            Uri uriFull;
            // uri stays the folder root for every file; each file's folder is derived from it, not
            // from the previous file's folder.
            Uri uri = this.TargetUri;
            IFileInfo fileInfo;
            
            foreach(IFileInfo file in this.fileList)
            {
                uriFull = this.TargetUri;
                // count advances once per pass, so fileList[count] is the same element as file.
                fileInfo        = fileList[count];
                // Folders are created before the duplicate check below, so a duplicate error can
                // still leave newly created folders behind.
                uriFull		    = CreateDir( credential , uri , fileInfo );

				// 上書き許可FLAG
				if (!this.overwriteFile)
				{
                    // 存在チェック
                    if (PingSharePointMode(uriFull, credential, file.FileName))
                    {
                        // ファイル重複
                        throw new ActionException(R.MSG_E002_SharePointActionException);
                    }
                }

                // The local file size picks the transfer path; a missing file makes Length throw
                // FileNotFoundException, which is not wrapped in ActionException.
                FileInfo uploadFileInfo = new FileInfo(file.FileName);

                // 268435456 bytes is 256 MiB; only files larger than that use the two-request
                // unbuffered path.
                if(uploadFileInfo.Length > 268435456)
                {
					UploadFileBigFile(uriFull, file.FileName, credential);
				}
                else
                {
					UploadFile(uriFull, file.FileName, credential);
                }

                if (this.ProgressChanged != null)
                {
                    // The percentage of files finished uses integer division, so with 3 files the
                    // reports are 33, 66 and 100.
                    int percentage = ((count + 1) * 100) / this.fileList.Count;

                    // UserState carries the bare file name for display.
                    this.ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs(percentage, Path.GetFileName(file.FileName)));
                }
                // On cancel the run stops after the current file's progress report; files already
                // sent stay on the server.
                if (this.isCanceled)
                {
                    return;
                }

                count = count + 1;
            } /* foreach */
		}

        /// <summary>
        /// Upload one file as BigFile
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="fileName"></param>
        /// <param name="credential"></param>
        private void UploadFileBigFile(Uri uri, string fileName, ICredentials credential)
        {
			// Upload transaction buffer size 
			const int BufferSize = 2048;

            try
            {
                // Same target as UploadFile, the formatted folder plus the bare file name, reused
                // for both requests below.
                Uri uriFull = new System.Uri(GetFormatUri(uri), Path.GetFileName(fileName));
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(uriFull);
                if (credential != null)
                {
                    request.Credentials = credential;
                }
                request.Method = MessageType.kPut;

                // アップロードの場合は認証が行なわれる前に１度接続先との対話が必要となる
                // そのため、認証が走る前に１度アクセスを行なっておく
                request.PreAuthenticate = true;

                // パフォーマンス向上を狙ってコネクションを切断しない
                request.UnsafeAuthenticatedConnectionSharing = true;

                request.KeepAlive = true;

                // Opening and closing the request stream with nothing written sends a zero-length
                // PUT; GetResponse completes it, and a failure here ends the method before the
                // local file is opened.
                request.GetRequestStream().Close();
                request.GetResponse().Close();

                // 本体の送信
                request = (HttpWebRequest)HttpWebRequest.Create(uriFull);
                if (credential != null)
                {
                    request.Credentials = credential;
                }

                // The body request gets a fresh 2048-byte buffer, as in UploadFile.
                byte[] buffer = new byte[BufferSize];
                int readSize = 0;
                using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // Needed here because, with AllowWriteStreamBuffering false, HttpWebRequest
                    // requires ContentLength to be set before the body is written.
                    request.ContentLength = fileStream.Length;
                    // メモリ上にバッファリングせずに送信する
                    request.AllowWriteStreamBuffering = false;
                    // PreAuthenticate is off for the body request, which uses the connection kept
                    // from the first request through UnsafeAuthenticatedConnectionSharing and
                    // KeepAlive.
                    request.PreAuthenticate = false;
                    request.Method = MessageType.kPut;
                    // HTTP 接続を共有します。
                    request.UnsafeAuthenticatedConnectionSharing = true;
                    request.KeepAlive = true;

                    using (Stream outStream = request.GetRequestStream())
                    {
                        // Write Stream
                        while ((readSize = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            outStream.Write(buffer, 0, readSize);
                            outStream.Flush();

                            // As in UploadFile, cancel is checked after each chunk and the method
                            // still reads the response afterwards.
                            if (this.isCanceled)
                            {
                                break;
                            }
                        } /* while */
                    } /* using */
                } /* using */
                // The server status for the body arrives here; unlike UploadFile, an
                // OutOfMemoryException is not wrapped.
                request.GetResponse().Close();
            }
			catch (WebException wex)
			{ 
				// Failures are wrapped the same way as in UploadFile, with the original exception
				// kept as InnerException.
				throw new ActionException(R.MSG_E001_SharePointActionException + "\n" + wex.Message + "\n" + "Please check State of Printer", wex);
			}
			catch (InvalidOperationException ioe)
			{
				throw new ActionException(R.MSG_E001_SharePointActionException + "\n" + ioe.Message + "\n" + "Please check State of Printer", ioe);
			}
			catch (IOException iox)
			{
				throw new ActionException(R.MSG_E001_SharePointActionException + "\n" + iox.Message + "\n" + "Please check State of Printer", iox);
			}

        }

		#endregion /* AXFControllerAction Interface Method */

		#region IAction メンバ

		/// <summary>
		/// Action の ID
		/// </summary>
		public Guid Id
		{
            get { return this.actionId; }
            set { this.actionId = value; }
		}

		/// <summary>
		/// Action の名前
		/// </summary>
		public string Name
		{
            get { return this.actionName; }
            set { this.actionName = value; }
		}

        #endregion

        /// <summary>
        /// CreateCredential
        /// 認証情報の生成
        /// </summary>
        /// <returns></returns>
        private NetworkCredential CreateCredential()
        {
            // Returns null unless both the user name and the password are non-empty, so a password
            // alone sends no credentials.
            NetworkCredential credential = null;
            if (!string.IsNullOrEmpty(this.UserName) && !string.IsNullOrEmpty(this.Password))
            {
                credential = new NetworkCredential();
                credential.UserName = this.UserName;
                credential.Password = this.Password;
                // usrName 判定を先にする
                if (this.UserName.IndexOf(@"\", StringComparison.OrdinalIgnoreCase) >= 1)
                {
                    // ドメイン側\ ユーザー側
                    int separateIndex = this.UserName.IndexOf(@"\", StringComparison.OrdinalIgnoreCase);
                    // A backslash at index 1 or later splits at the first backslash, e.g. DOM\a\b
                    // gives Domain DOM and UserName a\b; a name starting with a backslash is kept
                    // whole as the user name.
                    string domainName = this.UserName.Substring(0, separateIndex);
                    string userName = this.UserName.Substring(separateIndex + 1, this.UserName.Length - separateIndex - 1);
                    // ドメインとユーザー名を分割して格納する
                    credential.Domain = domainName;
                    credential.UserName = userName;
                }
            }
            return credential;
        }

        #region ISerializable メンバ
        /// <summary>
        /// 定義ファイルファイル出力
        /// </summary>
        /// <param name="fileName"></param>
        public void Save(string fileName)
        {
            // XmlRoot names the root element, and because the class implements IXmlSerializable,
            // its content comes from WriteXml.
            XmlSerializer xs = new XmlSerializer(typeof(SharePointActionImpl));
            // StreamWriter replaces any existing file at fileName and writes UTF-8 text.
            using (StreamWriter sw = new StreamWriter(fileName))
            {
                xs.Serialize(sw, this);
            }
        }

        /// <summary>
        /// SetParameter
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void SetParameter(string name, object value)
        {
            // Always throws; settings change only through the typed properties or ReadXml.
            throw new NotSupportedException();
        }

        public Guid TypeId
        {
            get
            {
                // A new Guid is parsed from C_ACTION_TYPE_ID on each call, so every instance
                // reports the same type id.
                return new Guid(C_ACTION_TYPE_ID);
            }
        }

        public bool Cancel()
        {
            // Only sets the flag. The chunk loops in UploadFile and UploadFileBigFile and the file
            // loop in DoAction poll it, so cancellation takes effect after the current 2048-byte
            // chunk. Always returns true.
            this.isCanceled = true;
            return this.isCanceled;
        }
        #endregion /* ISerializable メンバ */

        #region IAction メンバ
        /// <summary>
        /// Raised from DoAction once per uploaded file, on the thread running DoAction, and only
        /// when there are subscribers.
        /// </summary>
        public event System.ComponentModel.ProgressChangedEventHandler ProgressChanged;
        #endregion

        #region IXmlSerializable メンバ

        public XmlSchema GetSchema()
        {
            // No schema is supplied, which IXmlSerializable permits.
            return null;
        }

        /// <summary>
        /// XmlReader
        /// </summary>
        /// <param name="reader">ｎXmlReader</param>
        public void ReadXml(XmlReader reader)
        {
            /// 版数
            Version actionVersion = new Version(C_action_version_1_0_0_0);
            // Holds the URI text until the version is known, because the URI is assigned only
            // after the whole body has been read.
            string headerUri = string.Empty;

            // Each handler reads the element whose name is its key and stores the value;
            // ReadFileBody receives the table together with the root element name.
            Dictionary<string, ReadElementHandler> methodDictionary = new Dictionary<string, ReadElementHandler>();
            methodDictionary.Add(C_NAME_NAME, delegate () { this.Name = XmlHelper.ReadString(reader, C_NAME_NAME); });
            methodDictionary.Add(C_VERSION_NAME, delegate () { actionVersion = new Version(XmlHelper.ReadString(reader, C_VERSION_NAME)); });
            methodDictionary.Add(C_ID_NAME, delegate () { this.Id = new Guid(XmlHelper.ReadString(reader, C_ID_NAME)); });
            methodDictionary.Add(C_USER_NAME, delegate () { this.UserName = XmlHelper.ReadString(reader, C_USER_NAME); });
            methodDictionary.Add(C_OVER_WRITE_NAME, delegate () { this.overwriteFile = XmlHelper.ReadBool(reader, C_OVER_WRITE_NAME); });
            // The password is decrypted on read, matching WriteXml, which encrypts it on write.
            methodDictionary.Add(C_PASSWORD_NAME, delegate () { this.Password = CryptoUtil.Decrypt(XmlHelper.ReadString(reader, C_PASSWORD_NAME)); });
            // The URI is decrypted here too, but it is assigned to TargetUri only after the
            // version check below.
            methodDictionary.Add(C_URI_NAME, delegate () { headerUri = CryptoUtil.Decrypt(XmlHelper.ReadString(reader, C_URI_NAME)); });
            // These flag elements are read only to consume them; their values are discarded.
            methodDictionary.Add(C_IS_CRYPT_PASSWORD, delegate () { XmlHelper.ReadBool(reader, C_IS_CRYPT_PASSWORD); });
            methodDictionary.Add(C_IS_CRYPT_URI, delegate () { XmlHelper.ReadBool(reader, C_IS_CRYPT_URI); });

            //------------------------------
            // Read File Body 
            //------------------------------
            XmlHelper.ReadFileBody(reader, methodDictionary, C_SHARE_POINT_ACTION_NAME);

            //------------------
            // Add Version check
            //------------------           
            if (actionVersion >= new Version(C_action_version_1_0_0_1))
            {
                // Versionが1_0_1以上のとき
                if (!this.isExport)
                {
                    // runtimeの場合
                    string runtimeUri = CryptoUtil.Decrypt(headerUri);
                    // In runtime mode an empty URI leaves TargetUri unchanged; in export mode,
                    // when IsExport is true, the URI is not assigned at all.
                    if (!string.IsNullOrEmpty(runtimeUri))
                    {
                        this.TargetUri = new System.Uri(runtimeUri);
                    }
                }
            }
            else
            {
                // predefined定義の場合
                if (this.usesLegacyEncoding)
                {
                    // For files older than C_action_version_1_0_0_1 the URI text is used as read
                    // unless UsesLegacyEncoding is set, in which case it goes through
                    // CryptoUtil.Decrypt again with C_ACTION_Credential_type_1_0_0_0.
                    headerUri = CryptoUtil.Decrypt(headerUri, C_ACTION_Credential_type_1_0_0_0);
                }
                // For older files TargetUri is always assigned, whatever IsExport is.
                this.TargetUri = new System.Uri(headerUri);
            }
        }

        /// <summary>
        /// XmlWriter
        /// </summary>
        /// <param name="writer">XmlWriter</param>
        public void WriteXml(XmlWriter writer)
        {
            // A null writer writes nothing and returns without error.
            if (writer == null)
            {
                return;
            }

            // The version written is always C_action_version_1_0_0_1, so a file saved here is read
            // back through the newer branch of ReadXml.
            writer.WriteElementString(C_VERSION_NAME, C_action_version_1_0_0_1);
            writer.WriteElementString(C_NAME_NAME, this.Name);
            writer.WriteElementString(C_ID_NAME, this.Id.ToString(C_ID_STRING));
            writer.WriteElementString(C_USER_NAME, this.UserName);
            XmlHelper.WriteBool(writer, C_OVER_WRITE_NAME, this.overwriteFile);
            // A null password or URI is written as the encryption of an empty string, so both
            // elements are always present.
            writer.WriteElementString(C_PASSWORD_NAME, CryptoUtil.Encrypt(this.Password ?? string.Empty));
            
            writer.WriteElementString(C_URI_NAME, CryptoUtil.Encrypt(this.TargetUri?.ToString() ?? string.Empty));

            // IsCryptPassword / IsCryptURI is no longer used but still required by PrinterProxy.exe.
            XmlHelper.WriteBool(writer, C_IS_CRYPT_PASSWORD, true);
            XmlHelper.WriteBool(writer, C_IS_CRYPT_URI, true);
        }

        #endregion /* IXmlSerializable メンバ */

        /// <summary>
        /// OPSファイル読み込み時、暗号化/復号化の要不要判定
        /// </summary>
        /// <param name="path">ファイルパス</param>
        /// <returns>bool true true、bool false false</returns>
        public bool HasExportProtectionRequiredInfo(string path)
        {
            XmlDocument doc = new XmlDocument();
            // With XmlResolver null, Load does not fetch external DTDs or entities.
            doc.XmlResolver = null;
            doc.Load(path);
            // The root must be named C_SHARE_POINT_ACTION_NAME, and only its direct children are
            // checked.
            XmlElement root = doc[C_SHARE_POINT_ACTION_NAME];
            foreach (XmlNode node in root)
            {
                // && binds tighter than ||, so this tests for a non-empty Password element or a
                // non-empty URI element; the first match returns true.
                if (node.Name == C_PASSWORD_NAME && !string.IsNullOrEmpty(node.InnerText) ||
                    node.Name == C_URI_NAME && !string.IsNullOrEmpty(node.InnerText))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// インポート処理時に、暗号化の要不要判定
        /// IsCryptPassword の要素がなければにインポート処理のため暗号化する
        /// </summary>
        /// <param name="file">ファイルパス</param>
        /// <returns>bool true コンバート処理終了</returns>
        public bool EncryptForImport(string file)
        {
            // CryptoUtil rewrites the file in place; the result is always true, and failures
            // surface only as exceptions.
            CryptoUtil.EncryptFile(file);
            return true;
        }

        /// <summary>
        /// エクスポート処理時に、復号化の要不要判定
        /// IsCryptPasswordの要素があるばあいにエクスポート処理のため復号化する
        /// </summary>
        /// <param name="file">ファイルパス</param>
        /// <returns>bool true コンバート処理終了</returns>
        public bool DecryptForExport(string file)
        {
            // As with EncryptForImport, the result is always true and failures surface only as
            // exceptions from CryptoUtil.
            CryptoUtil.DecryptFile(file);
            return true;
        }

        /// <summary>
        /// Connect
        /// </summary>
        /// <returns></returns>
        public bool TestConnection()
        {
            try
            {
                // This is inside the try, so a missing TargetUri or any other failure makes the
                // method return false instead of throwing.
                Uri fullUri = GetFormatUri(this.TargetUri);

                // Same single-label host rule as DoAction.
                if (fullUri != null && fullUri.Host.IndexOf(".") >= 0)
                {
                    return false;
                }

                // ユーザー名とパスワードを認証情報オブジェクトに格納しておく
                NetworkCredential credential = this.CreateCredential();

                // PROPFIND on the folder itself, with no body and no Depth header; any success
                // status counts as connected, and the response is disposed unread.
                using (WebResponse response = CreateMethod(fullUri, credential, string.Empty, "PROPFIND").GetResponse())
                {
                }
            }
            catch (WebException webExceptionEvent)
            {
                return false;
            }
            catch (InvalidOperationException ioe)
            {
                return false;
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion /* Method Of Class */
	}
}

/// <summary>
/// 要素読み込み処理
/// </summary>
internal delegate void ReadElementHandler();
