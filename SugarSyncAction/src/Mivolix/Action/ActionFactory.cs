using System;
using System.IO;
using System.Xml.Serialization;
using Mivolix.DocumentCapture.Action;

namespace Mivolix.Action
{
    /// <summary>
    /// Creates the SugarSync action from its saved settings file.
    /// </summary>
    public class ActionFactory : IActionFactory
    {
        private readonly Guid sugarSyncActionGuid = new Guid("{C7531DE3-D5E3-4B72-9924-12DCF65C0FC5}");

        public virtual bool IsSupportedType(Guid typeId)
        {
            // Must match SugarSyncActionImpl.TypeId.
            return typeId == this.sugarSyncActionGuid;
        }

        public virtual IAction Create(Guid typeId, string fileName)
        {
            if (!IsSupportedType(typeId))
            {
                return null;
            }

            XmlSerializer xs = new XmlSerializer(typeof(SugarSyncActionImpl));
            using (StreamReader sr = new StreamReader(fileName))
            {
                return xs.Deserialize(sr) as SugarSyncActionImpl;
            }
        }

        public Guid[] GetSupportedTypeId()
        {
            return new Guid[] { this.sugarSyncActionGuid };
        }
    }
}
