namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// Receives the name of each file an encoder has written.
    /// </summary>
    public interface IFileNameStore
    {
        void AddFileName(string fileName);
    }
}
