/*
 * Declares a parameterless callback that ParseTree invokes for a registered element name.
 */
namespace Mivolix.Action
{
	internal delegate void XmlElementFoundEventHandler();
}
