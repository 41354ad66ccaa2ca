namespace Mivolix.Imaging.Filter
{
    /// <summary>
    /// One result of a filter run; values are read by key ("Text", "Rectangle" …), null when the
    /// key is unknown.
    /// </summary>
    public interface IImageProperty
    {
        object GetData(string keyName);
    }
}
