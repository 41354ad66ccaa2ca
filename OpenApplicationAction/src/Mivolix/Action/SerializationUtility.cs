/*
 * Helpers for hand-written XML. ParseTree reads a parent element by dispatching each child to a
 * handler looked up by element name, and the other methods write or read boolean and base64
 * elements.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Mivolix.Action
{
    /// <summary>
    /// Elementごとに呼び出されるデリゲート
    /// </summary>
    internal delegate void XmlElementFoundEventHandler();

    internal static class SerializationUtility
    {
        public static void WriteBooleanElement(XmlWriter writer, string name, bool value)
        {
            writer.WriteStartElement(name);
            writer.WriteValue(value);
            writer.WriteEndElement();
        }

        public static void SkipElement(XmlReader reader)
        {
            reader.Skip();
        }

        public static void ParseTree(XmlReader reader, Dictionary<string, XmlElementFoundEventHandler> readerDictionary 
                                                     , string elementName)
        {
            // The matching end tag is recognised only at this depth, so a nested element with the
            // same name does not end the loop.
            int depth = reader.Depth;
            // An empty parent such as '<OpenApplicationAction />' has no end tag, so it is
            // consumed and no handler runs.
            if(reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.Read();

            while(true)
            {
                if(reader.EOF)
                {
                    return;
                }

                if(depth == reader.Depth
                && reader.NodeType == XmlNodeType.EndElement
                && reader.Name.Equals(elementName))
                {
                    reader.ReadEndElement();
                    return;
                }

                // Whitespace and text nodes have names that are not dictionary keys, so they are
                // skipped one node at a time.
                if(readerDictionary.ContainsKey(reader.Name))
                {
                    readerDictionary[reader.Name]();
                }
                else
                {
                    SkipElement(reader);
                }
            }
        }

        public static byte[] ReadElementContentsAsBaseEncodedBinary(XmlReader reader, int byteCount)
        {
            string text = reader.ReadElementContentAsString();
            byte[] bytes = System.Convert.FromBase64String(text);
            // byteCount comes from the caller. A length mismatch throws InvalidOperationException,
            // and bad base64 throws FormatException.
            if(byteCount != bytes.Length)
            {
                throw new InvalidOperationException();
            }
            return bytes;
        }

        public static void WriteElementContentsAsBaseEncodedBinary(XmlWriter writer, string name, byte[] data)
        {
            writer.WriteStartElement(name);
            // The invariant culture keeps the count's digits the same in every locale.
            writer.WriteAttributeString("bytecount", data.Length.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteBase64(data, 0, data.Length);
            writer.WriteEndElement();
        }
    }
}
