/*
 * Holds a dialog's nullable result plus a bag of extra values keyed by string. SetData overwrites
 * an existing key, and GetData returns null for a missing key.
 */
using System.Collections.Generic;

namespace DocumentCapture.Utility
{
    public class DialogServiceResult
    {
        public bool? Result { get; set; }

        private readonly Dictionary<string, object> dataDict = new Dictionary<string, object>();
        public object GetData(string key)
        {
            if (dataDict.ContainsKey(key))
            {
                return dataDict[key];
            }
            return null;
        }

        public void SetData(string key, object value)
        {
            dataDict[key] = value;
        }
    }
}
