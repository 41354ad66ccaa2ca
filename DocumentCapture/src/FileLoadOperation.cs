namespace DocumentCapture
{
    /// <summary>
    /// What loaded files do to the pages: add them at the end, insert them, or replace pages.
    /// </summary>
    internal enum FileLoadOperation { Add, Insert, Replace }
}
