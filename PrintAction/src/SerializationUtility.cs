/*
 * Static helpers for hand-written XML serialization: writing a boolean element, writing and
 * reading base64 binary elements that carry a bytecount attribute, skipping unwanted content, and
 * walking an element's children through a name-to-handler table. ParseTree drives the reading
 * side. It steps past the start tag, sends each node by name to its handler or skips it, and stops
 * once it has consumed the matching end tag at the starting depth. Each handler has to move the
 * reader past its own element, because ParseTree reads the same node name again right after a
 * handler returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Mivolix.Action
{
	/// <summary>シリアライゼーションに関するユーティリティクラス</summary>
	internal static class SerializationUtility
	{
		#region import methods

		/// <summary>Boolean型の要素を出力する</summary>
		/// <param name="writer">データ出力用のXmlWriter</param>
		/// <param name="name">要素名</param>
		/// <param name="value">値</param>
		public static void WriteBooleanElement(XmlWriter writer, string name, bool value)
		{
			writer.WriteStartElement(name);
			// WriteValue renders the bool in XML Schema form, as true or false.
			writer.WriteValue(value);
			writer.WriteEndElement();
		}
		#endregion
		#region import methods

		/// <summary>指定された要素の内容をスキップする(要素の内容及びサブ要素を読み進める)</summary>
		/// <param name="reader">データ入力用のXmlReader</param>
		public static void SkipElement(XmlReader reader)
		{
			// On an element this moves past its end tag, children included. On any other node it
			// just advances to the next node.
			reader.Skip();
		}
		#endregion

		#region ParseTree
		/// <summary>XML要素のツリーを解析しながら、指定されたメソッドを実行する</summary>
		/// <param name="reader">データ入力用のXmlReader</param>
		/// <param name="readerDictionary">アクセス可能な要素が格納された Dictionary オブジェクト</param>
		/// <param name="elementName">XmlReaderの開始タグ</param>
		public static void ParseTree(XmlReader reader, Dictionary<string, XmlElementFoundEventHandler> readerDictionary, string elementName)
		{
			int currentDepth = reader.Depth;
			// Moves off the start tag, so the loop begins at the first child node.
			reader.Read();

			do
			{
				if (readerDictionary.ContainsKey(reader.Name))
				{
					readerDictionary[reader.Name]();
				}
				else
				{
					// その他不明な要素はスキップ
					SkipElement(reader);
				}
				//終了タグに行き着いたら終了する。
				if(reader.EOF){
					break;
				}
				// Only an end tag at the start element's own depth ends the loop, so a nested
				// child with the same name cannot stop it early.
				if (currentDepth == reader.Depth &&
					reader.NodeType == XmlNodeType.EndElement &&
					reader.Name.Equals(elementName))
				{
					// Consuming the closing tag leaves the caller's reader on the node after this
					// element.
					reader.ReadEndElement();
					break;
				}
			} while (true);
		}

		#endregion

		#region import methods

		/// <summary>「byteCount」属性で指定されたByte数分のデータを受け取る</summary>
		/// <param name="reader">データ入力用のXmlReader</param>
		/// <param name="byteCount">Base64でエンコードされているデータをBinaryにした場合のデータ数</param>
		/// <returns>デコードしたバイナリデータを格納する配列</returns>
		/// <exception cref="InvalidOperationException">引数で指定されたbyteCountとデコード後のデータ数とが一致しない</exception>
		public static byte[] ReadElementContentsAsBaseEncodedBinary(XmlReader reader, int byteCount)
		{
			string stringData = reader.ReadElementContentAsString();
			byte[] binaryData = Convert.FromBase64String(stringData);
			// For example, a byteCount of 3 requires text that decodes to exactly 3 bytes, such as
			// four base64 characters. Any other length throws, and text that is not valid base64
			// already fails in FromBase64String.
			if(byteCount != binaryData.Length)
			{
				throw new InvalidOperationException();
			}
			return binaryData;
		}

		/// <summary>バイナリデータをBase64でエンコードして書き込む</summary>
		/// <param name="writer">データ出力用のXmlWriter</param>
		/// <param name="name">要素名</param>
		/// <param name="data">出力するデータを格納するByte配列</param>
		public static void WriteElementContentsAsBaseEncodedBinary(XmlWriter writer, string name, byte[] data)
		{
			writer.WriteStartElement(name);
			// The length is formatted with the invariant culture, so the reading side can parse it
			// as a plain integer and pass it in as byteCount.
			writer.WriteAttributeString("bytecount", data.Length.ToString(CultureInfo.InvariantCulture));
			writer.WriteBase64(data, 0, data.Length);
			writer.WriteEndElement();
		}

		#endregion
	}
}
