using System.Collections.Generic;
using System.Xml;

namespace Mivolix.DocumentCapture.Action
{
    internal static class XmlReadHelper
    {
        /// <summary>
        /// Calls the reader of each child element of the element the reader stands on and skips
        /// the others; ends after that element's end tag (or an end tag named endElementName).
        /// </summary>
        public static void ReadXml(XmlReader reader, Dictionary<string, ActionCallback> sectionReaders, string endElementName)
        {
            int depth = reader.Depth;
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.Read();
            while (!reader.EOF)
            {
                if (reader.NodeType == XmlNodeType.EndElement && (reader.Depth == depth || reader.LocalName == endElementName))
                {
                    reader.ReadEndElement();
                    return;
                }
                ActionCallback callback;
                if (reader.NodeType == XmlNodeType.Element && sectionReaders.TryGetValue(reader.LocalName, out callback))
                {
                    string name = reader.LocalName;
                    int elementDepth = reader.Depth;
                    callback();
                    // The readers take the element's text and leave the reader on its end tag; one
                    // that read nothing leaves it on the start tag, and the element is passed over.
                    if (reader.NodeType == XmlNodeType.Element && reader.LocalName == name && reader.Depth == elementDepth)
                    {
                        reader.Skip();
                    }
                    else if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == elementDepth)
                    {
                        reader.Read();
                    }
                    continue;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    reader.Skip();
                }
                else
                {
                    reader.Read();
                }
            }
        }
    }
}
