namespace Mivolix.Action
{
    using Mivolix.Action.SharePoint;
    using System;
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>
    /// Creates SharePoint actions from their settings files; the host finds it by this name.
    /// </summary>
    public class ActionFactory : IActionFactory
    {
        private readonly Guid sharePointActionGuid = new Guid(SharePointActionImpl.C_ACTION_TYPE_ID);

        public virtual bool IsSupportedType(Guid typeId)
        {
            return typeId == this.sharePointActionGuid;
        }

        public virtual IAction Create(Guid typeId, string fileName)
        {
            if(!IsSupportedType(typeId))
            {
                return null;
            }

            XmlSerializer xs = new XmlSerializer(typeof(SharePointActionImpl));
            using(StreamReader sr = new StreamReader(fileName))
            {
                return xs.Deserialize(sr) as SharePointActionImpl;
            }
        }

        public Guid[] GetSupportedTypeId()
        {
            return new Guid[]
            {
                this.sharePointActionGuid
            };
        }
    }
}
