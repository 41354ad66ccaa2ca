using System;
using System.IO;
using System.Xml.Serialization;
using Mivolix.Mail;

namespace Mivolix.Action
{
    /// <summary>
    /// Creates the mail action from its saved settings file.
    /// </summary>
    public class ActionFactory : IActionFactory
    {
        private readonly Guid mailActionGuid = new Guid("{FA68145A-E8A6-42B9-BEC1-3F157D013667}");

        public virtual bool IsSupportedType(Guid typeId)
        {
            // Must match MailActionImpl.TypeId.
            return typeId == this.mailActionGuid;
        }

        public virtual IAction Create(Guid typeId, string fileName)
        {
            if (!IsSupportedType(typeId))
            {
                return null;
            }

            XmlSerializer xs = new XmlSerializer(typeof(MailActionImpl));
            using (StreamReader sr = new StreamReader(fileName))
            {
                return xs.Deserialize(sr) as MailActionImpl;
            }
        }

        public Guid[] GetSupportedTypeId()
        {
            return new Guid[] { this.mailActionGuid };
        }
    }
}
