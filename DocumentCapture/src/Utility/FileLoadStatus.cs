/*
 * Collects the outcome of loading files: an encryption flag, an error flag and the names of
 * failing files.
 */
using System.Collections.Generic;

namespace DocumentCapture.Utility
{
    class FileLoadStatus
    {
        public bool IsEncrypted { get; set; }
        public bool HasError { get; internal set; }
        public List<string> ErrorFiles { get; } = new List<string>();
    }
}
