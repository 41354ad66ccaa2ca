using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Mivolix.DocumentCaptureCore;

namespace Mivolix.Action.Ftp;

[XmlRoot("FtpAction")]
public class FtpActionImpl : IXmlSerializable, IAction, IExportProtectionInfoProvider
{
	/// <summary>
	/// Set to a new Guid by the constructor and replaced by the Id element when ReadXml runs.
	/// </summary>
	private Guid id;

	private string actionName;

	/// <summary>
	/// FTP base address; getDestinationUri adds a trailing slash before it is used for relative
	/// lookups.
	/// </summary>
	private Uri uri;

	private bool deleteFileAfterSend;

	private string _user_name;

	private string _password;

	private bool _overwrite_file;

	private bool _create_folder;

	private bool _use_ssl;

	private bool _use_passive;

	/// <summary>
	/// 0 selects the FTP branch of DoAction and 1 the SFTP branch; any other value makes DoAction
	/// only log.
	/// </summary>
	private int _protocol;

	private string _host;

	/// <summary>
	/// Used only on the SFTP command lines; on the FTP path the port comes from the destination
	/// URI.
	/// </summary>
	private string _port;

	/// <summary>
	/// Turned into the remote base directory by CombinePath, for example "FtpActionDir" becomes
	/// "/FtpActionDir/".
	/// </summary>
	private string _sftp_path;

	private bool _has_confirmed_settings;

	/// <summary>
	/// When true, ReadXml leaves Destination, Host and Password exactly as they were stored.
	/// </summary>
	private bool _is_exported;

	private bool _is_import_export;

	/// <summary>
	/// Queue that DoAction reads in order; DoAction does not clear it.
	/// </summary>
	private List<IFileInfo> _files = new List<IFileInfo>();

	/// <summary>
	/// Reset at the start of each protocol branch of DoAction and set by Cancel.
	/// </summary>
	private bool _canceled;

	/// <summary>
	/// Backing delegate for ProgressChanged, swapped without locks by the event accessors.
	/// </summary>
	private ProgressChangedEventHandler? _progressChanged;

	public static string appPath = Assembly.GetEntryAssembly().Location;

	/// <summary>
	/// Path of the external executable used for SFTP, placed in the entry assembly's folder.
	/// </summary>
	public static string exePath = Path.GetDirectoryName(appPath) + "/WinSCP";

	public static string ftpActionDirectoryPath = Path.Combine(Path.GetDirectoryName(appPath), "FtpAction");

	/// <summary>
	/// Defaults are a loopback FTP destination, an anonymous user with an empty password, SFTP port
	/// 22 with base "/FtpActionDir", the FTP protocol, folder creation on and delete-after-send on.
	/// </summary>
	public FtpActionImpl()
	{
		deleteFileAfterSend = true;
		_user_name = "Anonymous";
		_password = string.Empty;
		id = Guid.NewGuid();
		_use_passive = false;
		uri = new Uri("ftp://127.0.0.1/");
		_host = "127.0.0.1";
		_port = "22";
		_protocol = 0;
		_sftp_path = "/FtpActionDir";
		_create_folder = true;
	}

	public XmlSchema GetSchema()
	{
		return null;
	}

