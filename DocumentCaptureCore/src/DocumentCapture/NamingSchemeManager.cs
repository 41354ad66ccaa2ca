/*
 * Holds the fixed list of three naming item type IDs (barcode, OCR, form) that FileEncodeManager
 * walks when it reads and copies per-page text properties.
 */
using System;
using System.Collections.Generic;
using Mivolix.Imaging;

namespace DocumentCapture
{
    class NamingSchemeManager
    {
        static readonly IReadOnlyCollection<Guid> namingSchemeGuid;
        static NamingSchemeManager()
        {
            namingSchemeGuid = new List<Guid>();
            namingSchemeGuid = new List<Guid>
            {
                BarcodeCharacterNamingItem.GetTypeId(),
                OcrCharacterNamingItem.GetTypeId(),
                FormCharacterNamingItem.GetTypeId()
            };
        }

        /// <summary>
        /// Gets the all item IDs.
        /// </summary>
        /// <value>
        /// The item ID.
        /// </value>
        /// <returns></returns>
        public static IEnumerable<Guid> ItemIDs
        {
            // Yields the IDs one at a time in list order, so callers get a sequence rather than
            // the list itself.
            get 
            {
                foreach (Guid itemID in namingSchemeGuid)
                {
                    yield return itemID;
                }
            }
        }

    }
}
