using System;
using System.IO;
using System.Xml.Serialization;
using Mivolix.Action.EvernoteConnector;

namespace Mivolix.Action
{
    // クラスはテストコードで使用しているので public
    public class ActionFactory : IActionFactory
    {
        private readonly Guid evernoteActionGuid = new Guid("{F8F56EBC-FE66-4C52-925B-CB2F9115BCF6}");
        public virtual bool IsSupportedType(Guid typeId)
        {
            return typeId == evernoteActionGuid;
        }

        public virtual IAction Create(Guid typeId, string fileName)
        {
            if (!IsSupportedType(typeId))
            {
                return null;
            }

            var serializer = new XmlSerializer(typeof(EvernoteActionImpl));

            EvernoteActionImpl eaction;
            using (var stream = new StreamReader(fileName))
            {
                eaction = (EvernoteActionImpl)serializer.Deserialize(stream);
            }
            return eaction;

        }


        public Guid[] GetSupportedTypeId()
        {
            return new[] { evernoteActionGuid };
        }
    }
}