	public void ReadXml(XmlReader reader)
	{
		// Maps each element name to a handler that XmlHelpers.ReadElements calls. Destination is
		// only kept as a string here, because whether and how to decrypt it depends on the version
		// and the export flag, and those may be read after it.
		Dictionary<string, VoidCallback> elementReaders = new Dictionary<string, VoidCallback>();
		Version version = new Version("0.0.0.0");
		string destinationString = string.Empty;
		elementReaders.Add("Version", delegate
		{
			version = new Version(reader.ReadElementContentAsString());
		});
		elementReaders.Add("SerializeVersion", delegate
		{
			version = new Version(reader.ReadElementContentAsString());
		});
		elementReaders.Add("Name", delegate
		{
			Name = reader.ReadElementContentAsString();
		});
		elementReaders.Add("Id", delegate
		{
			Id = new Guid(reader.ReadElementContentAsString());
		});
		elementReaders.Add("Destination", delegate
		{
			destinationString = reader.ReadElementContentAsString();
		});
		elementReaders.Add("UserName", delegate
		{
			UserName = reader.ReadElementContentAsString();
		});
		elementReaders.Add("Password", delegate
		{
			Password = reader.ReadElementContentAsString();
		});
		elementReaders.Add("OverwriteFile", delegate
		{
			OverwriteFie = Convert.ToBoolean(reader.ReadElementContentAsString());
		});
		elementReaders.Add("CreateFolder", delegate
		{
			CreateFolder = Convert.ToBoolean(reader.ReadElementContentAsString());
		});
		elementReaders.Add("UseSsl", delegate
		{
			UseSsl = Convert.ToBoolean(reader.ReadElementContentAsString());
		});
		elementReaders.Add("UsePassive", delegate
		{
			UsePassive = Convert.ToBoolean(reader.ReadElementContentAsString());
		});
		elementReaders.Add("Host", delegate
		{
			Host = reader.ReadElementContentAsString();
		});
		elementReaders.Add("Port", delegate
		{
			Port = reader.ReadElementContentAsString();
		});
		elementReaders.Add("SftpPath", delegate
		{
			SftpPath = reader.ReadElementContentAsString();
		});
		elementReaders.Add("Protocol", delegate
		{
			Protocol = Convert.ToInt32(reader.ReadElementContentAsString());
		});
		elementReaders.Add("hasConfirmedSettings", delegate
		{
			hasConfirmedSettings = Convert.ToBoolean(reader.ReadElementContentAsString());
		});
		elementReaders.Add("_is_exported", delegate
		{
			_is_exported = Convert.ToBoolean(reader.ReadElementContentAsString());
		});
		XmlHelpers.ReadElements(reader, elementReaders, "FtpAction");
		if (version >= new Version("1.0.2.0"))
		{
			if (!IsExport)
			{
				string decryptedText = ConfigEncryption.UnprotectForUser(destinationString);
				// If unprotecting yields an empty string, DestinationUri keeps its earlier value,
				// which is the constructor's loopback default on a fresh instance.
				if (!string.IsNullOrEmpty(decryptedText))
				{
					DestinationUri = new Uri(decryptedText);
				}
				Host = ConfigEncryption.UnprotectForUser(Host);
				Password = ConfigEncryption.UnprotectForUser(Password);
			}
		}
		else
		{
			// UsesLegacyHostFormat is not read from the XML, so it only takes effect if it is set
			// before ReadXml is called.
			if (UsesLegacyHostFormat)
			{
				destinationString = ConfigEncryption.DecryptText(destinationString, "18Mis8Xbnp2p");
				Host = ConfigEncryption.DecryptText(Host, "18Mis8Xbnp2p");
			}
			// An empty legacy destination makes the Uri constructor throw a UriFormatException.
			DestinationUri = new Uri(destinationString);
		}
	}

	public void WriteXml(XmlWriter writer)
	{
		if (writer == null)
		{
			return;
		}
		// This version tag sends ReadXml down the protected branch on the next load.
		writer.WriteElementString("SerializeVersion", "1.0.2.0");
		writer.WriteElementString("Name", Name);
		// A null destination is written as a protected empty string, which ReadXml then skips
		// because it decrypts to empty.
		writer.WriteElementString("Destination", ConfigEncryption.ProtectForUser(DestinationUri?.ToString() ?? string.Empty));
		writer.WriteElementString("UserName", UserName);
		writer.WriteElementString("Password", ConfigEncryption.ProtectForUser(Password ?? string.Empty));
		// The "N" format is 32 hex digits without hyphens, which the Guid string constructor in
		// ReadXml accepts.
		writer.WriteElementString("Id", Id.ToString("N"));
		XmlHelpers.WriteBoolElement(writer, "OverwriteFile", OverwriteFie);
		XmlHelpers.WriteBoolElement(writer, "CreateFolder", CreateFolder);
		XmlHelpers.WriteBoolElement(writer, "UseSsl", UseSsl);
		XmlHelpers.WriteBoolElement(writer, "UsePassive", UsePassive);
		writer.WriteElementString("Host", ConfigEncryption.ProtectForUser(Host ?? string.Empty));
		writer.WriteElementString("Port", Port);
		writer.WriteElementString("SftpPath", SftpPath);
		writer.WriteElementString("Protocol", Protocol.ToString());
		// hasConfirmedSettings is always written as true, whatever its current value is.
		XmlHelpers.WriteBoolElement(writer, "hasConfirmedSettings", true);
		// Destination, Password and Host above are protected whatever this flag says; ReadXml
		// skips unprotecting them when the flag is true.
		XmlHelpers.WriteBoolElement(writer, "_is_exported", IsExport);
	}

