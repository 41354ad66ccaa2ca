/*
 * Serializable clipboard payload: the item Guids plus whether they were cut or copied, defaulting
 * to Copy.
 */
using System;
using System.Collections.Generic;

namespace DocumentCapture.Utility
{
    [Serializable()]
    class ClipboardImage
    {
        public enum OperationType
        {
            Cut = 0,
            Copy = 1,
        }
        public OperationType operationType = OperationType.Copy;
        public List<Guid> itemsList = new List<Guid>();
    }
}
