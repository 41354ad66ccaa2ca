/*
 * Plain holder for one user index entry's four strings; the constructor assigns them as given, and
 * Element is null when omitted.
 */
namespace DocumentCapture
{
    public class IndexItem
    {
        public IndexItem(string key, string name, string colume, string element=null)
        {
            Key = key;
            Name = name;
            Colume = colume;
            Element = element;
        }

        public string Key;
        public string Name;
        public string Colume;
        public string Element;
    }
    
}