	/// <summary>
	/// Fixed identifier, the same for every instance, unlike Id.
	/// </summary>
	public Guid TypeId => new Guid("9B98A4C6-FAF2-4DFF-9E63-5393B6DE8029");

	public Guid Id
	{
		get
		{
			return id;
		}
		set
		{
			id = value;
		}
	}

	public string Name
	{
		get
		{
			return actionName;
		}
		set
		{
			actionName = value;
		}
	}

	public Uri DestinationUri
	{
		get
		{
			return uri;
		}
		set
		{
			uri = value;
		}
	}

	public bool DeleteFileAfterSend
	{
		get
		{
			return deleteFileAfterSend;
		}
		set
		{
			deleteFileAfterSend = value;
		}
	}

	public string UserName
	{
		get
		{
			return _user_name;
		}
		set
		{
			_user_name = value;
		}
	}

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

	/// <summary>
	/// When false, FTP uploads first probe the target with SIZE and fail if it exists; when true,
	/// SFTP adds --overwrite.
	/// </summary>
	public bool OverwriteFie
	{
		get
		{
			return _overwrite_file;
		}
		set
		{
			_overwrite_file = value;
		}
	}

	/// <summary>
	/// Only generateTargetDir on the SFTP path reads this; the FTP path calls CreateFolderFtp
	/// whatever its value.
	/// </summary>
	public bool CreateFolder
	{
		get
		{
			return _create_folder;
		}
		set
		{
			_create_folder = value;
		}
	}

	public bool UseSsl
	{
		get
		{
			return _use_ssl;
		}
		set
		{
			_use_ssl = value;
		}
	}

	public bool UsePassive
	{
		get
		{
			return _use_passive;
		}
		set
		{
			_use_passive = value;
		}
	}

	public int Protocol
	{
		get
		{
			return _protocol;
		}
		set
		{
			_protocol = value;
		}
	}

	public string Host
	{
		get
		{
			return _host;
		}
		set
		{
			_host = value;
		}
	}

	public string Port
	{
		get
		{
			return _port;
		}
		set
		{
			_port = value;
		}
	}

	public string SftpPath
	{
		get
		{
			return _sftp_path;
		}
		set
		{
			_sftp_path = value;
		}
	}

	public bool hasConfirmedSettings
	{
		get
		{
			return _has_confirmed_settings;
		}
		set
		{
			_has_confirmed_settings = value;
		}
	}

	public bool IsExport
	{
		get
		{
			return _is_exported;
		}
		set
		{
			_is_exported = value;
		}
	}

	public bool UsesLegacyHostFormat
	{
		get
		{
			return _is_import_export;
		}
		set
		{
			_is_import_export = value;
		}
	}

	/// <summary>
	/// Ignores both arguments.
	/// </summary>
	public void SetParameter(string name, object value)
	{
	}

	/// <summary>
	/// XmlSerializer goes through the IXmlSerializable members, so the file holds WriteXml's
	/// elements under an FtpAction root.
	/// </summary>
	public void Save(string fileName)
	{
		XmlSerializer xmlSerializer = new XmlSerializer(typeof(FtpActionImpl));
		using StreamWriter streamWriter = new StreamWriter(fileName);
		xmlSerializer.Serialize(streamWriter, this);
	}

