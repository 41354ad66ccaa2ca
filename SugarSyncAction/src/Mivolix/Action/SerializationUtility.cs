using System.Collections.Generic;
using System.Xml;

namespace Mivolix.Action
{
    internal static class SerializationUtility
    {
        public static void WriteBooleanElement(XmlWriter writer, string name, bool value)
        {
            writer.WriteStartElement(name);
            writer.WriteValue(value);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the text of the element the reader stands on and moves past it.
        /// </summary>
        public static string ReadElementValue(XmlReader reader)
        {
            return reader.ReadElementContentAsString();
        }

        public static bool ReadBooleanElementValue(XmlReader reader)
        {
            return reader.ReadElementContentAsBoolean();
        }

        public static void SkipElement(XmlReader reader)
        {
            reader.Skip();
        }

        /// <summary>
        /// Runs the handler of each child element of the element the reader stands on; the
        /// handlers read their element themselves, others are skipped. Ends after the end tag
        /// named elementName.
        /// </summary>
        public static void ParseTree(XmlReader reader, Dictionary<string, XmlElementFoundEventHandler> readerDictionary, string elementName)
        {
            var depth = reader.Depth;
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.Read();
            while (depth != reader.Depth || reader.NodeType != XmlNodeType.EndElement || !reader.Name.Equals(elementName))
            {
                if (reader.NodeType == XmlNodeType.Element && readerDictionary.ContainsKey(reader.Name))
                {
                    readerDictionary[reader.Name]();
                }
                else
                {
                    SkipElement(reader);
                }
                if (reader.EOF) return;
            }
            reader.ReadEndElement();
        }
    }
}
