namespace Mivolix.Action
{
    using Mivolix.Action.WebDAV;
    using System;
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>
    /// Creates WebDAV actions from their settings files; the host finds it by this name.
    /// </summary>
    public class ActionFactory : IActionFactory
    {
        private readonly Guid webDavActionGuid = new Guid("DE39C694-1CB9-41D0-B59B-A52843D7FBF3");

        public virtual bool IsSupportedType(Guid typeId)
        {
            return typeId == this.webDavActionGuid;
        }

        public virtual IAction Create(Guid typeId, string fileName)
        {
            if(!IsSupportedType(typeId))
            {
                return null;
            }

            XmlSerializer xs = new XmlSerializer(typeof(WebDavActionImpl));
            using(StreamReader sr = new StreamReader(fileName))
            {
                return xs.Deserialize(sr) as WebDavActionImpl;
            }
        }

        public Guid[] GetSupportedTypeId()
        {
            return new Guid[]
            {
                this.webDavActionGuid
            };
        }
    }
}
