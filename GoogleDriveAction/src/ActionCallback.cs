namespace Mivolix.DocumentCapture.Action
{
    /// <summary>
    /// Reads one element of the settings file; XmlReadHelper calls it on the element's start tag.
    /// </summary>
    internal delegate void ActionCallback();
}
