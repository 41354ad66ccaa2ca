/*
 * Builds the file and folder paths the application uses from the roaming application data folder,
 * Program Files, the executing assembly's folder and a registry value. Several getters create the
 * folder they return, so reading a property can touch the file system. The data-folder,
 * common-folder, icon-folder and device-capability paths are computed once and cached in private
 * static fields, while the rest are rebuilt on every read. Most data paths go through
 * DocumentCaptureDataFolder, so reading any of them first creates that folder.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace DocumentCapture
{
	/// <summary>
	/// 特殊なパスを取得するクラスです
	/// </summary>
	public static class SpecialPath
    {
		/// <summary>
		/// デバイスリストのファイル名
		/// </summary>
		public static string DeviceListFile =>
				Path.Combine(DocumentCaptureDataFolder, "AllMivolixDS.ini");

		/// <summary>
		/// フォームDBのディレクトリ名
		/// </summary>
		public static string FormDbPath =>
			Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Mivolix\\Document Capture\\FormDB";
		
		/// <summary>
		/// スキャンプロファイル
		/// </summary>
		/// <param name="deviceInfo">取得する機種</param>
		/// <returns>機種用のスキャンプロファイルパス</returns>
		public static string GetDeviceScanProfilePath(DeviceInfo deviceInfo)
		{
			// The model ID is formatted as four uppercase hex digits with invariant culture, e.g.
			// ModelId 0x12A gives the folder ...\ScanProfiles\012A.
			string scanProfilePath =
				Path.Combine(Path.Combine(DocumentCaptureDataFolder, "ScanProfiles"),
				deviceInfo.ModelId.ToString("X4", System.Globalization.CultureInfo.InvariantCulture));
			// CreateDirectory returns without change when the folder exists, so every call may
			// create it and none fails for that reason.
			Directory.CreateDirectory(scanProfilePath);
			return scanProfilePath;
		}

		/// <summary>
		/// 指定したデバイスのマージ済みSSF2ファイル名を返す
		/// </summary>
		/// <param name="deviceinfo">SSF2ファイルを取得するデバイス情報</param>
		/// <returns>指定したデバイスのマージ済みSSF2ファイル名</returns>
		public static string GetDeviceMargedSSF2FilePath(DeviceInfo deviceinfo)
		{
			// Reading this path also creates the device's scan profile folder through
			// GetDeviceScanProfilePath; the .essf2 file itself is not created here.
			return Path.Combine(SpecialPath.GetDeviceScanProfilePath(deviceinfo), "default.essf2");
		}
		
		/// <summary>アクション拡張機能を格納しているパス</summary>
		public static string ActionExtensionsDir =>
					ExecutingAssemblyDirectory + Path.DirectorySeparatorChar + "Resources"
					+ Path.DirectorySeparatorChar + "Applications" + Path.DirectorySeparatorChar
					+ "Extensions";

		/// <summary>
		/// デフォルトのSSF2のフォルダパス取得
		/// </summary>
		/// <returns>スキャンプロファイルを格納するパス</returns>
		public static string DefaultSSF2FilesDir =>
					ExecutingAssemblyDirectory + Path.DirectorySeparatorChar + "Resources"
					+ Path.DirectorySeparatorChar + "Defaults";

		/// <summary>
		/// マルチインスタンスの機種の情報を格納しているディレクトリを返す。
		/// </summary>
		/// <param name="device">device</param>
		/// <returns>機種情報を格納しているアプリケーションフォルダ下のパスの文字列</returns>
		public static string GetDeviceDirectory(DeviceInfo device)
		{
			// With ModelDependency set, ModelId 0x12A gives ...\Document Capture\Model012A;
			// otherwise every device shares the data folder itself. Unlike ScannerCapabilityXML,
			// this method does not create the folder.
			string path = device.ModelDependency ?
					DocumentCaptureDataFolder + Path.DirectorySeparatorChar + "Model" + device.ModelId.ToString("X4", System.Globalization.CultureInfo.InvariantCulture) :
					DocumentCaptureDataFolder;
			return path;
		}

		/// <summary>
		/// Event Managerのコモンディレクトリ
		/// </summary>
		/// <returns>InstallShieldのINSTALLDIR_COMMON</returns>
		private static string EventManagerProgramCommonDir
		{
			get
			{
				// The field starts as string.Empty, so the Program Files path is built on the
				// first read and reused afterwards.
				if (string.IsNullOrEmpty(programCommonDir))
				{
					programCommonDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)
							+ Path.DirectorySeparatorChar + "Mivolix Software"
							+ Path.DirectorySeparatorChar + "Common";
				}
				return programCommonDir;
			}
		}

		/// <summary>
		/// EventInfoディレクトリのパス
		/// </summary>
		/// <returns>EventInfoディレクトリのパス</returns>
		public static string EventInfoDir => Path.Combine(EventManagerProgramCommonDir, "EventInfo");

		/// <summary>
		/// AppInfo1ディレクトリのパス
		/// </summary>
		/// <returns>AppInfo1ディレクトリのパス</returns>
		public static string AppInfoFolder => Path.Combine(EventManagerProgramCommonDir, "AppInfo1");

		/// <summary>
		/// ES2を使用するスキャナセッティング情報を格納しているファイル
		/// </summary>
		public static string ScannerCapabilityFile
		{
			get
			{
				// The Scan Assistant folder is created on every read where it is missing; the .ini
				// file itself is not created.
				string folderPath = AppDataFolder + "\\Mivolix\\Scan Assistant\\";
				if (!Directory.Exists(folderPath))
				{
					Directory.CreateDirectory(folderPath);
				}

				return folderPath + "\\ScannerCap.ini";
			}
		}

		/// <summary>
		/// ES2を使用するスキャナセッティング情報を格納しているXMLファイル
		/// </summary>
		public static string ScannerCapabilityXML(DeviceInfo devInfo)
		{
			// GetDeviceDirectory only builds the path, so the device folder, e.g. Model012A, is
			// created here before the XML path is returned.
			string folderPath = GetDeviceDirectory(devInfo);
			if (!Directory.Exists(folderPath))
			{
				Directory.CreateDirectory(folderPath);
			}

			return folderPath + "\\ScannerCap.xml";
		}

		/// <summary>
		/// ES2 Utilityのインストール先パスを取得
		/// </summary>
		public static string ES2UtilityPath
		{
			get
			{
				string es2UtilityPath = string.Empty;
				string es2BinPath = string.Empty;
				// The 32-bit registry view is opened explicitly so a 64-bit process reads the same
				// key as a 32-bit one.
				using (Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.RegistryKey.OpenBaseKey(
					Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32))
				using (Microsoft.Win32.RegistryKey es2RegKey = regKey.OpenSubKey("Software\\MIVOLIX\\Mivolix Scan 2\\", false))
				{
					// OpenSubKey returns null for a missing key and the null-conditional passes
					// that on, so a missing key or value leaves the result as an empty string.
					es2BinPath = (string)es2RegKey?.GetValue("BaseModulePath", string.Empty);

					if (!string.IsNullOrEmpty(es2BinPath))
					{
						// A BaseModulePath of C:\Base gives C:\Base\core\ES2Utility.exe; existence
						// of the file is not checked.
						es2UtilityPath = Path.Combine(es2BinPath, "core", "ES2Utility.exe");
					}
				}

				return es2UtilityPath;
			}
		}
		/// <summary>
		/// MonitorFolderのProject.ini保存フォルダパス取得
		/// </summary>
		public static string MonitorFolderProjectDir
		{
			get
			{
				// This folder is created on each read where missing, whereas
				// MonitorFolderActionDir below only builds its path.
				string projectIniPath = Path.Combine(Path.Combine(SpecialPath.DocumentCaptureDataFolder, "MonitorFolder2"), "AppInfo1");

				if (!Directory.Exists(projectIniPath))
				{
					Directory.CreateDirectory(projectIniPath);
				}

				return projectIniPath;
			}
		}

		/// <summary>
		/// MonitorFolderのActionフォルダ取得
		/// </summary>
		public static string MonitorFolderActionDir => Path.Combine(Path.Combine(SpecialPath.DocumentCaptureDataFolder, "MonitorFolder2"), "actions");

		/// <summary>
		/// Windows上の機種情報ファイル取得
		/// </summary>
		public static string DeviceInfoFile => Path.Combine(DocumentCaptureDataFolder, "ScanModule.ini");

		/// <summary>
		/// EventMappingファイルを取得
		/// </summary>
		public static string EventMappingFile => Path.Combine(EventManagerDataFolder, "MappingTable.ini");

		/// <summary>
		/// DevInf.defファイルを取得
		/// </summary>
		public static string DevInfFile => Path.Combine(ExecutingAssemblyDirectory, "DEVINF.def");

		/// <summary>
		/// Document Captureがデータ類を格納するパス
		/// </summary>
		/// <returns>Document Capture のデータ類を格納しているパスの文字列</returns>
		public static string DocumentCaptureDataFolder
		{
			get
			{
				if (string.IsNullOrEmpty(documentCaptureDataFolder))
				{
					// Only the first read builds and creates %AppData%\Mivolix\Document Capture;
					// later reads return the cached string without checking, so a folder deleted
					// while running is not recreated here.
					documentCaptureDataFolder = Path.Combine(Path.Combine(AppDataFolder, "Mivolix"), "Document Capture");
					if (!Directory.Exists(documentCaptureDataFolder))
					{
						Directory.CreateDirectory(documentCaptureDataFolder);
					}
				}
				return documentCaptureDataFolder;
			}
		}

		/// <summary>
		/// Event Managerがデータ類を格納するパス
		/// </summary>
		public static string EventManagerDataFolder
		{
			get
			{
				if (string.IsNullOrEmpty(eventManagerDataFolder))
				{
					// The field is assigned only after the create step, so if CreateDirectory
					// throws, the next read tries again instead of caching the path.
					string dir = Path.Combine(AppDataFolder, "Mivolix");
					dir = Path.Combine(dir, "Event Manager");
					if (!Directory.Exists(dir))
					{
						Directory.CreateDirectory(dir);
					}
					eventManagerDataFolder = dir;
				}
				return eventManagerDataFolder;
			}
		}

		/// <summary>
		/// EventSettingファイルを取得
		/// </summary>
		public static string EventSettingFile => Path.Combine(EventManagerDataFolder, "EventSetting.ini");

		/// <summary>
		/// ジョブグループに登録した場合のアイコン格納ディレクトリ
		/// </summary>
		/// <returns>アイコン格納ディレクトリ</returns>
		public static string JobIconFolder
		{
			get
			{
				if (string.IsNullOrEmpty(jobIconFolder))
				{
					// Cached on first read; the Icons folder is not created or checked.
					jobIconFolder = Path.Combine(ExecutingAssemblyDirectory, "Resources\\Icons");
				}
				return jobIconFolder;
			}
		}

		/// <summary>
		/// 保存方式のモジュール名を取得
		/// </summary>
		/// <param name="format">SaveFormat</param>
		/// <returns>モジュールのパス</returns>
		public static string GetSavetFormatModulePath(SaveFormat format)
		{
			string moduleName;
			// BMP and PNG need no module and return an empty string; each other listed format maps
			// to a DLL name, and any unlisted enum value falls to default and gets the JPEG
			// module.
			switch (format)
			{
				case SaveFormat.BMP: return string.Empty;
				case SaveFormat.JPEG: moduleName = "epjpg.dll"; break;
				case SaveFormat.MultiTiff: moduleName = "Epmtf.dll"; break;
				case SaveFormat.PDF: moduleName = "eppdf.dll"; break;
				case SaveFormat.TIFF: moduleName = "eptif.dll"; break;
				case SaveFormat.PNG: return string.Empty;
				case SaveFormat.DOCX: moduleName = "epdocx.dll"; break;
				case SaveFormat.XLSX: moduleName = "epxlsx.dll"; break;
				case SaveFormat.PPTX: moduleName = "eppptx.dll"; break;

				// ここには絶対に来ないようにする。
				default: moduleName = "epjpg.dll"; break;
			}

			// E.g. SaveFormat.PDF gives the assembly's folder plus eppdf.dll.
			return Path.Combine(ExecutingAssemblyDirectory, moduleName);
		}

		/// <summary>
		/// 実行中のアセンブリのディレクトリ
		/// </summary>
		/// <returns>実行中のアセンブリが格納されているディレクトリの文字列</returns>
		public static string ExecutingAssemblyDirectory => Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

		/// <summary>
		/// データ類を格納しているパス
		/// </summary>
		/// <returns>%AppData% のパス</returns>
		private static string AppDataFolder =>
			Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

		/// <summary>
		/// DeviceDependentInfoFile
		/// </summary>
		/// <returns>DeviceDependentInfoFileを返す</returns>
		public static string GetDeviceDependentInfoFile()
		{
			// Any exception is swallowed, leaving the field empty, so callers then receive an
			// empty string instead of an error.
			try
			{
				if (string.IsNullOrEmpty(deviceDependentInfoFile))
				{
					// SpecialFolder.ProgramFiles follows the process bitness, so a 32-bit process
					// on 64-bit Windows gets the Program Files (x86) folder.
					deviceDependentInfoFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
						@"Mivolix Software\Event Manager\Assistants\Scan Assistant\ScannerDevCap.ini");
				}
			}
			catch
			{
			}
			return deviceDependentInfoFile;
		}

		/// <summary>
		/// Mivolix Scan 2's core folder
		/// </summary>
		/// <returns>Mivolix Scan 2's core folder</returns>
		public static string GetMivolixScan2CoreDir()
		{
			// Registry.GetValue returns null when the key is missing, which ?? turns into an empty
			// string, so a missing install yields the relative path "core". This uses the
			// process's default registry view, unlike ES2UtilityPath.
			return Path.Combine(
				(string)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\MIVOLIX\\Mivolix Scan 2\\", "BaseModulePath", string.Empty) ?? string.Empty,
				"core");
		}

		/// <summary>
		/// Backing fields for the cached paths; string.Empty means not yet computed. There is no
		/// locking, so concurrent first reads may each compute the same value.
		/// </summary>
		private static string programCommonDir = string.Empty;
		private static string documentCaptureDataFolder = string.Empty;
		private static string eventManagerDataFolder = string.Empty;
		private static string jobIconFolder = string.Empty;
		private static string deviceDependentInfoFile = string.Empty;
	}
}
