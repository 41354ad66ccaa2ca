namespace Mivolix.Action
{
    /// <summary>
    /// An action whose settings file holds secrets (passwords, tokens) that are encrypted for this
    /// user and must be re-encrypted when jobs are exported and imported.
    /// </summary>
    public interface IExportProtectionInfoProvider
    {
        /// <summary>
        /// Whether the settings file at the path holds information that needs protection on export.
        /// </summary>
        bool HasExportProtectionRequiredInfo(string path);

        /// <summary>
        /// Re-encrypts an imported settings file for this user.
        /// </summary>
        bool EncryptForImport(string file);

        /// <summary>
        /// Re-encrypts a settings file so that it can be exported.
        /// </summary>
        bool DecryptForExport(string file);
    }
}
