using System.Collections.Generic;
using System.Xml;

namespace Mivolix.Action.WebDAV
{
    /// <summary>
    /// Element reading and writing for WebDavActionImpl's settings file.
    /// </summary>
    internal static class XmlHelper
    {
        public static void Write(XmlWriter writer, string name, bool value)
        {
            writer.WriteElementString(name, value.ToString());
        }

        /// <summary>
        /// Reads the children of the element named rootName. Each known element goes to its
        /// handler, which reads its text with ReadString; the end tag is passed here. Any other
        /// node is skipped.
        /// </summary>
        public static void Read(XmlReader reader, Dictionary<string, ElementHandler> elements, string rootName)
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
                ElementHandler handler;
                if (reader.NodeType == XmlNodeType.Element && elements.TryGetValue(reader.Name, out handler))
                {
                    string name = reader.Name;
                    bool empty = reader.IsEmptyElement;
                    handler();
                    if (reader.Name == name && (empty ? reader.NodeType == XmlNodeType.Element : reader.NodeType == XmlNodeType.EndElement))
                    {
                        reader.Read();
                    }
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
