using System.Xml;

namespace Mivolix.Action
{
    /// <summary>
    /// Called by SerializationUtility.ParseTree with the reader on the start tag of the element
    /// found. Returns the result of the last Read, and sets complete when the element was taken.
    /// </summary>
    internal delegate bool XmlElementFoundEventHandler(XmlReader reader, out bool complete);
}
