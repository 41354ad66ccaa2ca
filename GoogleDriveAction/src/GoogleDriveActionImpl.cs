/*
 * Uploads a queued list of local files to Google Drive as a configurable, XML-persisted action.
 * Login runs the OAuth flow through GoogleWebAuthorizationBroker, which keeps the token in the
 * nested FileDataStore under the roaming application data folder, and then builds the DriveService
 * that every Drive call here shares. DoAction logs in if there is no service yet. It then resolves
 * the destination folder id by matching folder names level by level from the root and creating any
 * that are missing, and uploads each file in turn. While it waits, it polls the cancellation flag
 * that Cancel sets from another thread. ReadXml and WriteXml round-trip the settings, passing the
 * tokens through RawDecrypt and RawEncrypt.
 */
namespace Mivolix.DocumentCapture.Action
{
    using Mivolix.Action;
    using Google.Apis.Auth.OAuth2;
    using Google.Apis.Auth.OAuth2.Flows;
    using Google.Apis.Auth.OAuth2.Responses;
    using Google.Apis.Drive.v3;
    using Google.Apis.Drive.v3.Data;
    using Google.Apis.Http;
    using Google.Apis.Json;
    using Google.Apis.Requests;
    using Google.Apis.Services;
    using Google.Apis.Upload;
    using Google.Apis.Util.Store;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// Implementation of the GoogleDrive Action
    /// </summary>
    [XmlRoot("GoogleDocAction")]
    public class GoogleDriveActionImpl : IAction, IXmlSerializable, IExportProtectionInfoProvider
    {
        #region Fields

        /// <summary>
        /// Drive client shared by every Drive call; null means not logged in (IsLoggedIn). Login
        /// sets it; Logout and Login's scope rejection clear it; the copy constructor shares the
        /// same instance.
        /// </summary>
        private DriveService _Drive_service;
        private UserCredential _Credential;

        /// <summary>
        /// Volatile because Cancel may run on another thread while DoAction and ProgressUpload_File
        /// check this flag every 100 ms.
        /// </summary>
        private volatile bool _IsCanceled;

        private string _AccessToken;
        private string _RefreshToken;
        private string _TokenType;

        private string _Folder;
        private Guid _Id;
        private string _Name;
        /// <summary>
        /// Replaced at the start of each DoAction so a cancellation from an earlier run does not
        /// carry over; its token goes to UploadAsync and to the login started by DoAction.
        /// </summary>
        private CancellationTokenSource _CancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Files queued by AddFile and uploaded by DoAction in insertion order; DoAction does not
        /// clear the list.
        /// </summary>
        private List<IFileInfo> _FileInfoList = new List<IFileInfo>();
        private ProgressChangedEventHandler _ProgressChanged;
        /// <summary>
        /// Login resets this to true and sets it false only when the granted token carries nothing
        /// but the read-only metadata scope.
        /// </summary>
        private bool _IsNeedScopeGranted = true;
        private bool _IsRootFolder = true;

        private const string SCOPE_DRIVE_READONLY = "https://www.googleapis.com/auth/drive.metadata.readonly";
        /// <summary>
        /// Scopes requested at login: read-only metadata plus DriveFile access, which limits writes
        /// to files the app creates or opens.
        /// </summary>
        private static readonly string[] _GoogleFileScopes = { SCOPE_DRIVE_READONLY, DriveService.Scope.DriveFile };
        private const string ACCESS_TOKEN = "AccessToken";
        private const string ACTION_NAME = "Name";
        private const string CLSID_GOOGLE_DRIVE_ACTION_IMPL = "{D6E2B268-AF8F-4ba2-B7B3-6931466675E1}";
        private const string CLSID_GOOGLE_FILE_RECEIVE_ACTION = "GoogleFileReceiveActionClsId";
        private const string FOLDER = "Folder";
        private const string ID = "Id";
        private const string IS_ROOT_FOLDER = "IsRootFolder";
        private const string REFRESH_TOKEN = "RefreshToken";
        private const string TOKEN_TYPE = "TokenType";
        private const string APISNAME = "ApplicationName";
        private const string CREDENTIAL_KEY = "user";
        private const string CLIENT_SECRETS_KEY = "CLIENT_SECRETS_KEY_PLACEHOLDER";
        private const string KEY_ROOT_FOLDER = "root";
        private const string PATH = "Path";
        /// <summary>
        /// Drive query matching non-trashed folders; Get_FolderID_fromPath appends
        /// QUERY_FOLDER_NAME_TEMPLATE with the escaped name as {0} and the parent id as {1}.
        /// </summary>
        private const string QUERY_FOLDER = "mimeType = 'application/vnd.google-apps.folder' and trashed = false";
        private const string QUERY_FOLDER_NAME_TEMPLATE = " and name = '{0}' and '{1}' in parents";
        /// <summary>
        /// Partial-response field list: only each file's id and name, plus the page token that
        /// drives the paging loop.
        /// </summary>
        private const string FILE_FIELDS = "nextPageToken,files(id, name)";
        private const string BASE_CLASS_VERSION = "1.1.0";
        private const string VERSION = "Version";