	/// <summary>
	/// Creates at most the first two levels of TARGET_DIR under the destination. For "A/B/C" it
	/// checks "A/" and then "A/B/", and C is not created here. Any error is swallowed, so a failure
	/// only shows up at the upload.
	/// </summary>
	private void CreateFolderFtp(ICredentials credentials, Uri uri, IFileInfo fileInfo)
	{
		try
		{
			string targetDir = (string)fileInfo.GetProperty("TARGET_DIR");
			if (string.IsNullOrWhiteSpace(targetDir))
			{
				return;
			}
			string[] segments = targetDir.Replace(Path.DirectorySeparatorChar, '/').Split('/');
			string folderPath = string.Empty;
			for (int i = 1; i <= 2 && i <= segments.Length; i++)
			{
				folderPath = folderPath + segments[i - 1] + '/';
				// The base URI ends in '/', so "A/" resolves below the destination instead of
				// replacing its last segment.
				Uri folderUri = new Uri(uri, folderPath);
				if (!CheckFtpFolder(credentials, folderUri.ToString()))
				{
					createFolder(uri, credentials, folderPath);
				}
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// With an empty queue it returns after logging "start" and does not log "end".
	/// </summary>
	public void DoAction()
	{
		DCPLog.Info("start");
		if (_files.Count == 0)
		{
			return;
		}
		ICredentials credentials = null;
		if (Protocol == 0)
		{
			if (!string.IsNullOrEmpty(UserName))
			{
				// With no user name, credentials stay null and FtpWebRequest logs in anonymously.
				credentials = new NetworkCredential(UserName, Password);
			}
			_canceled = false;
			Uri uri = getDestinationUri();
			try
			{
				if (uri.Host == string.Empty)
				{
					throw new ActionException(LocalizedText.GetMessage8());
				}
				for (int j = 0; j < _files.Count; j++)
				{
					IFileInfo fileInfo = _files[j];
					CreateFolderFtp(credentials, uri, fileInfo);
					// The base URI plus the file's TARGET_DIR, or the base itself when there is
					// none.
					Uri destination = determineDestination(credentials, uri, fileInfo);
					uploadFile(destination, credentials, _files[j].FileName);
					if (_progressChanged != null)
					{
						// Integer division: with 3 files, the report after the second file is
						// 2*100/3 = 66.
						int percentProgress = (j + 1) * 100 / _files.Count;
						_progressChanged(this, new ProgressChangedEventArgs(percentProgress, Path.GetFileName(_files[j].FileName)));
					}
					// Cancel is checked after the progress report, so the file just sent is still
					// counted.
					if (_canceled)
					{
						break;
					}
				}
				// A LIST on the base runs after every upload; if it fails, DoAction throws even
				// though the files were sent.
				checkFtpDirectory(uri, credentials);
			}
			catch (WebException ex)
			{
				throw new ActionException(LocalizedText.GetMessage8() + " (" + ex.Message + ")", ex);
			}
			catch (InvalidOperationException ex)
			{
				throw new ActionException(LocalizedText.GetMessage8() + " (" + ex.Message + ")", ex);
			}
			catch (Exception ex)
			{
				// Also catches an ActionException thrown inside the try, such as the file-exists
				// error from uploadFile, and wraps it again with the generic message.
				throw new ActionException(LocalizedText.GetMessage8() + " (" + ex.Message + ")", ex);
			}
		}
		else if (Protocol == 1)
		{
			_canceled = false;
			string host = Host;
			string errMessage = string.Empty;
			string message = string.Empty;
			try
			{
				for (int i = 0; i < _files.Count; i++)
				{
					// Normalised base path, for example "dir\sub" becomes "/dir/sub/".
					string remotePath = CombinePath(SftpPath);
					IFileInfo fileInfo = _files[i];
					string targetDir = generateTargetDir(fileInfo);
					if (!string.IsNullOrEmpty(host) && host.StartsWith("sftp://"))
					{
						host = host.Remove(0, 7);
					}
					Process process = new Process();
					process.StartInfo.FileName = exePath;
					process.StartInfo.CreateNoWindow = true;
					process.StartInfo.UseShellExecute = false;
					process.StartInfo.RedirectStandardOutput = true;
					// Positional arguments: host, user, password, local file, remote base, target
					// directory, remote file name and port, each passed through QuoteArgument,
					// followed by -e.
					process.StartInfo.Arguments = "-i sftp://" + QuoteArgument(host) + " " + QuoteArgument(UserName) + " " + QuoteArgument(Password) + " " + QuoteArgument(_files[i].FileName) + " " + QuoteArgument(remotePath) + " " + QuoteArgument(targetDir) + " " + QuoteArgument(Path.GetFileName(_files[i].FileName)) + " " + QuoteArgument(Port) + " -e";
					if (OverwriteFie)
					{
						process.StartInfo.Arguments += "  --overwrite ";
					}
					// Only the listed status lines from the executable are logged; any other
					// output is ignored.
					process.OutputDataReceived += delegate(object sender, DataReceivedEventArgs e)
					{
						switch (e.Data)
						{
						case "Authenticating...":
							DCPLog.Info("--Authenticating...");
							break;
						case "Authenticated.":
							DCPLog.Info("--Authenticated.");
							break;
						case "Changing directory...":
							DCPLog.Info("--Changing directory...");
							break;
						case "Directory changed.":
							DCPLog.Info("--Directory changed.");
							break;
						case "Creating directory...":
							DCPLog.Info("--Creating directory...");
							break;
						case "Directory created.":
							DCPLog.Info("--Directory created.");
							break;
						}
					};
					process.Start();
					// Asynchronous line reading has to start after Start and before WaitForExit
					// for the handler above to receive output.
					process.BeginOutputReadLine();
					process.WaitForExit();
					// Any nonzero exit code stops the loop, so the remaining files are not sent;
					// the code only picks which localized message is thrown.
					if (process.ExitCode != 0)
					{
						DCPLog.Info("exit code error");
						switch (process.ExitCode)
						{
						case -1:
						case 1:
						case 4:
							message = LocalizedText.GetMessage8();
							break;
						case 2:
							message = LocalizedText.GetMessage3();
							break;
						case 3:
							message = LocalizedText.GetMessage2();
							break;
						case 5:
							message = LocalizedText.GetMessage9();
							break;
						default:
							message = LocalizedText.GetMessage8();
							break;
						}
						throw new ActionException(message);
					}
					DCPLog.Info("completed sucessfully");
					if (_progressChanged != null)
					{
						int percentProgress = (i + 1) * 100 / _files.Count;
						_progressChanged(this, new ProgressChangedEventArgs(percentProgress, Path.GetFileName(_files[i].FileName)));
					}
				}
			}
			catch (Exception ex)
			{
				if (!string.IsNullOrEmpty(errMessage))
				{
					DCPLog.Error("OnUnhandledException - " + errMessage);
					throw new ActionException(ex.Message + " (" + errMessage + ")");
				}
				throw new ActionException(ex.Message);
			}
		}
		DCPLog.Info("end");
	}

	/// <summary>
	/// Only sets the flag, and always returns true. It takes effect at the next check in the FTP
	/// path.
	/// </summary>
	public bool Cancel()
	{
		_canceled = true;
		return _canceled;
	}

	public event ProgressChangedEventHandler? ProgressChanged
	{
		// Retries Delegate.Combine and the compare-exchange until no other thread has changed the
		// delegate between the read and the swap.
		add
		{
			ProgressChangedEventHandler progressChangedEventHandler = _progressChanged;
			ProgressChangedEventHandler progressChangedEventHandler2;
			do
			{
				progressChangedEventHandler2 = progressChangedEventHandler;
				ProgressChangedEventHandler value2 = (ProgressChangedEventHandler)Delegate.Combine(progressChangedEventHandler2, value);
				progressChangedEventHandler = Interlocked.CompareExchange(ref _progressChanged, value2, progressChangedEventHandler2);
			}
			while ((object)progressChangedEventHandler != progressChangedEventHandler2);
		}
		remove
		{
			ProgressChangedEventHandler progressChangedEventHandler = _progressChanged;
			ProgressChangedEventHandler progressChangedEventHandler2;
			do
			{
				progressChangedEventHandler2 = progressChangedEventHandler;
				ProgressChangedEventHandler value2 = (ProgressChangedEventHandler)Delegate.Remove(progressChangedEventHandler2, value);
				progressChangedEventHandler = Interlocked.CompareExchange(ref _progressChanged, value2, progressChangedEventHandler2);
			}
			while ((object)progressChangedEventHandler != progressChangedEventHandler2);
		}
	}

	/// <summary>
	/// Adds without checking for duplicates, so a file added twice is uploaded twice.
	/// </summary>
	public void AddFile(IFileInfo fileInfo)
	{
		_files.Add(fileInfo);
	}

	/// <summary>
	/// Returns true as soon as Destination, Password or Host has non-empty text. With XmlResolver
	/// set to null, no external resources are resolved. A file without an FtpAction root element
	/// throws a NullReferenceException.
	/// </summary>
	public bool HasExportProtectionRequiredInfo(string path)
	{
		XmlDocument xmlDocument = new XmlDocument();
		xmlDocument.XmlResolver = null;
		xmlDocument.Load(path);
		foreach (XmlNode childNode in xmlDocument["FtpAction"].ChildNodes)
		{
			if ((childNode.Name == "Destination" && !string.IsNullOrEmpty(childNode.InnerText)) || (childNode.Name == "Password" && !string.IsNullOrEmpty(childNode.InnerText)) || (childNode.Name == "Host" && !string.IsNullOrEmpty(childNode.InnerText)))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Calls ConfigEncryption.DecryptConfigFile on the file and always returns true.
	/// </summary>
	public bool EncryptForImport(string file)
	{
		ConfigEncryption.DecryptConfigFile(file);
		return true;
	}

	/// <summary>
	/// Calls ConfigEncryption.EncryptConfigFile on the file and always returns true.
	/// </summary>
	public bool DecryptForExport(string file)
	{
		ConfigEncryption.EncryptConfigFile(file);
		return true;
	}

	/// <summary>
	/// Returns -1 when the FTP host is empty or the protocol index is unknown, 3 when the address is
	/// not an ftp:// address, 10 when the server does not answer in time, and 0 on success. Other
	/// FTP errors propagate unwrapped.
	/// </summary>
	public int TestConnection(int protocolIndex)
	{
		DCPLog.Info("start");
		switch (protocolIndex)
		{
		case 0:
		{
			DCPLog.Info("protocol:FTP");
			Uri uri = getDestinationUri();
			if (uri != null && uri.Host == string.Empty)
			{
				return -1;
			}
			if (uri.Scheme != Uri.UriSchemeFtp)
			{
				return 3;
			}
			ICredentials credentials = null;
			if (!string.IsNullOrEmpty(UserName))
			{
				credentials = new NetworkCredential(UserName, Password);
			}
			try
			{
				checkFtpDirectory(getDestinationUri(), credentials);
			}
			catch (WebException ex) when (ex.Status == WebExceptionStatus.Timeout)
			{
				return 10;
			}
			DCPLog.Info("complete(FTP)");
			return 0;
		}
		case 1:
		{
			DCPLog.Info("protocol:SFTP");
			string host = Host;
			// A small file in the temp folder is written, passed to the executable and deleted in
			// the finally block.
			string tempPath = Path.Combine(Path.GetTempPath(), "test.txt");
			string errMessage = string.Empty;
			string message = string.Empty;
			try
			{
				createTmpFile(tempPath);
				string remotePath = CombinePath(SftpPath);
				if (!string.IsNullOrEmpty(host) && host.StartsWith("sftp://"))
				{
					host = host.Remove(0, 7);
				}
				Process process = new Process();
				process.StartInfo.FileName = exePath;
				process.StartInfo.CreateNoWindow = true;
				process.StartInfo.UseShellExecute = false;
				process.StartInfo.RedirectStandardOutput = true;
				// The -test switch runs the executable against the fixed remote name "test.txt"
				// instead of a queued file.
				process.StartInfo.Arguments = "-i sftp://" + QuoteArgument(host) + " " + QuoteArgument(UserName) + " " + QuoteArgument(Password) + " " + QuoteArgument(tempPath) + " " + QuoteArgument(remotePath) + " -r " + Path.GetFileName(tempPath) + " " + QuoteArgument(Port) + " -test";
				process.OutputDataReceived += delegate(object sender, DataReceivedEventArgs e)
				{
					switch (e.Data)
					{
					case "Authenticating...":
						DCPLog.Info("--Authenticating...");
						break;
					case "Authenticated.":
						DCPLog.Info("--Authenticated.");
						break;
					case "Changing directory...":
						DCPLog.Info("--Changing directory...");
						break;
					case "Directory changed.":
						DCPLog.Info("--Directory changed.");
						break;
					}
				};
				process.Start();
				process.BeginOutputReadLine();
				process.WaitForExit();
				// A nonzero exit only records a message; the throw happens after the finally
				// block, so the temp file is deleted first.
				if (process.ExitCode != 0)
				{
					DCPLog.Info("--exit code error");
					switch (process.ExitCode)
					{
					case -1:
					case 1:
					case 4:
					case 5:
						message = LocalizedText.GetMessage1();
						break;
					case 2:
						message = LocalizedText.GetMessage3();
						break;
					case 3:
						message = LocalizedText.GetMessage2();
						break;
					default:
						message = LocalizedText.GetMessage1();
						break;
					}
				}
				else
				{
					DCPLog.Info("complete(SFTP)");
				}
			}
			catch (Exception ex)
			{
				// Any exception here, for example a failure to start the process, is reported as
				// the generic message with its own text added.
				errMessage = ex.Message;
				message = LocalizedText.GetMessage1();
			}
			finally
			{
				if (File.Exists(tempPath))
				{
					File.Delete(tempPath);
				}
			}
			DCPLog.Info("end");
			if (!string.IsNullOrEmpty(message))
			{
				if (!string.IsNullOrEmpty(errMessage))
				{
					DCPLog.Error("OnUnhandledException - " + errMessage);
					throw new ActionException(message + " (" + errMessage + ")");
				}
				throw new ActionException(message);
			}
			return 0;
		}
		default:
			return -1;
		}
	}

	/// <summary>
	/// Sends a LIST request and disposes the response at once: a successful reply means the
	/// directory is reachable, and any error propagates to the caller.
	/// </summary>
	private void checkFtpDirectory(Uri uri, ICredentials credentials)
	{
		FtpWebRequest request = (FtpWebRequest)WebRequest.Create(uri);
		if (credentials != null)
		{
			request.Credentials = credentials;
		}
		request.Method = "LIST";
		request.KeepAlive = false;
		request.EnableSsl = UseSsl;
		request.UsePassive = UsePassive;
		using (request.GetResponse())
		{
		}
	}

	/// <summary>
	/// Sends MKD for name resolved against uri; a failure throws to the caller, which
	/// CreateFolderFtp then swallows.
	/// </summary>
	private void createFolder(Uri uri, ICredentials credentials, string name)
	{
		FtpWebRequest ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri(uri, name));
		ftpWebRequest.EnableSsl = UseSsl;
		ftpWebRequest.KeepAlive = true;
		if (credentials != null)
		{
			ftpWebRequest.Credentials = credentials;
		}
		ftpWebRequest.UseBinary = true;
		ftpWebRequest.KeepAlive = true;
		ftpWebRequest.UsePassive = UsePassive;
		ftpWebRequest.Method = "MKD";
		using (ftpWebRequest.GetResponse())
		{
		}
	}

	/// <summary>
	/// Probes the remote file with SIZE, using only the local file name resolved against uri.
	/// </summary>
	private bool checkFtpFileExist(ICredentials credentials, Uri uri, string name)
	{
		try
		{
			FtpWebRequest ftpWebRequest = createFtpWebrequest(uri, credentials, name);
			ftpWebRequest.Method = "SIZE";
			using FtpWebResponse ftpWebResponse = (FtpWebResponse)ftpWebRequest.GetResponse();
			// A successful SIZE (reply 213, no data stream) means the file exists. Any of the
			// caught errors is treated as absent, so the upload goes ahead.
			return ftpWebResponse.StatusCode == FtpStatusCode.FileStatus;
		}
		catch (WebException)
		{
		}
		catch (InvalidOperationException)
		{
		}
		catch (NotSupportedException)
		{
		}
		return false;
	}

	private FtpWebRequest createFtpWebrequest(Uri uri, ICredentials credentials, string name)
	{
		// Only the last segment of the local path is used, so a local file "a.pdf" becomes
		// "<destination>/a.pdf" whatever its local folder.
		FtpWebRequest ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri(uri, Path.GetFileName(name)));
		ftpWebRequest.EnableSsl = UseSsl;
		ftpWebRequest.KeepAlive = true;
		if (credentials != null)
		{
			ftpWebRequest.Credentials = credentials;
		}
		ftpWebRequest.UseBinary = true;
		ftpWebRequest.KeepAlive = true;
		ftpWebRequest.UsePassive = UsePassive;
		return ftpWebRequest;
	}

	/// <summary>
	/// A local file that does not exist is skipped silently. Otherwise the file is sent with STOR
	/// in chunks of 1024 bytes.
	/// </summary>
	private void uploadFile(Uri uri, ICredentials credentials, string name)
	{
		if (!File.Exists(name))
		{
			return;
		}
		if (!OverwriteFie && checkFtpFileExist(credentials, uri, name))
		{
			throw new ActionException(LocalizedText.GetMessage7());
		}
		FtpWebRequest ftpWebRequest = createFtpWebrequest(uri, credentials, name);
		ftpWebRequest.Method = "STOR";
		using Stream stream = ftpWebRequest.GetRequestStream();
		using FileStream fileStream = new FileStream(name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		byte[] buffer = new byte[1024];
		int bytesRead = 0;
		do
		{
			// Read returns 0 at end of file; writing 0 bytes changes nothing, and the loop then
			// ends.
			bytesRead = fileStream.Read(buffer, 0, buffer.Length);
			stream.Write(buffer, 0, bytesRead);
			if (_canceled)
			{
				// Cancelling mid-file returns here, and the using statements dispose both streams.
				return;
			}
		}
		while (bytesRead != 0);
		fileStream.Close();
		stream.Close();
		// After the request stream is closed, GetResponse completes the transfer and surfaces any
		// error reply from the server.
		ftpWebRequest.GetResponse().Close();
	}

	/// <summary>
	/// Lists the directory path. Only reply 550 counts as missing, any other error is rethrown,
	/// and any success counts as present.
	/// </summary>
	private static bool CheckFtpFolder(ICredentials credentials, string uri)
	{
		WebRequest request = WebRequest.Create(uri);
		request.Credentials = credentials;
		request.Method = "LIST";
		WebResponse webResponse = null;
		try
		{
			webResponse = request.GetResponse();
		}
		catch (WebException ex)
		{
			if (ex.Status == WebExceptionStatus.ProtocolError && ((FtpWebResponse)ex.Response).StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
			{
				return false;
			}
			throw;
		}
		finally
		{
			if (webResponse != null)
			{
				webResponse.Close();
			}
		}
		return true;
	}

	private Uri getDestinationUri()
	{
		string origin = DestinationUri.ToString();
		Uri uri = DestinationUri;
		if (origin[origin.Length - 1] != '/')
		{
			uri = new Uri(origin + '/');
		}
		return uri;
	}

	/// <summary>
	/// For TARGET_DIR "A\B" on Windows the result is "&lt;base&gt;A/B/". Any error, such as a
	/// non-string property, falls back to the base URI.
	/// </summary>
	private Uri determineDestination(ICredentials credentials, Uri baseUri, IFileInfo fileInfo)
	{
		Uri result = baseUri;
		try
		{
			string targetDir = (string)fileInfo.GetProperty("TARGET_DIR");
			if (!string.IsNullOrEmpty(targetDir))
			{
				targetDir = targetDir.Replace(Path.DirectorySeparatorChar, '/');
				if (!targetDir.EndsWith("/"))
				{
					targetDir += "/";
				}
				result = new Uri(baseUri, targetDir);
			}
		}
		catch (Exception)
		{
		}
		return result;
	}

	/// <summary>
	/// Returns "/" when CreateFolder is off, TARGET_DIR is empty or reading it fails. Otherwise it
	/// returns TARGET_DIR with '/' separators and a trailing slash; no leading slash is added.
	/// </summary>
	private string generateTargetDir(IFileInfo fileInfo)
	{
		string result = "/";
		try
		{
			if (CreateFolder)
			{
				string targetDir = (string)fileInfo.GetProperty("TARGET_DIR");
				if (!string.IsNullOrEmpty(targetDir))
				{
					targetDir = targetDir.Replace(Path.DirectorySeparatorChar, '/');
					if (!targetDir.EndsWith("/"))
					{
						targetDir += "/";
					}
					result = targetDir;
				}
			}
		}
		catch (Exception)
		{
		}
		return result;
	}

	/// <summary>
	/// Gives a path with forward slashes and a slash at both ends, for example "a\b" becomes
	/// "/a/b/"; a null path throws.
	/// </summary>
	private string CombinePath(string path)
	{
		path = path.Replace('\\', '/');
		if (!path.StartsWith("/"))
		{
			path = "/" + path;
		}
		if (!path.EndsWith("/"))
		{
			path += "/";
		}
		return path;
	}

	private void createTmpFile(string tmpFilePath)
	{
		File.WriteAllText(tmpFilePath, "test ftp connection");
	}

	/// <summary>
	/// Returns the value unchanged if it contains no space, tab or quote. Otherwise it wraps the
	/// value in quotes, escapes each quote and doubles the backslashes in front of it. For example,
	/// a"b becomes "a\"b", while a\b c keeps its single backslash.
	/// </summary>
	private static string QuoteArgument(string value)
	{
		if (string.IsNullOrEmpty(value) || value.IndexOfAny(new char[] { ' ', '\t', '"' }) < 0)
		{
			return value;
		}
		StringBuilder stringBuilder = new StringBuilder("\"");
		int backslashes = 0;
		foreach (char c in value)
		{
			if (c == '\\')
			{
				backslashes++;
				continue;
			}
			stringBuilder.Append('\\', (c == '"') ? (backslashes * 2 + 1) : backslashes);
			backslashes = 0;
			stringBuilder.Append(c);
		}
		// Trailing backslashes are doubled so the closing quote is not read as escaped.
		stringBuilder.Append('\\', backslashes * 2);
		stringBuilder.Append('"');
		return stringBuilder.ToString();
	}
}
