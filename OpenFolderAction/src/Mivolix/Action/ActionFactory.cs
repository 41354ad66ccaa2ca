namespace Mivolix.Action
{
    using Mivolix.Action.OpenFolder;
    using System;
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>
    /// Creates open-folder actions from their settings files; the host finds it by this name.
    /// </summary>
    public class ActionFactory : IActionFactory
    {
        private readonly Guid openFolderActionGuid = new OpenFolderActionImpl().TypeId;

        public virtual bool IsSupportedType(Guid typeId)
        {
            return typeId == this.openFolderActionGuid;
        }

        public virtual IAction Create(Guid typeId, string fileName)
        {
            if(!IsSupportedType(typeId))
            {
                return null;
            }

            XmlSerializer xs = new XmlSerializer(typeof(OpenFolderActionImpl));
            using(StreamReader sr = new StreamReader(fileName))
            {
                return xs.Deserialize(sr) as OpenFolderActionImpl;
            }
        }

        public Guid[] GetSupportedTypeId()
        {
            return new Guid[]
            {
                this.openFolderActionGuid
            };
        }
    }
}
