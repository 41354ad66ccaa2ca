namespace Mivolix.DocumentCapture.Action
{
    internal static class GoogleConstant
    {
        /// <summary>
        /// Folder under the user's application data that keeps the Google sign-in token.
        /// </summary>
        public const string GOOGLE_CREDENTIAL_FOLDER = "MIVOLIX.GoogleDriveAction.Credentials";
    }
}
