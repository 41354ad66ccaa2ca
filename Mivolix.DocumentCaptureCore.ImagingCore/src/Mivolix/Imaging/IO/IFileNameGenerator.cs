namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// Gives the path, without extension, of the file that starts at a page.
    /// </summary>
    public interface IFileNameGenerator
    {
        string CreateFileName(int pageIndex);
    }
}
