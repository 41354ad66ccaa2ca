/*
 * Collects the parts of an outgoing message (subject, body, sender, recipients and attachment file
 * paths) for subclasses whose overridden Send or SendAsync deliver it. Recipients and attachments
 * are added one at a time and read back only as enumerations.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mivolix.Mail
{
    internal class MailActionBase
    {
        private string _subject;
        private string _body;
        private string _sender;
        private List<string> _to = new List<string>();
        private List<string> _attachments = new List<string>();

        public MailActionBase()
        {

        }

        /// <summary>
        /// There are no checks: null, empty and duplicate addresses are all stored and enumerated
        /// in the order they were added.
        /// </summary>
        public void AddRecipient(string mailAddress)
        {
            this._to.Add(mailAddress);
        }

        public void AddAttachment(string filePath)
        {
            this._attachments.Add(filePath);
        }


        public string Subject
        {
            get
            {
                return this._subject;
            }
            set
            {
                this._subject = value;
            }
        }

        public string Body
        {
            get
            {
                return this._body;
            }
            set
            {
                this._body = value;
            }
        }

        public string Sender
        {
            get
            {
                return this._sender;
            }
            set
            {
                this._sender = value;
            }
        }

        /// <summary>
        /// The base versions throw NotImplementedException, so a derived type must override
        /// whichever of these two methods it is sent through.
        /// </summary>
        public virtual void Send()
        {
            throw new System.NotImplementedException();
        }

        public virtual Task SendAsync()
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// The iterator hands out items without exposing the list, so callers cannot add or remove
        /// through it. It reads the live list lazily, so calling AddAttachment during an
        /// enumeration throws InvalidOperationException on the next step; ToAddresses behaves the
        /// same way.
        /// </summary>
        public IEnumerable<string> Attachments
        {
            get
            {
                foreach (var a in this._attachments)
                    yield return a;
            }
        }

        public IEnumerable<string> ToAddresses
        {
            get 
            {
                foreach (var a in _to)
                    yield return a;  
            }
        }
    }
}
