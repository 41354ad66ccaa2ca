/*
 * Packs a device's jobs into one job-list archive and unpacks such an archive back onto this
 * machine. ExportJxzFile fills a temporary Export\Data folder with job .plg files and their
 * images, Setting.ini, Mapping.ini, a reg.exe export and copies of the form and action folders. It
 * then zips that folder and, when a password is given, rewrites the zip as a signature header
 * followed by encrypted bytes. ImportJxzFile and GetDeviceName reverse this: they decrypt when a
 * password is given and the header is present, unzip into the same temporary folder, and read
 * Setting.ini to rebuild the device; import then replaces the device's actions, forms and job
 * settings and merges the event mapping. Both export and import use that fixed folder and delete
 * it afterwards, so runs must not overlap. The remaining public members set a protection flag in a
 * config file, pass a salted hash to an external tool and write INI values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Mivolix.Action;
using Mivolix.IO;
using FennoMex;
using System.Security;
using System.Globalization;

namespace DocumentCapture
{
    /// <summary>
    /// Provides methods to export and import file to a job list.
    /// </summary>
    internal class JobListSerializer
    {
        /// <summary>
        /// ASCII header written ahead of the encrypted bytes; IsEncrypted compares a file's first
        /// bytes with it, and DecryptFile skips that many bytes before decrypting.
        /// </summary>
        private const string EncryptSignature = "JXZE0001";
        /// <summary>
        /// Used both as the name of the temporary folder under the system temp path and as the
        /// section name inside Setting.ini.
        /// </summary>
        private const string ExportBasePath = "Export";
        /// <summary>
        /// Win32 INI writer used by SetValue; it writes one key into a section of the named file.
        /// </summary>
        [DllImport("KERNEL32.DLL")]
        private static extern int WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);

        /// <summary>
        /// Decrypt the input file with the password.
        /// </summary>
        /// <param name="inputFileName"></param>
        /// <param name="destFile"></param>
        /// <param name="password"></param>
        private static void DecryptFile(string inputFileName, string destFile, string password)
        {
            // With a null or empty password nothing is written to destFile; both callers check the
            // password and the signature before calling this.
            if (!String.IsNullOrEmpty(password))
            {
                // Extracts the input file to a temporary file.
                string fileToDecrypt = Path.GetTempFileName();
                // The payload after the header is copied to its own temp file because
                // EncryptUtility.DecryptFile takes file paths, not a stream positioned past the
                // header.
                using (FileStream inputFileStream = new FileStream(inputFileName, FileMode.Open))
                {
                    // Reads the header's length of bytes into a throwaway array, which only moves
                    // the stream past the signature.
                    inputFileStream.Read(Encoding.ASCII.GetBytes(EncryptSignature), 0, Encoding.ASCII.GetBytes(EncryptSignature).Length);
                    using (FileStream intermediateFile = new FileStream(fileToDecrypt, FileMode.Create))
                    {
                        byte[] buffer = new byte[1024];
                        int readSize;
                        // Copies the rest in 1 KB blocks; Read returns 0 at end of file, which
                        // ends the loop.
                        while ((readSize = inputFileStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            intermediateFile.Write(buffer, 0, readSize);
                        }
                    }
                }
                // The temp copy is removed in finally, so it goes away even when decryption
                // throws.
                try
                {
                    EncryptUtility.DecryptFile(fileToDecrypt, destFile, password);
                }
                finally
                {
                    if (File.Exists(fileToDecrypt))
                    {
                        File.Delete(fileToDecrypt);
                    }
                }
            }
        }

        /// <summary>
        /// Encrypt the given file with the given password.
        /// </summary>
        /// <param name="outputFileName"></param>
        /// <param name="password"></param>
        private static void EncryptFile(string outputFileName, string password)
        {
            // A null or empty password leaves the zip as written, unencrypted and without the
            // header, which IsEncrypted then reports as false.
            if (!String.IsNullOrEmpty(password))
            {
                string intermediateFile = Path.GetTempFileName();
                // Encryption must read the plain zip before the FileMode.Create below truncates
                // the same path.
                EncryptUtility.EncryptFile(outputFileName, intermediateFile, password);

                using (FileStream outputStream = new FileStream(outputFileName, FileMode.Create))
                {
                    // Resulting layout is the signature bytes followed by the encrypted temp
                    // file's contents.
                    outputStream.Write(Encoding.ASCII.GetBytes(EncryptSignature), 0, Encoding.ASCII.GetBytes(EncryptSignature).Length);
                    using (FileStream inputStream = new FileStream(intermediateFile, FileMode.Open))
                    {
                        byte[] buffer = new byte[1024];
                        int readSize;
                        while ((readSize = inputStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            outputStream.Write(buffer, 0, readSize);
                        }
                    }
                }
                File.Delete(intermediateFile);
            }
        }

        /// <summary>
        /// Imports the registry information.
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <param name="exportDataDir"></param>
        private void ImportRegistry(DeviceInfo deviceInfo, string exportDataDir)
        {
            // em.reg is the file ExportRegistry writes into the same folder.
            string regFile = Path.Combine(exportDataDir, "em.reg");
            if (File.Exists(regFile))
            {
                // Only the key ExportRegistry exports and its subkeys are imported; a file naming
                // any other key is skipped, as a failed import is.
                string baseKey = "HKEY_CURRENT_USER\\" + ProjectUtility.GetDocumentCaptureSaveFormatRegsitryKey(deviceInfo);
                // Every bracketed key header is checked before reg.exe runs; a single header
                // outside the base key ends the method.
                foreach (string line in File.ReadAllLines(regFile))
                {
                    string keyLine = line.Trim();
                    if (!keyLine.StartsWith("[", StringComparison.Ordinal))
                    {
                        continue;
                    }
                    // A header such as [HKEY_CURRENT_USER\<base>\Sub] yields
                    // HKEY_CURRENT_USER\<base>\Sub; a header without a closing bracket keeps its
                    // leading bracket, so it can never match and the import is skipped.
                    string keyName = keyLine.EndsWith("]", StringComparison.Ordinal) ? keyLine.Substring(1, keyLine.Length - 2) : keyLine;
                    // The trailing backslash in the prefix test stops a sibling key whose name
                    // merely begins with the base key's name, such as <base>Other, from passing.
                    if (!keyName.Equals(baseKey, StringComparison.OrdinalIgnoreCase) && !keyName.StartsWith(baseKey + "\\", StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }
                }
            }

            string fileName = "reg.exe";
            string arg = "IMPORT ";
            arg += "\"";
            arg += regFile;
            arg += "\" ";

            // reg.exe runs hidden and with no window.
            ProcessStartInfo procInfo = new ProcessStartInfo(fileName, arg);
            procInfo.WindowStyle = ProcessWindowStyle.Hidden;
            procInfo.CreateNoWindow = true;

            using (Process proc = new Process())
            {
                proc.StartInfo = procInfo;
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.OutputDataReceived += new DataReceivedEventHandler(process_OutputDataReceived);
                proc.StartInfo.RedirectStandardError = true;
                proc.ErrorDataReceived += new DataReceivedEventHandler(process_ErrorDataReceived);
                proc.Start();
                // Waits at most 30 seconds and kills reg.exe if it is still running, so a stalled
                // import cannot block the caller indefinitely.
                proc.WaitForExit(30000);
                if (!proc.HasExited)
                {
                    proc.Kill();
                }
            }
        }

        /// <summary>
        /// Exports the registry information.
        /// </summary>
        private void ExportRegistry(DeviceInfo deviceInfo, string exportDataDir)
        {
            // Exports the same HKEY_CURRENT_USER key that ImportRegistry later limits its import
            // to.
            string basePath = ProjectUtility.GetDocumentCaptureSaveFormatRegsitryKey(deviceInfo);

            string fileName = "reg.exe";
            // The arguments become EXPORT "HKEY_CURRENT_USER\<key>" "<dir>\em.reg"; both are
            // quoted so paths with spaces stay single arguments.
            string arg = "EXPORT \"";
            arg += "HKEY_CURRENT_USER\\" + basePath;
            arg += "\" ";
            arg += "\"";
            arg += Path.Combine(exportDataDir, "em.reg");
            arg += "\" ";

            ProcessStartInfo procInfo = new ProcessStartInfo(fileName, arg);
            procInfo.WindowStyle = ProcessWindowStyle.Hidden;
            procInfo.CreateNoWindow = true;

            // ExportJxzFile recreates the data folder empty before calling this, so em.reg does
            // not exist yet; as on import, the process is killed after 30 seconds.
            using (Process proc = new Process())
            {
                proc.StartInfo = procInfo;
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.OutputDataReceived += new DataReceivedEventHandler(process_OutputDataReceived);
                proc.StartInfo.RedirectStandardError = true;
                proc.ErrorDataReceived += new DataReceivedEventHandler(process_ErrorDataReceived);
                proc.Start();
                proc.WaitForExit(30000);
                if (!proc.HasExited)
                {
                    proc.Kill();
                }
            }
        }

        /// <summary>
        /// Both handlers are attached to the reg.exe processes and have empty bodies, so any line
        /// they receive is discarded.
        /// </summary>
        private void process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
        }

        private void process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
        }

        /// <summary>
        /// Prepares exported job settings for another machine: each .plg loses its scan-setting
        /// path, and each .scp has its folder paths rewritten by PathToEnvironmentVariable. On
        /// import, ExpandPathForSetting turns the Save and Save2 folders back into paths.
        /// </summary>
        private static void ConvertPathToEnvironmentVariable(string customPlgDir)
        {
            foreach (string plgFilePath in Directory.GetFiles(customPlgDir, "*.plg"))
            {
                IniDocument plgFile = new IniDocument();
                plgFile.Load(plgFilePath);
                // Clear the scan setting file path on job list format.
                plgFile.SetValueAsString("Launch", "ScanSetting", string.Empty);
                plgFile.Save(plgFilePath);
            }
            foreach (string scpFilePath in Directory.GetFiles(customPlgDir, "*.scp"))
            {
                IniDocument scpFile = new IniDocument();
                scpFile.Load(scpFilePath);
                // Save is always converted; Save2 only when the file has that section.
                UpdateSectionVariableForPortableFormat(scpFile, "Save");
                if (scpFile.HasSection("Save2"))
                {
                    UpdateSectionVariableForPortableFormat(scpFile, "Save2");
                }
                // ExtProfilePath under Advanced is read with an empty default and written back
                // converted in every case.
                string extProfilePath = scpFile.GetValueAsString("Advanced", "ExtProfilePath", string.Empty);
                scpFile.SetValueAsString("Advanced", "ExtProfilePath", ProjectUtility.PathToEnvironmentVariable(extProfilePath));
                scpFile.Save(scpFilePath);
            }
        }

        /// <summary>
        /// Reads each folder key with an empty default and always writes the converted value back,
        /// so both keys exist afterwards even if they were missing.
        /// </summary>
        private static void UpdateSectionVariableForPortableFormat(IniDocument doc, string sectionName)
        {
            string userDefFolder = doc.GetValueAsString(sectionName, "UserDefFolder", String.Empty);
            doc.SetValueAsString(sectionName, "UserDefFolder", ProjectUtility.PathToEnvironmentVariable(userDefFolder));
            string folder = doc.GetValueAsString(sectionName, "TargetFolder", String.Empty);
            doc.SetValueAsString(sectionName, "TargetFolder", ProjectUtility.PathToEnvironmentVariable(folder));
        }

        /// <summary>
        /// Saves GetMappingTable's result as Mapping.ini in the export folder, where
        /// ImportMappingTable reads it.
        /// </summary>
        private void WriteMappingFile(DeviceInfo device, string targetDir, DeviceEventManager deviceEvents)
        {
            IniDocument doc = GetMappingTable(device, deviceEvents);
            doc.Save(Path.Combine(targetDir, "Mapping.ini"));
        }

        /// <summary>
        /// Gets the mapping table to export as an IniDocument.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="deviceEvents"></param>
        /// <returns></returns>
        protected virtual IniDocument GetMappingTable(DeviceInfo device, DeviceEventManager deviceEvents)
        {
            // One entry per event: the section is the driver name, the key the event id in
            // invariant culture, the value the mapped job id; for example, event 12 mapped to job
            // 3 is written as 12=3.
            IniDocument mapping = new IniDocument();
            EventIdTable eventIds = new EventIdTable(device);
            if (null == deviceEvents)
            {
                // Without a caller-supplied manager, one is built from the device's event ids,
                // driver name, event type and model id to look up the current mapping.
                deviceEvents = new DeviceEventManager(eventIds, device.DriverInfo.Name, device.EventType, device.ModelId);
            }
            foreach (EventInfo ev in deviceEvents.Events)
            {
                mapping.SetValueAsInt(device.DriverInfo.Name, ev.Id.ToString(CultureInfo.InvariantCulture), deviceEvents.GetMappedProjectId(ev));
            }
            return mapping;
        }

        private void WriteExportFile(DeviceInfo device, string targetDir)
        {
            // Setting.ini is read back by GetDeviceInfo, ValidateSetting and ImportMappingTable.
            IniDocument doc = GetExportFile(device);
            doc.Save(targetDir + @"\Setting.ini");
        }

        /// <summary>
        /// Gets the setting file to export as an IniDocument.
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        protected virtual IniDocument GetExportFile(DeviceInfo device)
        {
            IniDocument doc = new IniDocument();

            EventIdTable table = new EventIdTable(device);
            // Sorted so that the first and last elements give the lowest and highest id; for ids
            // {7, 3, 5} the range written is 3 to 7.
            int[] eventIds = table.CreateTable();
            Array.Sort(eventIds);

            doc.SetValueAsInt(ExportBasePath, "ModelId", device.ModelId);
            doc.SetValueAsString(ExportBasePath, "Device", device.DriverInfo.Name);
            // With no event ids the range keys are omitted, and ImportMappingTable then reads both
            // as 0.
            if (0 < eventIds.Length)
            {
                doc.SetValueAsInt(ExportBasePath, "EventIdStart", eventIds[0]);
                doc.SetValueAsInt(ExportBasePath, "EventIdEnd", eventIds[eventIds.Length - 1]);
            }
            // Stored as 1 or 0; GetDeviceInfo treats a missing value as 1.
            doc.SetValueAsInt(ExportBasePath, "HasDepend", device.ModelDependency ? 1 : 0);

            return doc;
        }

        private void ExportForms(string formDbPath, string targetDir)
        {
            // A missing form database is not an error; the archive simply has no FormDb folder,
            // and ImportForms then leaves the target form database alone.
            if (!Directory.Exists(formDbPath))
            {
                return;
            }

            string formPath = formDbPath;

            targetDir = Path.Combine(targetDir, "FormDb");
            Directory.CreateDirectory(targetDir);

            try
            {
                // Only top-level files are copied. The catch sits outside the loop, so the first
                // IOException stops the copy and the remaining files are left out.
                foreach (string formFile in Directory.GetFiles(formPath, "*.*"))
                {
                    File.Copy(formFile, Path.Combine(targetDir, Path.GetFileName(formFile)));
                }
            }
            catch (IOException e)
            {
                // Skip the file copy error
                System.Diagnostics.Debug.WriteLine(e);
            }
        }

        private void ExportActions(string deviceDir, string targetDir)
        {
            string actionDir = Path.Combine(deviceDir, "actions");
            targetDir = Path.Combine(targetDir, "actions");
            Directory.CreateDirectory(targetDir);

            try
            {
                // Files come from the virtual GetActionFiles; a missing actions folder throws
                // DirectoryNotFoundException, which is an IOException, so the export ends up with
                // an empty actions folder.
                foreach (string actionFile in GetActionFiles(actionDir))
                {
                    File.Copy(actionFile, Path.Combine(targetDir, Path.GetFileName(actionFile)));
                }
            }
            catch (IOException e)
            {
                //Skip the file copy error
                System.Diagnostics.Debug.WriteLine(e);
            }
        }

        private void ExportDecryptActions(string targetDir, ProjectManager projectManager)
        {
            // Works on the copies in the export folder after ExportActions, so the device's own
            // action files are not changed.
            string actionDir = Path.Combine(targetDir, "actions");
            // Each .xml is named by its action id, and actionTable.ini, copied alongside, gives
            // its type id under a section of that name.
            string[] actionPaths = Directory.GetFiles(actionDir, "*.xml");
            IniDocument actionTable = new IniDocument();
            string actionTablePath = Path.Combine(actionDir, "actionTable.ini");
            actionTable.Load(actionTablePath);

            foreach (string actionPath in actionPaths)
            {
                string actionId = Path.GetFileNameWithoutExtension(actionPath);

                string typeId = actionTable.GetValueAsString(actionId, "TypeId", String.Empty);
                // Files without a TypeId entry stay as copied.
                if (String.IsNullOrEmpty(typeId))
                {
                    continue;
                }

                // Guid.Parse throws FormatException when the file name or the type id is not a
                // GUID, which aborts the export.
                IAction action = projectManager.ActionDataStore.CreateAction(Guid.Parse(typeId), Guid.Parse(actionId));
                if (action == null)
                {
                    continue;
                }

                // Only actions implementing IExportProtectionInfoProvider get DecryptForExport on
                // their exported file; ImportEncryptActions applies EncryptForImport on the way
                // back.
                IExportProtectionInfoProvider exportProtectionAction = action as IExportProtectionInfoProvider;
                if (exportProtectionAction != null)
                {
                    exportProtectionAction.DecryptForExport(actionPath);
                }
            }
        }

        /// <summary>
        /// Gets the paths of the action files in the given directory.
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        protected virtual string[] GetActionFiles(string dir)
        {
            // The base version returns every file directly in the folder, not in subfolders.
            return Directory.GetFiles(dir, "*.*");
        }

        /// <summary>
        /// Exports the jobs with the device's button mapping, registry settings, forms and actions
        /// to a job list file (.jxz), encrypted when a password is given. ImportJxzFile reads it
        /// back.
        /// </summary>
        public void ExportJxzFile(ProjectInfo[] projects, DeviceInfo device, string deviceDir, string targetJxzFile, string password, DeviceEventManager deviceEvents, ProjectManager projectManager = null)
        {
            // Fixed path <temp>\Export\Data, shared with ImportJxzFile; leftover contents are
            // deleted first so nothing from an earlier run is zipped.
            string exportDataDir = Path.Combine(Path.Combine(Path.GetTempPath(), ExportBasePath), "Data");
            if (Directory.Exists(exportDataDir))
            {
                ProjectUtility.DeleteDirectory(exportDataDir);
            }
            Directory.CreateDirectory(exportDataDir);

            try
            {
                string customPlgDir = Path.Combine(exportDataDir, "Settings");
                Directory.CreateDirectory(customPlgDir);
                foreach (ProjectInfo projectInfo in projects)
                {
                    // A copy is saved so the job's own files keep their paths; it carries the job's
                    // id, which the mapping table refers to.
                    ProjectInfo copy = new ProjectInfo(projectInfo) { Id = projectInfo.Id };
                    // The copy's file-format settings go through DecryptDpapiToHardcodedKey before
                    // saving; ImportPlgs applies HardcodedKeyToEncryptDpapi when reading them
                    // back.
                    copy.ScanProfile.SaveSettings.FileFormatSettings.DecryptDpapiToHardcodedKey();
                    // Named <Id>.plg with the id in invariant culture, the same name ImportPlgs
                    // saves under.
                    copy.Save(Path.Combine(customPlgDir, projectInfo.Id.ToString(CultureInfo.InvariantCulture) + ".plg"));
                    // Without a job file there is no folder to take images from, so the image copy
                    // is skipped.
                    if (!string.IsNullOrEmpty(projectInfo.ProjectFile))
                    {
                        // The images stand in the support-data folder beside the job file, named by Uid.
                        copy.CopyImageFiles(Path.Combine(Path.GetDirectoryName(projectInfo.ProjectFile), projectInfo.Uid.ToString()),
                            Path.Combine(customPlgDir, copy.Uid.ToString()));
                    }
                }
                // Runs after all jobs are saved, so every .plg and .scp in the folder is converted
                // once.
                ConvertPathToEnvironmentVariable(customPlgDir);

                WriteExportFile(device, exportDataDir);
                WriteMappingFile(device, exportDataDir, deviceEvents);
                ExportRegistry(device, exportDataDir);
                ExportForms(SpecialPath.FormDbPath, exportDataDir);
                ExportActions(deviceDir, exportDataDir);
                // ExportDecryptActions must follow ExportActions, as it rewrites the copies that
                // ExportActions makes.
                if (projectManager != null)
                {
                    ExportDecryptActions(exportDataDir, projectManager);
                }

                // The whole folder is zipped and saved to the target path, and only then encrypted
                // in place.
                ZipHelper zip = new ZipHelper();
                zip.ZipDirectory(exportDataDir);
                zip.Save(targetJxzFile);
                EncryptFile(targetJxzFile, password);
            }
            finally
            {
                // The temp folder is removed even when a step throws; by then the target file may
                // already exist.
                Directory.Delete(exportDataDir, true);
            }
        }

        public string GetDeviceName(string sourceJxzFile, string password)
        {
            // Returns an empty string when reading fails with NotSupportedException or
            // InvalidDataException; other exceptions propagate.
            string deviceName = String.Empty;
            ZipReader zipReader = new ZipReader();
            bool encrypted = false;
            // Decryption happens only when a password is given and the file starts with the
            // signature; otherwise the file is unzipped as is.
            if (!String.IsNullOrEmpty(password) && IsEncrypted(sourceJxzFile))
            {
                // The decrypted zip goes to a temp file, which replaces sourceJxzFile for the rest
                // of the method and is deleted in finally.
                string extractFile = Path.GetTempFileName();
                DecryptFile(sourceJxzFile, extractFile, password);
                sourceJxzFile = extractFile;
                encrypted = true;
            }
            // The same temporary Export\Data folder the export uses; it is deleted in finally.
            string extractedFileDir = Path.GetTempPath() + @"\" + ExportBasePath + @"\" + "Data";
            Directory.CreateDirectory(extractedFileDir);

            try
            {
                zipReader.Unzip(sourceJxzFile, extractedFileDir);
                DeviceInfo deviceInfo = GetDeviceInfo(extractedFileDir);
                if (null != deviceInfo)
                {
                    deviceName = deviceInfo.DriverInfo.Name;
                }
            }
            catch (NotSupportedException)
            {
            }
            catch (InvalidDataException)
            {
            }
            finally
            {
                Directory.Delete(extractedFileDir, true);
                if (encrypted)
                {
                    File.Delete(sourceJxzFile);
                }
            }
            return deviceName;
        }

        public string ImportJxzFile(string sourceJxzFile, string password)
        {
            // The device name is assigned before ValidateSetting, so a driver mismatch still
            // returns the archive's name even though nothing has been imported.
            string deviceName = String.Empty;
            ZipReader zipReader = new ZipReader();
            bool encrypted = false;
            if (!String.IsNullOrEmpty(password) && IsEncrypted(sourceJxzFile))
            {
                string extractFile = Path.GetTempFileName();
                DecryptFile(sourceJxzFile, extractFile, password);
                sourceJxzFile = extractFile;
                encrypted = true;
            }
            // Leftover contents from an earlier run are removed before unzipping.
            string extractedFileDir = Path.Combine(Path.Combine(Path.GetTempPath(), ExportBasePath), "Data");
            if (Directory.Exists(extractedFileDir))
            {
                ProjectUtility.DeleteDirectory(extractedFileDir);
            }
            Directory.CreateDirectory(extractedFileDir);

            try
            {
                zipReader.Unzip(sourceJxzFile, extractedFileDir);
                DeviceInfo deviceInfo = GetDeviceInfo(extractedFileDir);
                if (null != deviceInfo)
                {
                    deviceName = deviceInfo.DriverInfo.Name;
                    // ValidateSetting throws NotSupportedException on a driver mismatch, which is
                    // caught below before anything on the machine is changed.
                    ValidateSetting(deviceInfo.DriverInfo.Name, extractedFileDir);
                    ProjectManager projectManager = new ProjectManager(deviceInfo);
                    // Folder paths in the .scp files are expanded in place in the extracted folder
                    // before the settings are imported.
                    ExpandPathForSetting(extractedFileDir);
                    ImportRegistry(deviceInfo, extractedFileDir);
                    IniDocument actionTable = new IniDocument();
                    string actionsPath = Path.Combine(extractedFileDir, "actions");
                    // actionTable.ini maps each action id to its type id for the encryption step.
                    actionTable.Load(Path.Combine(actionsPath, "actionTable.ini"));
                    // Actions are re-encrypted in the extracted folder first, so ImportActions
                    // then copies the encrypted files into the device folder.
                    ImportEncryptActions(extractedFileDir, actionTable, projectManager.ActionDataStore);

                    // ImportActions and ImportPlgs delete and replace the device's actions and job
                    // settings; ImportForms replaces the form database only when the archive
                    // contains one.
                    ImportActions(projectManager.CurrentDeviceDir, extractedFileDir);
                    ImportForms(SpecialPath.FormDbPath, extractedFileDir);
                    ImportPlgs(projectManager.CustomSettingDir, extractedFileDir);
                    // The event mapping is merged into the shared mapping file, and
                    // SetProjectDeploymentState is called with true as the last step.
                    ImportMappingTable(deviceInfo.DriverInfo.Name, extractedFileDir);
                    ProjectManager.SetProjectDeploymentState(deviceInfo, true);
                }

            }
            catch (NotSupportedException)
            {
            }
            catch (InvalidDataException)
            {
            }
            catch (CryptographicException)
            {
                // A CryptographicException is passed on to the caller after finally has cleaned
                // up.
                throw;
            }
            finally
            {
                Directory.Delete(extractedFileDir, true);
                if (encrypted)
                {
                    File.Delete(sourceJxzFile);
                }
            }
            return deviceName;
        }

        public void SetTrue_IsJobSettingProtected(string Configpath)
        {      
            // Loads the XML, scans the children of the top-level AppGlobalSettings element for one
            // named IsJobSettingProtected, sets its text to true and saves; only the first match
            // is changed, and nothing is saved when none matches.
            var DC = new XmlDocument();

            DC.Load(Configpath);

            char[] constant = "AppGlobalSettings".ToCharArray();

            foreach (XmlNode node in DC[new string(constant)])
            {


                constant = "IsJobSettingProtected".ToCharArray();

                if (node.Name == new string(constant))
                {
                    node.InnerText = "true";

                    DC.Save(Configpath);

                    break;
                }
            }
        }

        public void CreateProtectINI(string password)
        {
            // The password arrives encrypted and is turned into plain text by DecryptString before
            // hashing.
            string passwordDec = DecryptString(password, string.Empty);

            string INIPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Mivolix\\Document Capture\\protect.ini";
            // An existing protect.ini under the common application data folder is deleted first.
            if (File.Exists(INIPath)) File.Delete(INIPath);

            // A fresh random GUID salt each time, so the same password gives a different hash on
            // every call.
            Guid salt = Guid.NewGuid();

            string hash = ApplicationUtility.GetHash(passwordDec, salt.ToString());

            string toolpath = GetToolPath();
            // The tool receives /update /salt:<guid> /hash:<hash>, formatted in invariant culture.
            string arg = string.Format(CultureInfo.InvariantCulture, "/update /salt:{0} /hash:{1}", salt, hash);

            // Failures to start or wait for the tool are swallowed, so the caller gets no error if
            // the tool is missing.
            try
            {
                using (var proc = Process.Start(toolpath, arg))
                {
                    proc.WaitForExit();
                }
            }
            catch (Exception)
            {
            }

        }

        public static string DecryptString(string text, string key)
        {
            // Base64-decodes text and DES-decrypts it, with a key and an IV both derived from the
            // UTF-8 bytes of key by ResizeBytesArray.
            using (DES des = new DESCryptoServiceProvider())
            {
                try
                {
                    byte[] keys = Encoding.UTF8.GetBytes(key);
                    // DES uses an 8-byte key and IV, so the key bytes are fitted to that size;
                    // because both come from the same bytes, key and IV end up equal.
                    des.Key = ResizeBytesArray(keys, des.Key.Length);
                    des.IV = ResizeBytesArray(keys, des.IV.Length);
                    using (MemoryStream msIn = new MemoryStream(Convert.FromBase64String(text)))
                    {
                        return DecryptFromStream(des, msIn);
                    }
                }
                catch (ArgumentException)
                {
                    // An ArgumentException from this block is reported as a
                    // CryptographicException.
                    throw new CryptographicException();
                }
            }
        }
        /// <summary>
        /// Fits bytes into newSize bytes: shorter input is copied and zero-padded, longer input is
        /// XOR-folded round the output. For 10 bytes into 8, output[0] = b0^b8, output[1] = b1^b9,
        /// and outputs 2 to 7 are b2 to b7.
        /// </summary>
        private static byte[] ResizeBytesArray(byte[] bytes, int newSize)
        {
            byte[] newBytes = new byte[newSize];
            // Equal lengths take the copy branch and give an exact copy.
            if (bytes.Length <= newSize)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    newBytes[i] = bytes[i];
                }
            }
            else
            {
                int j = 0;
                for (int i = 0; i < bytes.Length; i++)
                {
                    newBytes[j++] ^= bytes[i];
                    // j wraps to 0 after the last slot, so the fold keeps cycling over the output.
                    if (j >= newBytes.Length)
                    {
                        j = 0;
                    }
                }
            }
            return newBytes;
        }

        private static string DecryptFromStream(DES des, MemoryStream msIn)
        {
            // Reads the whole decrypted stream as UTF-8 text; the decryptor uses the DES object's
            // default mode and padding.
            using (ICryptoTransform ict = des.CreateDecryptor())
            {
                using (CryptoStream csIn = new CryptoStream(msIn, ict, CryptoStreamMode.Read))
                {
                    using (StreamReader reader = new StreamReader(csIn, System.Text.Encoding.UTF8))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
        }

        private static string GetToolPath()
        {
            // JobProtectionTool.exe is looked for next to the running assembly, not on the search
            // path.
            string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            return Path.Combine(directory, "JobProtectionTool.exe");
        }

        public void SetIsSilent(string filepath, string isSilent)
        {
            // Writes IsSilent=<value> under [Job] in the given INI file.
            SetValue("Job", "IsSilent", isSilent, filepath);
        }

        public void SetValue(string section, string key, String value, String fileName)
        {
            // Thin wrapper over the Win32 call; section, key and value are written as given.
            WritePrivateProfileString(section, key, value, fileName);
        }

        private static void ExpandPathForSetting(string extractedFileDir)
        {
            // Reverses the export-time Save and Save2 folder conversion for every .scp in the
            // extracted Settings folder, saving each in place.
            foreach (string scpFilePath in Directory.GetFiles(Path.Combine(extractedFileDir, "Settings"), "*.scp"))
            {
                IniDocument scpFile = new IniDocument();
                scpFile.Load(scpFilePath);
                ExpandPathForSection(scpFile, "Save");
                if (scpFile.HasSection("Save2"))
                {
                    ExpandPathForSection(scpFile, "Save2");
                }
                scpFile.Save(scpFilePath);
            }
        }

        private static void ExpandPathForSection(IniDocument doc, string sectionName)
        {
            // Mirrors UpdateSectionVariableForPortableFormat using EnvironmentVariableToPath; the
            // keys are likewise always written back.
            string userDefFolder = doc.GetValueAsString(sectionName, "UserDefFolder", String.Empty);
            doc.SetValueAsString(sectionName, "UserDefFolder", ProjectUtility.EnvironmentVariableToPath(userDefFolder));
            string folder = doc.GetValueAsString(sectionName, "TargetFolder", String.Empty);
            doc.SetValueAsString(sectionName, "TargetFolder", ProjectUtility.EnvironmentVariableToPath(folder));
        }

        private static void ImportPlgs(string targetCustomSettingDir, string sourceDir)
        {
            string customPlgDir = Path.Combine(sourceDir, "Settings");
            string customSettingDir = targetCustomSettingDir;

            // The device's custom settings folder is emptied first, so jobs not in the archive are
            // gone after import.
            if (Directory.Exists(customSettingDir))
            {
                ProjectUtility.DeleteDirectory(customSettingDir);
            }
            Directory.CreateDirectory(customSettingDir);

            foreach (string plgFilePath in Directory.GetFiles(customPlgDir, "*.plg"))
            {
                // Each job is loaded from the archive, its file-format settings converted back by
                // HardcodedKeyToEncryptDpapi, and saved as <Id>.plg in the device folder.
                ProjectInfo projectInfo = new ProjectInfo(plgFilePath, false);
                projectInfo.ScanProfile.SaveSettings.FileFormatSettings.HardcodedKeyToEncryptDpapi();
                projectInfo.Save(Path.Combine(customSettingDir, projectInfo.Id.ToString(CultureInfo.InvariantCulture) + ".plg"));

                // Images sit in a folder named by the job's Uid, both in the archive and in the
                // target.
                string oldImageDir = Path.Combine(customPlgDir + Path.DirectorySeparatorChar + projectInfo.Uid);
                string newImageDir = Path.Combine(customSettingDir + Path.DirectorySeparatorChar + projectInfo.Uid);
                projectInfo.CopyImageFiles(oldImageDir, newImageDir);
            }
        }

        /// <summary>
        /// Copies a folder tree recursively. Files and subfolders are in separate try blocks: an
        /// IOException while copying files stops the rest of that folder's files, but subfolders
        /// are still tried; File.Copy does not overwrite, so an existing target file raises one.
        /// </summary>
        private static void CopyFiles(string inputDir, string targetDir)
        {
            try
            {
                foreach (string filepath in Directory.GetFiles(inputDir, "*.*"))
                {
                    string targetFilePath = targetDir;
                    targetFilePath = Path.Combine(targetFilePath, Path.GetFileName(filepath));
                    File.Copy(filepath, targetFilePath);
                }
            }
            catch (IOException e)
            {
                // Skip the file copy error
                System.Diagnostics.Debug.WriteLine(e);
            }
            try
            {
                foreach (string directoryPath in Directory.GetDirectories(inputDir))
                {
                    string targetSubDir = Path.Combine(targetDir, Path.GetFileName(directoryPath));
                    Directory.CreateDirectory(targetSubDir);
                    CopyFiles(directoryPath, targetSubDir);
                }
            }
            catch (IOException e)
            {
                // Skip the file copy error
                System.Diagnostics.Debug.WriteLine(e);
            }
        }

        private static void ImportForms(string formDbPath, string sourceDir)
        {
            string formDir = Path.Combine(sourceDir, "FormDb");
            // The form database is replaced only when the archive has a FormDb folder; otherwise
            // it is left untouched.
            if (Directory.Exists(formDir))
            {
                if (Directory.Exists(formDbPath))
                {
                    ProjectUtility.DeleteDirectory(formDbPath);
                }
                Directory.CreateDirectory(formDbPath);
                CopyFiles(formDir, formDbPath);
            }
        }

        private static void ImportActions(string deviceSettingDir, string sourceDir)
        {
            string actionsDir = Path.Combine(sourceDir, "actions");
            string destActionsDir = Path.Combine(deviceSettingDir, "actions");

            // The device's actions folder is always emptied and refilled, so actions not in the
            // archive are removed.
            if (Directory.Exists(destActionsDir))
            {
                ProjectUtility.DeleteDirectory(destActionsDir);
            }
            Directory.CreateDirectory(destActionsDir);
            CopyFiles(actionsDir, destActionsDir);
        }

        private static void ImportEncryptActions(string sourceDir, Dictionary<Guid, Guid> jobKeys, ProjectManager projectManager)
        {
            // Like the IniDocument overload, but takes each action's type id from jobKeys, keyed
            // by action id, and creates actions through projectManager.ActionDataStore without a
            // folder argument.
            string customActionDir = Path.Combine(sourceDir, "actions");
            foreach (string actionPath in Directory.GetFiles(customActionDir, "*.xml"))
            {
                string actionId = Path.GetFileNameWithoutExtension(actionPath);

                Guid typeId;
                // Guid.Parse throws FormatException for a file name that is not a GUID; action ids
                // missing from jobKeys are skipped.
                if (!jobKeys.TryGetValue(Guid.Parse(actionId), out typeId))
                {
                    continue;
                }

                IAction action = projectManager.ActionDataStore.CreateAction(typeId, Guid.Parse(actionId));
                if (action == null)
                {
                    continue;
                }

                IExportProtectionInfoProvider exportProtectionAction = action as IExportProtectionInfoProvider;
                if (exportProtectionAction != null)
                {
                    exportProtectionAction.EncryptForImport(actionPath);
                }
            }
        }

        private static void ImportEncryptActions(string sourceDir, IniDocument doc, ActionStore actionStore)
        {
            // For each .xml in the extracted actions folder, finds its type id in actionTable.ini
            // and lets actions implementing IExportProtectionInfoProvider encrypt the file in
            // place.
            string customActionDir = Path.Combine(sourceDir, "actions");

            foreach (string actionPath in Directory.GetFiles(customActionDir, "*.xml"))
            {
                string actionId = Path.GetFileNameWithoutExtension(actionPath);

                string typeId = doc.GetValueAsString(actionId, "TypeId", String.Empty);
                // Files with no TypeId in the table are later copied unchanged by ImportActions.
                if (String.IsNullOrEmpty(typeId))
                {
                    continue;
                }

                IAction action = actionStore.CreateAction(Guid.Parse(typeId), Guid.Parse(actionId), customActionDir);
                if (action == null)
                {
                    continue;
                }

                IExportProtectionInfoProvider exportProtectionAction = action as IExportProtectionInfoProvider;
                if (exportProtectionAction != null)
                {
                    exportProtectionAction.EncryptForImport(actionPath);
                }
            }
        }

        private void ImportMappingTable(string driverName, string dir)
        {
            // Merges the archive's mapping into the machine's event mapping file under section
            // DCEX.<driver>. Every id from EventIdStart to EventIdEnd is written, and ids missing
            // from Mapping.ini become 0; for start 100 and end 102 with only 101=5 in the archive,
            // the result is 100=0, 101=5, 102=0.
            IniDocument setting = new IniDocument();
            setting.Load(Path.Combine(dir, "Setting.ini"));
            // The section name Export matches ExportBasePath used when writing; with no range keys
            // both values default to 0, and only id 0 is written.
            int start = setting.GetValueAsInt("Export", "EventIdStart", 0);
            int end = setting.GetValueAsInt("Export", "EventIdEnd", 0);

            IniDocument subject = new IniDocument();
            subject.Load(Path.Combine(dir, "Mapping.ini"));

            IniDocument mainObject = new IniDocument();
            mainObject.Load(SpecialPath.EventMappingFile);

            for (int i = start; i <= end; i++)
            {
                string id = i.ToString(CultureInfo.InvariantCulture);
                int mappedId = subject.GetValueAsInt(driverName, id, 0);
                // Entries in other sections and outside the range stay as loaded, since the file
                // is updated key by key rather than replaced.
                mainObject.SetValueAsInt("DCEX." + driverName, id, mappedId);
            }
            SaveMapping(mainObject);
        }

        protected virtual void SaveMapping(IniDocument mapping)
        {
            // The base version saves the merged mapping over SpecialPath.EventMappingFile.
            mapping.Save(SpecialPath.EventMappingFile);
        }

        private DeviceInfo GetDeviceInfo(string extractedFileDir)
        {
            // Rebuilds a minimal DeviceInfo from Setting.ini: driver name, model id and model
            // dependency, with the other driver fields zero or false. A missing Device gives an
            // empty name, a missing ModelId gives 0, and a missing HasDepend counts as dependent.
            IniDocument deviceDoc = new IniDocument();
            deviceDoc.Load(Path.Combine(extractedFileDir, "Setting.ini"));

            string deviceName = deviceDoc.GetValueAsString(ExportBasePath, "Device", "");
            int modelId = deviceDoc.GetValueAsInt(ExportBasePath, "ModelId", 0);

            DriverProperty driver = new DriverProperty(deviceName, 0, 0, false);
            DeviceInfo deviceInfo = new DeviceInfo { DriverInfo = driver, ModelDependency = (deviceDoc.GetValueAsInt(ExportBasePath, "HasDepend", 1) != 0) };
            deviceInfo.SetModelId(modelId);

            return deviceInfo;
        }

        protected virtual void ValidateSetting(string currentDriverName, string dir)
        {
            // Compares the given driver name case-sensitively with Device in Setting.ini; a
            // mismatch throws NotSupportedException, which ImportJxzFile catches.
            IniDocument doc = new IniDocument();
            doc.Load(dir + @"\Setting.ini");
            string driverName = doc.GetValueAsString(ExportBasePath, "Device", "");
            if (currentDriverName != driverName)
            {
                throw new NotSupportedException("Cannot load export file. Device is not matched.");
            }
        }

        internal bool IsEncrypted(string inputFileName)
        {
            using (FileStream inputFileStream = new FileStream(inputFileName, FileMode.Open))
            {
                // True only when the file's first bytes equal the signature; a file shorter than
                // the signature leaves zeros in the buffer and returns false, and a missing file
                // throws.
                byte[] signature = Encoding.ASCII.GetBytes(EncryptSignature);
                byte[] buffer = new byte[signature.Length + 4];
                inputFileStream.Read(buffer, 0, signature.Length);
                return (Encoding.ASCII.GetString(buffer, 0, signature.Length) == EncryptSignature);
            }
        }
    }
}