        #endregion

        #region Consturctor
        /// <summary>
        /// Initialize a new instance of the GoogleDriveActionImpl class
        /// </summary>
        public GoogleDriveActionImpl()
        {
            // Each new action gets a fresh id; ReadXml overwrites it when saved settings are
            // loaded.
            Id = Guid.NewGuid();
            TokenType = string.Empty;
            RefreshToken = string.Empty;
            AccessToken = string.Empty;
            Folder = string.Empty;
        }

        /// <summary>
        /// Copies the settings and shares the source's DriveService. The credential,
        /// IsNeedScopeGranted, file queue, progress handlers and cancellation source are not
        /// copied, so the copy starts with defaults for those.
        /// </summary>
        public GoogleDriveActionImpl(GoogleDriveActionImpl action)
        {
            Name = action.Name;
            Id = action.Id;
            AccessToken = action.AccessToken;
            RefreshToken = action.RefreshToken;
            TokenType = action.TokenType;
            Folder = action.Folder;
            IsRootFolder = action.IsRootFolder;
            this._Drive_service = action._Drive_service;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the AccessToken returned by Google
        /// </summary>
        protected string AccessToken
        {
            get { return this._AccessToken; }

            set { this._AccessToken = value; }
        }

        /// <summary>
        /// Gets or sets the RefreshToken returned by Google
        /// </summary>
        protected string RefreshToken
        {
            get { return this._RefreshToken; }

            set { this._RefreshToken = value; }
        }

        /// <summary>
        /// Gets or sets the AccessToken type returned by Google
        /// </summary>
        protected string TokenType
        {
            get { return this._TokenType; }

            set { this._TokenType = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the user has granted AccessToken to this app
        /// </summary>
        public bool HasAccessToken
        {
            get
            {
                try
                {
                    string datastoreDir = this.GetCredentialsPathPath();
                    // The token counts as present only if the directory holds the token file
                    // stored under CREDENTIAL_KEY. Any I/O error is treated as absent.
                    return Directory.Exists(datastoreDir) && Directory.GetFiles(datastoreDir, FileDataStore.BuildKey(CREDENTIAL_KEY, typeof(TokenResponse))).Count() > 0;
                }
                catch { }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the user has logged in
        /// </summary>
        public bool IsLoggedIn => _Drive_service != null;

        /// <summary>
        /// Gets or sets a value indicating whether app requires revocation
        /// </summary>
        public bool IsNeedScopeGranted
        {
            get { return _IsNeedScopeGranted; }
            set { _IsNeedScopeGranted = value; }
        }

        /// <summary>
        /// Gets or sets the name of the folder to which the files are uploaded
        /// </summary>
        public string Folder
        {
            get { return this._Folder; }
            set { this._Folder = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether files should be uploaded to the root folder
        /// </summary>
        public bool IsRootFolder
        {
            get { return _IsRootFolder; }
            set { _IsRootFolder = value; }
        }

        /// <summary>
        /// Gets or sets action Guid
        /// </summary>
        public Guid Id
        {
            get { return this._Id; }
            set { this._Id = value; }
        }

        /// <summary>
        /// Gets or sets the action name
        /// </summary>
        public string Name
        {
            get { return this._Name; }
            set { this._Name = value; }
        }

        /// <summary>
        /// Gets the id of this action
        /// </summary>
        public Guid TypeId
        {
            get { return new Guid(CLSID_GOOGLE_DRIVE_ACTION_IMPL); }
        }
        #endregion

        #region Utility

        /// <summary>
        /// Prepares a folder name for the single-quoted literal in a Drive query by prefixing a
        /// backslash to each slash, backslash, single quote and double quote; for example O'Brien/A
        /// becomes O\'Brien\/A. Other characters pass through unchanged, and a null value throws at
        /// value.Length.
        /// </summary>
        public static string EscapeStringValue(string value)
        {
            StringBuilder sb = new StringBuilder(value.Length);

            //Switch from a C# string to C# literal string equivalent: replace \ with \\, ' with \', and " with \"
            foreach (char c in value)
            {
                switch (c)
                {
                    case '/':
                        sb.AppendFormat("{0}{1}", '\\', '/');
                        break;
                    case '\\':
                        sb.AppendFormat("{0}{1}", '\\', '\\');
                        break;
                    case '\'':
                        sb.AppendFormat("{0}{1}", '\\', '\'');
                        break;
                    case '\"':
                        sb.AppendFormat("{0}{1}", '\\', '"');
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Get the path where the credential is stored in json format.
        /// </summary>
        /// <returns>Credential path where the credential is stored in json format.</returns>
        private string GetCredentialsPathPath()
        {
            // Roaming ApplicationData plus GOOGLE_CREDENTIAL_FOLDER. Login, HasAccessToken,
            // ContainOldScopeInCredentialFile and DeleteCredentialFile all use this same
            // directory, so they see the same stored token.
            string path = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                GoogleConstant.GOOGLE_CREDENTIAL_FOLDER);

            return path;
        }

        /// <summary>
        /// Uploads a file to the specified folder of Google Drive
        /// </summary>
        /// <param name="fileName">File name to upload</param>
        /// <param name="parentId">The parent folder to upload to</param>
        public void Upload(string fileName, string parentId)
        {
            // The Drive file gets only the base name of the local path and a single parent, either
            // a folder id or the "root" alias.
            Google.Apis.Drive.v3.Data.File body = new Google.Apis.Drive.v3.Data.File();
            body.Name = Path.GetFileName(fileName);
            body.Parents = new[] { parentId };

            using (var stream = System.IO.File.OpenRead(fileName))
            {
                // An extension that GetMimeType does not know yields an empty content type. The
                // stream stays open until ProgressUpload_File returns, which blocks until the
                // upload ends.
                var request = _Drive_service.Files.Create(body, stream, GetMimeType(Path.GetExtension(fileName)));
                ProgressUpload_File(request);
            }
        }

        private void ProgressUpload_File(FilesResource.CreateMediaUpload request)
        {
            // Starts the upload asynchronously and polls every 100 ms instead of awaiting, so that
            // a Cancel from another thread is noticed. On cancel, the token is cancelled to stop
            // the transfer and OperationCanceledException is thrown, which DoAction wraps in an
            // ActionException.
            var uploadTask = request.UploadAsync(_CancellationTokenSource.Token);
            while (!uploadTask.IsCompleted)
            {
                if (_IsCanceled)
                {
                    CancelToken();

                    throw new OperationCanceledException();
                }

                Thread.Sleep(100);
            }

            // Read only after the task has completed. Any final status other than Completed is
            // rethrown as a plain Exception carrying the upload's error message.
            if (uploadTask.Result.Status != UploadStatus.Completed)
            {
                throw new Exception(uploadTask.Result.Exception.Message);
            }
        }

        #endregion Utility
        /// <summary>
        /// Login to Google Drive asynchronously and return whether the user was able to log in
        /// </summary>
        /// <param name="token"><see cref="CancellationToken"/> for cancelling the Login event</param>
        /// <returns>Task resulting on true if the user was able to log in and false otherwise</returns>
        public async Task<bool> Login(CancellationToken token)
        {
            // Reset on every login; only the read-only-scope branch below sets it false.
            this.IsNeedScopeGranted = true;

            // The secrets text from SecretsProvider is passed through RawEncrypt with
            // CLIENT_SECRETS_KEY, and the result is parsed as client-secrets JSON by
            // GoogleClientSecrets.Load.
            var clientSecretsJson = SecretsProvider.GoogleCredentialsFileOfClientSide().RawEncrypt(CLIENT_SECRETS_KEY);
            // AuthorizeAsync reuses a token stored under the "user" key in the FileDataStore when
            // one exists, and otherwise runs browser consent. The token argument lets DoAction's
            // Cancel abort the wait.
            _Credential = await GoogleWebAuthorizationBroker.AuthorizeAsync(
                GoogleClientSecrets
                .Load(new MemoryStream(Encoding.UTF8.GetBytes(clientSecretsJson)))
                .Secrets,
                _GoogleFileScopes,
                CREDENTIAL_KEY,
                token,
                new FileDataStore(GetCredentialsPathPath(), true));

            // Granted scopes come back as one space-separated string. If the user granted only
            // read-only metadata, the token cannot upload. It is then revoked, its stored file
            // deleted and the state cleared, and false is returned with IsNeedScopeGranted false,
            // which separates this case from a normal login.
            string[] scopes = _Credential?.Token.Scope.Split(new char[] { ' ' });
            if (scopes?.Length == 1 && scopes.Contains(SCOPE_DRIVE_READONLY))
            {
                this.IsNeedScopeGranted = false;
               try
                {
                    await _Credential?.RevokeTokenAsync(token);
                }
                catch { }

                // Removing the stored token makes the next AuthorizeAsync ask for consent again
                // instead of reloading the same read-only token.
                await DeleteCredentialFile();

                _Credential = null;
                _Drive_service = null;

                return false;
            }
            else
            {
                // GOOGLE_DRIVE_BASE_URI (environment), when set, points the client at another Drive
                // service, such as the local one in stubs/GoogleDriveServer; otherwise it is Google's.
                _Drive_service = new DriveService(new BaseClientService.Initializer()
                {
                    HttpClientInitializer = _Credential,
                    ApplicationName = APISNAME,
                    BaseUri = Environment.GetEnvironmentVariable("GOOGLE_DRIVE_BASE_URI"),
                });

                return true;
            }
        }

        /// <summary>
        /// Logout from Google Drive asynchronously
        /// </summary>
        /// <param name="token"><see cref="CancellationToken"/> for cancelling the Logout event</param>
        /// <returns>Task which revoke GoogleDrive user credentials asynchronously</returns>
        public async Task Logout(CancellationToken token)
        {
            // Revocation errors are ignored so local state is always cleared. The stored token
            // file is left in place, so HasAccessToken can still be true after logout.
            try
            {
                await _Credential?.RevokeTokenAsync(token);
            }
            catch { }

            _Credential = null;
            _Drive_service = null;
        }

        /// <summary>
        /// Returns whether the credential file has the old scope for authorizing (full Drive scope)
        /// </summary>
        /// <returns>True if the stored token contains the full Drive scope</returns>
        public async Task<bool> ContainOldScopeInCredentialFile()
        {
            try
            {
                // Reads the stored TokenResponse through the same store that Login uses. Returns
                // true only when its scopes include the full Drive scope; a missing file, any read
                // error or other scopes give false.
                string datastoreDir = this.GetCredentialsPathPath();

                if (HasAccessToken)
                {
                    TokenResponse credentialInfo = await new FileDataStore(datastoreDir, true)?.GetAsync<TokenResponse>(CREDENTIAL_KEY);

                    var scopes = credentialInfo?.Scope.Split(new char[] { ' ' });
                    if (scopes != null && scopes.Contains(DriveService.Scope.Drive))
                    {
                        return true;
                    }
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Deletes Google credential file asynchronously
        /// </summary>
        /// <returns>Task which delete GoogleDrive credential file</returns>
        public async Task DeleteCredentialFile()
        {
            try
            {
                string datastoreDir = this.GetCredentialsPathPath();

                // Deletes only the TokenResponse entry stored under "user"; any error is
                // swallowed, so callers cannot tell whether the file was removed.
                if (HasAccessToken)
                {
                    var dataStore = new FileDataStore(datastoreDir, true);
                    await dataStore?.DeleteAsync<TokenResponse>(CREDENTIAL_KEY);
                }
            }
            catch { }
        }

        /// <summary>
        /// Enumerate all folders of the drive
        /// </summary>
        public IEnumerable<DirectoryInfo> GetFolderList()
        {
            try
            {
                // Any Drive error yields an empty array. When not logged in, the result is an
                // empty list because Get_FolderID_fromPath skips the query when there is no
                // service.
                return GetDirectoriesBelongToOwner();
            }
            catch { }

            return new DirectoryInfo[0];
        }

        /// <summary>
        /// Adds a file to the list of files to be uploaded
        /// </summary>
        /// <param name="fileInfo">File to upload</param>
        public void AddFile(IFileInfo fileInfo)
        {
            this._FileInfoList.Add(fileInfo);
        }

        /// <summary>
        /// Cancels the action execution
        /// </summary>
        /// <returns>True if successfully canceled</returns>
        public bool Cancel()
        {
            // Sets the flag that the polling loops check and cancels the token so that an
            // in-flight upload or login stops too. Returns true in every case.
            this._IsCanceled = true;
            CancelToken();
            return true;
        }

        private void CancelToken()
        {
            try
            {
                // The check skips a second Cancel on an already cancelled source; any exception
                // from Cancel is ignored.
                if (_CancellationTokenSource?.IsCancellationRequested == false)
                {
                    _CancellationTokenSource.Cancel();
                }
            }
            catch { }
        }

        /// <summary>
        /// Creates the directory path under the given parent folder
        /// </summary>
        /// <param name="path">Remaining path</param>
        /// <returns>DirectoryInfo object of the directory created</returns>
        private DirectoryInfo CreateDestination(string parentId, string path)
        {
            // Always creates new folders and never searches for existing ones. Each path item
            // becomes a folder under the previous one's id; for parentId "root" and path "A\B", A
            // is created under root, then B under A, and B's id is returned. If a create fails,
            // the chain stops and the id of the last folder created, or the original parent, is
            // returned.
            path = path.TrimEnd(Path.DirectorySeparatorChar);
            path = path.Trim();

            string[] pathItems = path.Split(Path.DirectorySeparatorChar);

            try
            {
                if (pathItems.Length > 0)
                {
                    Google.Apis.Drive.v3.Data.File media;

                    foreach (string pathItem in pathItems)
                    {
                        media = new Google.Apis.Drive.v3.Data.File
                        {
                            Name = pathItem,
                            MimeType = "application/vnd.google-apps.folder",
                            Parents = new List<string> { parentId },
                        };

                        var request = _Drive_service.Files.Create(media);

                        request.Fields = "id";
                        parentId = request.Execute().Id;
                    }
                }
            }
            catch
            { }

            // Only Id is filled in; callers read just the Id.
            return new DirectoryInfo(string.Empty, parentId);
        }

        /// <summary>
        /// Gets the Google drive directory id from the path
        /// </summary>
        /// <param name="path">User input path</param>
        /// <returns>Directory id of the found directory</returns>
        private string GetDestinationId(string input)
        {
            // Starts from the "root" alias. An empty input, an empty resolved id or any exception
            // all leave the destination at the Drive root.
            string result = KEY_ROOT_FOLDER;

            try
            {
                if (!string.IsNullOrEmpty(input))
                {
                    var directory = GetDestinationDirectory(KEY_ROOT_FOLDER, input, 0);
                    if (directory == null)
                    {
                        // GetDestinationDirectory returns null only when the first path item is
                        // blank after trimming, for example "\A" or a whitespace-only path. In
                        // that case the whole input is created under root.
                        directory = CreateDestination(KEY_ROOT_FOLDER, input);
                    }

                    result = directory.Id;
                }

                if (string.IsNullOrEmpty(result))
                {
                    result = KEY_ROOT_FOLDER;
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Try to get directory info from the given path. Creates directories if missing.
        /// </summary>
        /// <param name="target">Target directory</param>
        /// <param name="path">Remaining path</param>
        /// <param name="depth">Current target folder depth</param>
        /// <returns>Directory info object of the found directory</returns>
        private DirectoryInfo GetDestinationDirectory(string parentId, string path, int depth)
        {
            // Matches one level per call: it finds folders named pathItems[0] under parentId, then
            // recurses into each match with the rest of the path. Example: for "A\B\C", where A
            // exists and B does not, depth 1 finds no B and returns null. Back at depth 0, B and C
            // are created under the first A. If A is missing, depth 0 creates all of "A\B\C" under
            // root.
            path = path.TrimEnd(Path.DirectorySeparatorChar);
            path = path.Trim();

            string[] pathItems = path.Split(Path.DirectorySeparatorChar);

            if (pathItems.Length > 0 && pathItems[0].Trim().Length > 0)
            {
                //Get all directories named like the top level path item
                var childrenDirInfos = Get_FolderID_fromPath(parentId, pathItems[0].Trim());

                //Join all but top level
                if (pathItems.Length > 1)
                {
                    var newPathBuilder = new StringBuilder();
                    for (int i = 1; i < pathItems.Length; i++)
                    {
                        newPathBuilder.Append(pathItems[i]);
                        // The rebuilt remainder keeps a trailing separator; the TrimEnd at the
                        // start of the recursive call removes it.
                        newPathBuilder.Append(Path.DirectorySeparatorChar);
                    }

                    foreach (var childDirInfo in childrenDirInfos)
                    {
                        var directoryInfo = GetDestinationDirectory(childDirInfo.Id, newPathBuilder.ToString(), depth + 1);
                        if (directoryInfo != null)
                        {
                            return directoryInfo;
                        }
                    }
                    // No same-named child contains the rest of the path, so the remainder is
                    // created under the first match. With duplicate folder names, which one counts
                    // as first depends on the order Drive returned them.
                    if (childrenDirInfos.Count() > 0)
                    {
                        return CreateDestination(childrenDirInfos.First().Id, newPathBuilder.ToString());
                    }
                }
                else
                {
                    if (childrenDirInfos.Count() > 0)
                    {
                        return childrenDirInfos.First();
                    }
                }

                // Only the top level creates the full path. Deeper levels return null so that the
                // caller can try the next same-named sibling first.
                if (depth == 0)
                {
                    return CreateDestination(KEY_ROOT_FOLDER, path);
                }
            }

            return null;
        }

        /// <summary>
        /// Enumerate all folders of the drive
        /// </summary>
        private IEnumerable<DirectoryInfo> GetDirectoriesBelongToOwner()
        {
            // With an empty name, no name or parent filter is added, so this returns every
            // non-trashed folder the granted scopes can see, not just children of the root.
            return Get_FolderID_fromPath(KEY_ROOT_FOLDER, string.Empty);
        }

        /// <summary>
        /// Enumerate folders, optionally only those with the given name directly under parentId
        /// </summary>
        /// <param name="path">Folder name to look for</param>
        private IEnumerable<DirectoryInfo> Get_FolderID_fromPath(string parentId, string path)
        {
            // Fetches results in pages of 10 and collects the folders from each page until
            // NextPageToken is null. When there is no service, it returns an empty list without
            // any request.
            List<DirectoryInfo> directoryInfos = new List<DirectoryInfo>();

            DriveService service = this._Drive_service;
            if (service != null)
            {
                string pageToken = null;
                do
                {
                    var request = service?.Files.List();

                    request.PageSize = 10;
                    request.Fields = FILE_FIELDS;
                    request.PageToken = pageToken;

                    // Example: name "Scans" under "root" gives the base query followed by " and
                    // name = 'Scans' and 'root' in parents". Only the name is escaped; parentId is
                    // inserted as given.
                    var query = string.Format(QUERY_FOLDER);

                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        query += string.Format(QUERY_FOLDER_NAME_TEMPLATE, EscapeStringValue(path), parentId);
                    }

                    request.Q = query;

                    var result = request.Execute();

                    IList<Google.Apis.Drive.v3.Data.File> files = result.Files;

                    if (files != null && files.Count > 0)
                    {
                        directoryInfos.AddRange(files.Select(x => new DirectoryInfo(x.Name, x.Id)));
                    }

                    pageToken = result.NextPageToken;

                } while (pageToken != null);
            }

            return directoryInfos;
        }

        /// <summary>
        /// Executes the file sending
        /// </summary>
        public void DoAction()
        {
            // Each run starts with a clear flag and a fresh token source, so an earlier Cancel
            // does not stop this run.
            this._IsCanceled = false;

            _CancellationTokenSource = new CancellationTokenSource();

            try
            {
                if (this._Drive_service == null)
                {
                    // Login runs on the thread pool and is polled every 100 ms for cancellation.
                    // If it returns false or faults, the task still completes and _Drive_service
                    // stays null. Each queued file then fails with an ActionException below; an
                    // empty queue finishes without error.
                    var task = Task.Run(LoginAsync);

                    while (!task.IsCompleted)
                    {
                        Thread.Sleep(100);

                        if (this._IsCanceled)
                        {
                            CancelToken();

                            throw new OperationCanceledException();
                        }
                    }
                }

                // In root mode, Folder is cleared so that per-file subfolders resolve from the
                // root; the previously set folder name is lost from this instance.
                if (IsRootFolder)
                {
                    Folder = string.Empty;
                }

                // Resolved once for the whole run, and may create folders on Drive.
                string folderPath = GetDestinationId(Folder);

                int complete = 0;

                foreach (var info in this._FileInfoList)
                {
                    string fileName = info.FileName;

                    if (this._IsCanceled)
                    {
                        CancelToken();

                        throw new OperationCanceledException();
                    }

                    try
                    {
                        if (_Drive_service == null)
                        {
                            throw new ActionException(SecretsProvider.GoogleClientAuthenticationException());
                        }

                        string targetFolderPath = folderPath;
                        try
                        {
                            // A per-file Path property names a subfolder relative to Folder, or
                            // relative to root when Folder is empty; for example, Folder "Scans"
                            // and Path "Invoices" resolve "Scans\Invoices". Any failure here falls
                            // back to the base folder.
                            var subfolder = info.GetProperty(GoogleDriveActionImpl.PATH) as string;
                            if (!string.IsNullOrEmpty(subfolder))
                            {
                                if (string.IsNullOrEmpty(Folder))
                                {
                                    targetFolderPath = GetDestinationId(subfolder);
                                }
                                else
                                {
                                    targetFolderPath = GetDestinationId(Path.Combine(Folder, subfolder));
                                }
                            }
                        }
                        catch { }

                        Upload(fileName, targetFolderPath);

                        // Reported after each upload, but the count is taken before the increment.
                        // With 4 files, the values are 0, 25, 50 and 75, computed by integer
                        // division.
                        _ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(100 * complete / _FileInfoList.Count, null));

                        complete++;
                    }
                    catch (Exception e)
                    {
                        // Any per-file failure aborts the remaining files. A cancellation raised
                        // during an upload is also caught here and wrapped, then wrapped again by
                        // the outer catch, while one raised between files is wrapped only by the
                        // outer catch.
                        throw new ActionException(SecretsProvider.GoogleClientAuthenticationException() + "\r\n\r\n" + e.Message + "\r\n\r\nPlease try again or log out of GoogleDrive.", e);
                    }
                }
            }
            catch (Exception e)
            {
                throw new ActionException(e.Message, e);
            }
        }

        #region IAction members
        /// <summary>
        /// Occurs when status has changed
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged
        {
            add
            {
                // Lock-free add: it combines the delegates and publishes them with
                // CompareExchange, retrying if another thread changed the handler list in the
                // meantime, so no subscription is lost.
                ProgressChangedEventHandler handler = this._ProgressChanged;
                ProgressChangedEventHandler initialHandler;
                do
                {
                    initialHandler = handler;
                    ProgressChangedEventHandler newHandler = (ProgressChangedEventHandler)Delegate.Combine(initialHandler, value);
                    handler = Interlocked.CompareExchange(ref this._ProgressChanged, newHandler, initialHandler);

                } while (handler != initialHandler);
            }

            remove
            {
                ProgressChangedEventHandler handler = this._ProgressChanged;
                ProgressChangedEventHandler initialHandler;
                do
                {
                    initialHandler = handler;
                    ProgressChangedEventHandler newHandler = (ProgressChangedEventHandler)Delegate.Remove(initialHandler, value);
                    handler = Interlocked.CompareExchange(ref this._ProgressChanged, newHandler, initialHandler);

                } while (handler != initialHandler);
            }
        }

        public void Save(string fileName)
        {
            // Because the type implements IXmlSerializable, the serializer calls WriteXml under
            // the GoogleDocAction root element. Any existing file at fileName is overwritten.
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(GoogleDriveActionImpl));

            using (StreamWriter streamWriter = new StreamWriter(fileName))
            {
                serializer.Serialize(streamWriter, this);
            }
        }

        /// <summary>
        /// Parameters are accepted and ignored.
        /// </summary>
        public void SetParameter(string name, object value)
        {
        }
        #endregion IAction members

        #region IXmlSerializable

        /// <summary>
        /// Returns the MIME type of a file extension
        /// </summary>
        /// <param name="extension">File extension including the dot</param>
        /// <returns>MIME type, or an empty string if the extension is unknown</returns>
        private string GetMimeType(string extension)
        {
            // The extension must include the dot, as Path.GetExtension returns it, and is compared
            // ordinally and case-insensitively; anything unlisted gives an empty string.
            if (String.Compare(extension, ".jpg", StringComparison.OrdinalIgnoreCase) == 0)
                return "image/jpeg";
            if (String.Compare(extension, ".jpeg", StringComparison.OrdinalIgnoreCase) == 0)
                return "image/jpeg";
            if (String.Compare(extension, ".jpe", StringComparison.OrdinalIgnoreCase) == 0)
                return "image/jpeg";
            if (String.Compare(extension, ".png", StringComparison.OrdinalIgnoreCase) == 0)
                return "image/png";
            if (String.Compare(extension, ".tif", StringComparison.OrdinalIgnoreCase) == 0)
                return "image/tiff";
            if (String.Compare(extension, ".tiff", StringComparison.OrdinalIgnoreCase) == 0)
                return "image/tiff";
            if (String.Compare(extension, ".pdf", StringComparison.OrdinalIgnoreCase) == 0)
                return "application/pdf";
            if (String.Compare(extension, ".txt", StringComparison.OrdinalIgnoreCase) == 0)
                return "application/txt";
            if (String.Compare(extension, ".csv", StringComparison.OrdinalIgnoreCase) == 0)
                return "application/csv";
            if (String.Compare(extension, ".xml", StringComparison.OrdinalIgnoreCase) == 0)
                return "application/xml";

            return string.Empty;
        }

        /// <see cref="IXmlSerializable.GetSchema()"/>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <see cref="IXmlSerializable.ReadXml()"/>
        public void ReadXml(XmlReader reader)
        {
            var version = new Version(BASE_CLASS_VERSION);
            var sectionReaders = new Dictionary<string, ActionCallback>();

            // Each handler reads the text of the element with that name; Version is accepted and
            // its value discarded.
            sectionReaders.Add(VERSION, () => { });
            sectionReaders.Add(ACTION_NAME, () => { Name = reader.ReadString(); });
            // new Guid accepts the braced "B" form that WriteXml writes, and bool.Parse accepts
            // the "True" and "False" text that bool.ToString produces.
            sectionReaders.Add(ID, () => { Id = new Guid(reader.ReadString()); });
            // RawDecrypt is applied to the token text that WriteXml stored through RawEncrypt.
            sectionReaders.Add(ACCESS_TOKEN, () => { AccessToken = reader.ReadString().RawDecrypt(); });
            sectionReaders.Add(REFRESH_TOKEN, () => { RefreshToken = reader.ReadString().RawDecrypt(); });
            sectionReaders.Add(TOKEN_TYPE, () => { TokenType = reader.ReadString(); });
            sectionReaders.Add(FOLDER, () => { Folder = reader.ReadString(); });
            sectionReaders.Add(IS_ROOT_FOLDER, () => { IsRootFolder = bool.Parse(reader.ReadString()); });

            XmlReadHelper.ReadXml(reader, sectionReaders, CLSID_GOOGLE_FILE_RECEIVE_ACTION);
        }

        /// <see cref="IXmlSerializable.WriteXml()"/>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                return;
            }

            // Null tokens are written as RawEncrypt of an empty string. Folder is written empty in
            // root mode, matching DoAction's behaviour.
            writer.WriteElementString(VERSION, BASE_CLASS_VERSION);
            writer.WriteElementString(ACTION_NAME, Name);
            writer.WriteElementString(ID, Id.ToString("B"));
            writer.WriteElementString(ACCESS_TOKEN, (AccessToken ?? string.Empty).RawEncrypt());
            writer.WriteElementString(REFRESH_TOKEN, (RefreshToken ?? string.Empty).RawEncrypt());
            writer.WriteElementString(TOKEN_TYPE, TokenType);
            writer.WriteElementString(FOLDER, IsRootFolder ? string.Empty : Folder);
            writer.WriteElementString(IS_ROOT_FOLDER, IsRootFolder.ToString());
        }
        #endregion IXmlSerializable

        #region IExportProtectionInfoProvider

        /// <summary>
        ///  Indicates whether the passworf must be serialized for the given path
        /// </summary>
        /// <param name="path">Path of the file to export</param>
        /// <returns>True if needed</returns>
        public bool HasExportProtectionRequiredInfo(string path)
        {
            // Returns false for any path.
            return false;
        }

        /// <summary>
        /// Encrypts the info contained in the provided path
        /// </summary>
        /// <param name="file">File generated in export process</param>
        /// <returns>True if success</returns>
        public bool EncryptForImport(string file)
        {
            // Runs EncryptFile on the given path and returns false.
            file.EncryptFile();
            return false;
        }

        /// <summary>
        /// Decrypts the info contained in the provided path
        /// </summary>
        /// <param name="file">File generated in export process</param>
        /// <returns>True if success</returns>
        public bool DecryptForExport(string file)
        {
            // Runs DecryptFile on the given path and returns false.
            file.DecryptFile();
            return false;
        }
        #endregion IExportProtectionInfoProvider

        /// <summary>
        /// Logs in with the cancellation token of the current execution
        /// </summary>
        private async Task LoginAsync()
        {
            // Uses the current run's token so that Cancel during DoAction also stops the
            // authorization wait.
            await Login(_CancellationTokenSource.Token);
        }

        #region Parse credential.json file

        /// <summary>
        /// An IDataStore that keeps each entry as a separate file in one directory. The file is
        /// named by BuildKey and holds JSON passed through RawEncrypt. Login, HasAccessToken,
        /// ContainOldScopeInCredentialFile and DeleteCredentialFile all go through it.
        /// </summary>
        private sealed class FileDataStore : IDataStore
        {
            private readonly string m_datastorePath;

            public FileDataStore(string directory, bool directoryIsNaxtualName = false)
            {
                // When the flag is true, the directory is used as given; otherwise it is placed
                // under GetTempPath. Every construction in this class passes true. The directory
                // is created here, so even read-only checks create it.
                this.m_datastorePath = directoryIsNaxtualName ? directory : Path.Combine(GetTempPath(), directory);
                if (!System.IO.Directory.Exists(this.m_datastorePath))
                {
                    System.IO.Directory.CreateDirectory(this.m_datastorePath);
                }
            }

            /// <summary>
            /// One completed task reused as the result of the synchronous operations.
            /// </summary>
            private static readonly Task done = Task.FromResult(0);
            /// <inheritdoc />
            public Task ClearAsync()
            {
                if (System.IO.Directory.Exists(this.m_datastorePath))
                {
                    // Deleting and recreating the directory removes every stored entry while
                    // keeping the store usable.
                    System.IO.Directory.Delete(this.m_datastorePath, true);
                    System.IO.Directory.CreateDirectory(this.m_datastorePath);
                }
                return done;
            }

            /// <inheritdoc />
            public Task DeleteAsync<T>(string key)
            {
                if (string.IsNullOrEmpty(key))
                {
                    throw new ArgumentException("Key MUST have a value");
                }
                string filePath = Path.Combine(this.m_datastorePath, BuildKey(key, typeof(T)));
                if (System.IO.File.Exists(filePath))
                {
                    System.IO.File.Delete(filePath);
                }
                return done;
            }

            /// <summary>
            /// An internal static method to get the temporary path.
            /// </summary>
            /// <returns>Local application folder e.g %LocalAppData%</returns>
            private string GetTempPath()
            {
                // GOOGLE_DOC_CAPTURE_ON_WINDOWS overrides the location. Otherwise the path is
                // PROGRAMDATA, or two levels above LOCALAPPDATA plus ProgramData, followed by
                // fixed subfolders. Without LOCALAPPDATA, this throws
                // PlatformNotSupportedException.
                string temporaryPath = Environment.GetEnvironmentVariable("GOOGLE_DOC_CAPTURE_ON_WINDOWS");

                if (!string.IsNullOrEmpty(temporaryPath))
                {
                    return temporaryPath;
                }

                var localApplicationData = Environment.GetEnvironmentVariable("LOCALAPPDATA");
                if (!string.IsNullOrEmpty(localApplicationData))
                {
                    var programData = Environment.GetEnvironmentVariable("PROGRAMDATA");

                    if (string.IsNullOrEmpty(programData))
                    {
                        programData = Path.Combine(localApplicationData, "..", "..", "ProgramData");
                    }

                    return Path.Combine(programData, "Mivolix", "DocCapW");
                }

                throw new PlatformNotSupportedException("This environment does not support");
            }

            /// <inheritdoc />
            public Task<T> GetAsync<T>(string key)
            {
                if (string.IsNullOrEmpty(key))
                {
                    throw new ArgumentException("Key MUST have a value");
                }

                // A missing file resolves to default(T), null for TokenResponse, which
                // AuthorizeAsync treats as having no stored token. A decryption failure is
                // swallowed and leaves the text empty; deserialization errors are returned as a
                // faulted task rather than thrown.
                var tcs = new TaskCompletionSource<T>();
                var filePath = Path.Combine(this.m_datastorePath, BuildKey(key, typeof(T)));
                if (System.IO.File.Exists(filePath))
                {
                    try
                    {
                        var json = string.Empty;
                        try
                        {
                            json = System.IO.File.ReadAllText(filePath).RawDecrypt();
                        }
                        catch { }

                        tcs.SetResult(NewtonsoftJsonSerializer.Instance.Deserialize<T>(json));
                    }
                    catch (Exception ex)
                    {
                        tcs.SetException(ex);
                    }
                }
                else
                {
                    tcs.SetResult(default(T));
                }
                return tcs.Task;
            }

            /// <summary>Creates a unique stored key based on the key and the class type.</summary>
            /// <param name="key">The object key.</param>
            /// <param name="t">The type to store or retrieve.</param>
            public static string BuildKey(string key, Type t)
            {
                // Example: key "user" with TokenResponse gives
                // "Google.Apis.Auth.OAuth2.Responses.TokenResponse-user", the name that
                // HasAccessToken searches for.
                return string.Format("{0}-{1}", t.FullName, key);
            }

            /// <inheritdoc />
            public Task StoreAsync<T>(string key, T value)
            {
                if (string.IsNullOrEmpty(key))
                {
                    throw new ArgumentException("Key MUST have a value");
                }
                // Serializes to JSON and writes it through RawEncrypt, overwriting any previous
                // entry; GetAsync applies RawDecrypt when reading it back.
                var serialized = NewtonsoftJsonSerializer.Instance.Serialize(value);
                System.IO.File.WriteAllText(Path.Combine(this.m_datastorePath, BuildKey(key, typeof(T))), serialized.RawEncrypt());
                return done;
            }
        }
        #endregion
    }
}
