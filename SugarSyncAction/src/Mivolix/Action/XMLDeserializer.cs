/*
 * Declares the parameterless void callback that the SugarSync action's ReadXml keys by XML element
 * name.
 */
namespace Mivolix.Action
{
    internal delegate void XmlElementFoundEventHandler();
}
