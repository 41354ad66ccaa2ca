using System;
using System.Xml.Serialization;

namespace Mivolix.Action
{
    /// <summary>
    /// Represents an XML element handler delegate.
    /// </summary>
    internal delegate void XmlElementFoundEventHandler();
}
