using System.Collections.Generic;

namespace Mivolix.Mail
{
    /// <summary>
    /// A message handed to the MAPI clients: sender, subject, text, recipients and attached files.
    /// </summary>
    internal class MapiMailMessage
    {
        private readonly List<string> recipients = new List<string>();
        private readonly List<string> attachments = new List<string>();

        public string FromAddress { get; set; }

        public string Subject { get; set; }

        public string Contents { get; set; }

        public IList<string> Recipients
        {
            get { return this.recipients; }
        }

        public IList<string> Attachments
        {
            get { return this.attachments; }
        }

        public void AddRecipient(string mailAddress)
        {
            this.recipients.Add(mailAddress);
        }

        public void AddAttachment(string filePath)
        {
            this.attachments.Add(filePath);
        }
    }
}
