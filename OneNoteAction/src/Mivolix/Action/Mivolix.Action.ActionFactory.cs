/*
 * Builds actions from saved XML files for a single type id. Create returns null for any other id,
 * and otherwise deserializes the file into a OneNoteActionImpl. GetSupportedTypeId reports that
 * same id.
 */
using Mivolix.DocumentCapture.Action;
using System;
using Mivolix.Action;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Mivolix.Action
{
	public class ActionFactory : IActionFactory
	{
		/// <summary>
		/// Built from the same table entry as OneNoteActionImpl.TypeId, so saved actions report an
		/// id that passes IsSupportedType.
		/// </summary>
		private readonly Guid supportedTypeId = new Guid(StringTable.t(882667696));

		public ActionFactory()
		{
		}

		public virtual bool IsSupportedType(Guid typeId)
		{
			return typeId == supportedTypeId;
		}

		public virtual IAction Create(Guid typeId, string fileName)
		{
			if (!IsSupportedType(typeId))
			{
				return null;
			}
			XmlSerializer serializer = new XmlSerializer(typeof(OneNoteActionImpl));
			// A DTD in the file makes reading throw instead of being processed, and with a null
			// XmlResolver no external resource is resolved.
			using (StreamReader reader = new StreamReader(fileName))
			using (XmlReader xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
			{
				return (OneNoteActionImpl)serializer.Deserialize(xmlReader);
			}
		}

		public Guid[] GetSupportedTypeId()
		{
			Guid[] typeIds = new Guid[1];
			typeIds[0] = supportedTypeId;
			return typeIds;
		}
	}
}
