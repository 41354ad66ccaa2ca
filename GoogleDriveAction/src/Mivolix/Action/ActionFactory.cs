using System;
using System.IO;
using System.Xml.Serialization;
using Mivolix.DocumentCapture.Action;

namespace Mivolix.Action
{
    /// <summary>
    /// Creates the Google Drive action from its saved settings file.
    /// </summary>
    public class ActionFactory : IActionFactory
    {
        private readonly Guid googleDriveActionGuid = new Guid("{D6E2B268-AF8F-4ba2-B7B3-6931466675E1}");

        public virtual bool IsSupportedType(Guid typeId)
        {
            // Must match GoogleDriveActionImpl.TypeId.
            return typeId == this.googleDriveActionGuid;
        }

        public virtual IAction Create(Guid typeId, string fileName)
        {
            if (!IsSupportedType(typeId))
            {
                return null;
            }

            XmlSerializer xs = new XmlSerializer(typeof(GoogleDriveActionImpl));
            using (StreamReader sr = new StreamReader(fileName))
            {
                return xs.Deserialize(sr) as GoogleDriveActionImpl;
            }
        }

        public Guid[] GetSupportedTypeId()
        {
            return new Guid[] { this.googleDriveActionGuid };
        }
    }
}
