using System.ComponentModel;

namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// Writes the pages added to it into one or more files in one format.
    /// </summary>
    public interface IFileEncoder
    {
        event ProgressChangedEventHandler ProgressChanged;
        void AddFile(IImageFile imageFile);
        void Save(IFileNameGenerator nameSource, IFileNameStore nameStore);
        void SetEncoderProperty(string key, object value);
        void Cancel();
    }
}
