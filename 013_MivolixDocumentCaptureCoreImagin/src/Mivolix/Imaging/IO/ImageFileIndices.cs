using System;

namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// Pages put on the clipboard: their ids, the process they belong to and whether they were
    /// copied (0) or cut (1).
    /// </summary>
    [Serializable]
    public class ImageFileIndices
    {
        public ImageFileIndices(Guid[] items, int processId, int sourceOperation)
        {
            Items = items;
            ProcessId = processId;
            SourceOperation = sourceOperation;
        }

        public Guid[] Items { get; private set; }
        public int ProcessId { get; private set; }
        public int SourceOperation { get; private set; }
    }
}
