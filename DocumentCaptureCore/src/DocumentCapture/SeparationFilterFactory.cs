/*
 * Turns a settings type ID into a new settings object by cloning a matching prototype from a
 * lazily built list of nine separation filter settings. An ID matching none of them yields null.
 */
using System;
using System.Collections.Generic;

namespace DocumentCapture
{
    public static class SeparationFilterFactory
    {
        static private IReadOnlyCollection<IImageFilterSetting> itemPrototypes;

        static private void InitPrototype()
        {
            if(itemPrototypes == null)
            {
                // Built only once; later calls reuse the same prototypes, which are never returned
                // directly.
                itemPrototypes = new List<IImageFilterSetting>
                {
                    new FixedPageFilterSetting(),
                    new BlankPageFilterSetting(),
                    new OcrFilterSetting(),
                    new BarcodeFilterSetting(),
                    new FormFilterSetting(),
                    new SizeFilterSetting(),
                    new PatchCodeFilterSetting(),
                    new PassportFilterSetting(),
                    new TD1DocFilterSetting(),
                };
            }
        }

        static public IImageFilterSetting Create(Guid typeId)
        {
            if (itemPrototypes == null) InitPrototype();

            foreach (var item in itemPrototypes)
            {
                if(item.TypeId == typeId)
                {
                    // A clone is returned, so callers can change their copy without affecting the
                    // shared prototype. A clone that is not an IImageFilterSetting would come back
                    // as null.
                    return item.Clone() as IImageFilterSetting;
                }
            }

            return null;
        }
    }
}
