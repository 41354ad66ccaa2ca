namespace Mivolix.Action
{
    internal delegate void XmlElementFoundEventHandler();
}
