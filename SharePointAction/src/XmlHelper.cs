using System.Collections.Generic;
using System.Xml;

namespace Mivolix.Action.SharePoint
{
	/// <summary>
	/// Element reading and writing for SharePointActionImpl's settings file.
	/// </summary>
	internal static class XmlHelper
	{
		public static string ReadString(XmlReader reader, string name)
		{
			return reader.ReadElementContentAsString();
		}

		public static bool ReadBool(XmlReader reader, string name)
		{
			return reader.ReadElementContentAsBoolean();
		}

		public static void WriteBool(XmlWriter writer, string name, bool value)
		{
			writer.WriteElementString(name, XmlConvert.ToString(value));
		}

		/// <summary>
		/// Reads the children of the element named rootName: each known element goes to its
		/// handler, which reads it whole; any other node is skipped.
		/// </summary>
		public static void ReadFileBody(XmlReader reader, Dictionary<string, ReadElementHandler> handlers, string rootName)
		{
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}
			int depth = reader.Depth;
			reader.Read();
			while (!reader.EOF && !(reader.Depth == depth && reader.NodeType == XmlNodeType.EndElement && reader.Name == rootName))
			{
				ReadElementHandler handler;
				if (reader.NodeType == XmlNodeType.Element && handlers.TryGetValue(reader.Name, out handler))
				{
					handler();
				}
				else
				{
					reader.Skip();
				}
			}
			if (!reader.EOF)
			{
				reader.ReadEndElement();
			}
		}
	}
}
