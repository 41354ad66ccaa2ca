/*
 * Immutable pair of a category number and a download key name used to build version-check
 * requests.
 */
namespace DocumentCapture
{
    public class PrdSoftInfo
    {
        public PrdSoftInfo(int category, string key)
        {
            this.CategoryNum = category;
            this.DownloadKeyName = key;
        }

        public int CategoryNum { get; }

        public string DownloadKeyName { get; }
    }
}
