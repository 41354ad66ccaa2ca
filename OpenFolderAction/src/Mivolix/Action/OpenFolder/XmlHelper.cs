using System.Collections.Generic;
using System.Xml;

namespace Mivolix.Action.OpenFolder
{
    /// <summary>
    /// Element reading and writing for OpenFolderActionImpl's settings file.
    /// </summary>
    internal static class XmlHelper
    {
        public static void WriteElementString(XmlWriter writer, string name, bool value)
        {
            writer.WriteElementString(name, value.ToString());
        }

        /// <summary>
        /// Reads the children of the element named rootName: each known element goes to its
        /// reader, which reads it whole; any other node is skipped.
        /// </summary>
        public static void ReadXml(XmlReader reader, Dictionary<string, ElementReader> readers, string rootName)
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
                ElementReader elementReader;
                if (reader.NodeType == XmlNodeType.Element && readers.TryGetValue(reader.Name, out elementReader))
                {
                    elementReader();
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
