namespace Mivolix.Mail
{
    /// <summary>
    /// Fixed names the mail senders put into the messages.
    /// </summary>
    internal static class AppSpec
    {
        /// <summary>
        /// Character set of Japanese mail (ISO-2022-JP).
        /// </summary>
        public const string JIS_ENCODING_NAME = "iso-2022-jp";

        /// <summary>
        /// Subtype of the attachments' media type, after "application/".
        /// </summary>
        public const string CONTENT_TYPE_OCTET_STREAM = "octet-stream";
    }
}
