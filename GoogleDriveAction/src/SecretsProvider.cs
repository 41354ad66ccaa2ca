using System.IO;

namespace Mivolix.DocumentCapture.Action
{
    /// <summary>
    /// The plug-in's Google OAuth client registration (an installed-app client secrets file).
    /// </summary>
    internal static class SecretsProvider
    {
        /// <summary>
        /// File beside the plug-in that holds the client secrets JSON in its stored (RawEncrypt)
        /// form. The program's own registration is not part of the sources.
        /// </summary>
        private const string CLIENT_SECRETS_FILE = "GoogleDriveClientSecrets.dat";

        /// <summary>
        /// Returns the stored client secrets; RawEncrypt with the client secrets key gives the
        /// JSON back.
        /// </summary>
        public static string GoogleCredentialsFileOfClientSide()
        {
            string path = Path.Combine(Path.GetDirectoryName(typeof(SecretsProvider).Assembly.Location), CLIENT_SECRETS_FILE);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException(GoogleClientAuthenticationException(), path);
            }
            return File.ReadAllText(path);
        }

        /// <summary>
        /// The message shown when the plug-in cannot sign in to Google Drive.
        /// </summary>
        public static string GoogleClientAuthenticationException()
        {
            return "Could not sign in to Google Drive with this account.";
        }
    }
}
