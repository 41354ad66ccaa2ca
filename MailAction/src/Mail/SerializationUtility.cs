using System.Collections.Generic;
using System.Xml;

namespace Mivolix.Mail
{
    /// <summary>
    /// Reads and writes the elements of the mail settings files. Two handler forms are in use: the
    /// account setting's handlers read their own element, the action's handlers are told the
    /// reader and report whether they took the element.
    /// </summary>
    internal static class SerializationUtility
    {
        public static void WriteBooleanElement(XmlWriter writer, string name, bool value)
        {
            writer.WriteStartElement(name);
            writer.WriteValue(value);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the text of a Boolean element and moves past it.
        /// </summary>
        public static bool ReadBooleanElement(XmlReader reader)
        {
            return reader.ReadElementContentAsBoolean();
        }

        /// <summary>
        /// Reads the value of the Boolean element the reader stands on and leaves the reader on
        /// its end tag (or on the element itself when it is empty). Returns the last Read result.
        /// </summary>
        public static bool ParseBooleanElement(XmlReader reader, out bool value)
        {
            value = false;
            if (reader.IsEmptyElement)
            {
                return true;
            }
            var result = reader.Read();
            if (result && reader.NodeType == XmlNodeType.Text)
            {
                value = XmlConvert.ToBoolean(reader.Value.Trim());
                result = reader.Read();
            }
            return result;
        }

        /// <summary>
        /// Runs the handler of each child element of the element the reader stands on; handlers
        /// read their element themselves. Ends after the end tag named elementName.
        /// </summary>
        public static void ParseTree(XmlReader reader, Dictionary<string, Mivolix.Core.XmlElementFoundEventHandler> readerDictionary, string elementName)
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
                    reader.Skip();
                }
                if (reader.EOF) return;
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Runs the handler of each child element of the element the reader stands on, at most
        /// maxElements of them, and stops on that element's end tag.
        /// </summary>
        public static void ParseTree(XmlReader reader, Dictionary<string, Mivolix.Action.XmlElementFoundEventHandler> readerDictionary, int maxElements)
        {
            var depth = reader.Depth;
            if (reader.IsEmptyElement)
            {
                return;
            }
            var count = 0;
            var read = true;
            while (!read || reader.Read())
            {
                read = true;
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                {
                    return;
                }
                if (reader.NodeType != XmlNodeType.Element || reader.Depth != depth + 1)
                {
                    continue;
                }
                Mivolix.Action.XmlElementFoundEventHandler handler;
                if (readerDictionary.TryGetValue(reader.LocalName, out handler))
                {
                    var name = reader.LocalName;
                    var wasEmpty = reader.IsEmptyElement;
                    bool complete;
                    if (!handler(reader, out complete))
                    {
                        return;
                    }
                    if (++count >= maxElements)
                    {
                        return;
                    }
                    // A handler reading an empty element moves the reader on to the next node: the
                    // next child, which is taken without reading further, or this element's end.
                    if (wasEmpty && reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                    {
                        return;
                    }
                    if (wasEmpty && reader.NodeType == XmlNodeType.Element && reader.Depth == depth + 1 && reader.LocalName != name)
                    {
                        read = false;
                    }
                }
            }
        }
    }
}
