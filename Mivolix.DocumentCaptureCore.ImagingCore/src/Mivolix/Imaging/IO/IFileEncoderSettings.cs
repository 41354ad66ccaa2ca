namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// A format's settings as ordered key/value pairs; GetValue returns null for an unknown key.
    /// </summary>
    public interface IFileEncoderSettings
    {
        int Count { get; }
        string GetKey(int index);
        object GetValue(string key);
        void SetValue(string key, object value);
    }
}
