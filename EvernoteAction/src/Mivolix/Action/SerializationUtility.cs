using System.Collections.Generic;
using System.Xml;

namespace Mivolix.Action
{
    internal static class SerializationUtility
    {
        /// <summary>
        /// Boolean要素をXMLに書き込みます。
        /// </summary>
        /// <param name="writer">XmlWriter</param>
        /// <param name="name">ノードの名前</param>
        /// <param name="value">ノードの値</param>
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

        public static void ParseTree(XmlReader reader, Dictionary<string, XmlElementFoundEventHandler> readerDictionary, string elementName)
        {
            var depth = reader.Depth;
            reader.Read();
            do
            {
                if (readerDictionary.ContainsKey(reader.Name))
                {
                    readerDictionary[reader.Name]();
                }
                else
                {
                    // 辞書型に登録されていないNodeは無視する
                    // 次のノードへ
                    SerializationUtility.SkipElement(reader);
                }
                if (reader.EOF) return;
            }
            while (depth != reader.Depth || (reader.NodeType != XmlNodeType.EndElement || !reader.Name.Equals(elementName)));
            reader.ReadEndElement();
        }
    }
}
