/*
 * Provides helpers for hand-written XML, chiefly ParseTree, which walks an element's children and
 * dispatches each one to a handler by name.
 */
using System.Collections.Generic;
using System.Xml;
using System;

namespace Mivolix.Action
{
	internal static class SerializationUtility
	{
		public static void WriteBooleanElement(XmlWriter writer, string elementName, bool value)
		{
			writer.WriteStartElement(elementName);
			writer.WriteValue(value);
			writer.WriteEndElement();
		}

		public static void SkipElement(XmlReader reader)
		{
			reader.Skip();
		}

		/// <summary>
		/// Loops until the reader sits on the end tag named endElementName at the starting depth,
		/// then consumes that tag. Every handler must move the reader past its element, or the loop
		/// sees the same node again. Unregistered nodes, including whitespace, are skipped. An
		/// empty start element or reaching EOF returns early.
		/// </summary>
		public static void ParseTree(XmlReader reader, Dictionary<string, XmlElementFoundEventHandler> handlers, string endElementName)
		{
			int depth = reader.Depth;
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}
			reader.Read();
			while (depth != reader.Depth || (reader.NodeType != XmlNodeType.EndElement || !reader.Name.Equals(endElementName)))
			{
				if (handlers.ContainsKey(reader.Name))
				{
					handlers[reader.Name].Invoke();
				}
				else
				{
					SkipElement(reader);
				}
				if (reader.EOF)
				{
					return;
				}
			}
			reader.ReadEndElement();
		}
	}
}
