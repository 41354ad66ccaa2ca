/*
 * Regroups an image database so that separator-delimited groups whose first image carries the same
 * value under one of three folder text properties are joined. The images are split into groups at
 * separator images, and each group whose first image matches an earlier group is merged into that
 * earlier group. The flattened result becomes an index map applied through ApplyOrderModifier.
 * Per-image flags for the same positions then go through ApplyPropteryModifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mivolix.DocumentCaptureCore;
using Mivolix.Imaging.IO;

namespace DocumentCapture
{
    /// <summary>
    /// <see cref="IImageDatabase"/> の順序を入れ替えるクラス.
    /// </summary>
    public class ImageDatabaseModifier
    {
        /// <summary>
        ///  <see cref="IImageDatabase"/> の順序を入れ替える(JobMergeと区切り逆順の組み合わせ用).
        /// </summary>
        /// <param name="imageDatabase">対象とする <see cref="IImageDatabase"/>.</param>
        public static void ApplyModifier(IImageDatabase imageDatabase, SaveSetting saveSetting)
        {
            DCPLog.Info("Combine = {0}, EnableCombine={1}", saveSetting.JobSeparationSettings.CombineSameResult, saveSetting.JobSeparationSettings.EnableCombineSameResult());

            // Both the combine setting and its enabling check must be true; otherwise nothing is
            // read or changed.
            if (saveSetting.JobSeparationSettings.CombineSameResult != true) return;
            if (saveSetting.JobSeparationSettings.EnableCombineSameResult() != true) return;
            var separatedLists = new List<List<Tuple<int, ModifierType>>>();
            var graphic = new List<Tuple<int, ModifierType>>();

            for (int i = 0; i < imageDatabase.ItemCount; i++)
            {
                var imageFile = imageDatabase.GetImageFile(i);
                bool separator = false;
                {
                    var val = imageFile.GetProperty("IsSeparator");
                    if (val != null && val is bool)
                    {
                        separator = true;
                    }
                }
                // A separator closes the current group and opens the next, so each later group
                // starts with its separator image; if item 0 is a separator, the first group stays
                // empty.
                if (separator)
                {
                    separatedLists.Add(graphic);
                    graphic = new List<Tuple<int, ModifierType>>();
                }
                graphic.Add(new Tuple<int, ModifierType>(i, ModifierType.None));
            }
            separatedLists.Add(graphic);
            // Property keys compared on each group's first image, tried in this order; the first
            // key whose value was already seen decides the merge.
            const string JobName = "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.Text";
            const string ImageFileName = "Folder.6116993a-66de-4244-b8c1-4613495f19a4.Text";
            const string CoverImageFileName = "Folder.ff7236fb-7773-4947-9877-aa3f6df09397.Text";
            // Maps a (key, value) pair to the index of the first group that had it.
            var collection = new Dictionary<Tuple<string, string>, int>();
            {
                for (int i = 0; i < separatedLists.Count; i++)
                {
                    var list = separatedLists[i];
                    // Empty groups, either a leading one or one already merged away, are skipped.
                    if (list.Count == 0)
                    {
                        continue;
                    }
                    int index = list[0].Item1;
                    var imageFile = imageDatabase.GetImageFile(index);
                    foreach (var keyString in new string[] { JobName, ImageFileName, CoverImageFileName })
                    {
                        var propPair = GetPropertyAsPair(imageFile, keyString);
                        if (propPair != null)
                        {
                            // On a match, the group's first entry is flagged Minus1SeparatorCount,
                            // and the whole group is appended to the earlier group and emptied.
                            // Example: groups [0,1], [2,3] and [4,5], where the first and third
                            // share a job name, give the order [0,1,4,5,2,3] with the flag at
                            // position 2.
                            if (collection.ContainsKey(propPair))
                            {
                                // データの統合
                                list[0] = new Tuple<int, ModifierType>(list[0].Item1, ModifierType.Minus1SeparatorCount);
                                separatedLists[collection[propPair]].AddRange(list);
                                list.Clear();
                                break;
                            }
                            else
                            {
                                // A new pair registers this group, and the remaining keys are
                                // still checked.
                                collection.Add(propPair, i);
                            }
                        }
                    }
                }
            }
            var orderModifier = separatedLists.SelectMany((List<Tuple<int, ModifierType>> a) => { return a; }).ToList();
            var mapA = new List<int>();
            var mapImgFileCount = new List<ModifierType>();
            for (int i = 0; i < orderModifier.Count; i++)
            {
                mapA.Add(0);
                mapImgFileCount.Add(ModifierType.None);
            }
            for (int i = 0; i < orderModifier.Count; i++)
            {
                // mapA[i] is the original index of the image that should stand at position i, and
                // mapImgFileCount holds the flag for that same position.
                mapA[i] = orderModifier[i].Item1;
                mapImgFileCount[i] = orderModifier[i].Item2;
            }

            {
                bool applyModifier = false;
                // The order modifier is skipped when mapA is the identity, meaning nothing moved.
                for (int i = 0; i < mapA.Count; i++)
                {
                    if (mapA[i] != i)
                    {
                        applyModifier = true;
                        break;
                    }
                }
                if (applyModifier)
                {
                    // The flags are indexed by the new order, so a failed reorder stops here
                    // before any property change.
                    if (imageDatabase.ApplyOrderModifier(mapA))
                    {
                        DCPLog.Info("ApplyOrderModifier() => true");
                    }
                    else
                    {
                        DCPLog.Info("ApplyOrderModifier() => false");
                        return;
                    }
                }
            }
            {
                bool applyModifier = false;
                for (int i = 0; i < mapImgFileCount.Count; i++)
                {
                    // Property changes are applied only if at least one position carries a flag
                    // other than None; a failure is only logged.
                    if ((int)mapImgFileCount[i] != (int)ModifierType.None)
                    {
                        applyModifier = true;
                        break;
                    }
                }
                if (applyModifier)
                {
                    if (imageDatabase.ApplyPropteryModifier(mapImgFileCount))
                    {
                        DCPLog.Info("ApplyPropteryModifier() => true");
                    }
                    else
                    {
                        DCPLog.Info("ApplyPropteryModifier() => false");
                    }
                }
            }
            return;
        }
        /// <summary>
        /// Returns the key paired with its string value, so equal values under different keys stay
        /// distinct dictionary keys; returns null when the property is missing or not a string.
        /// </summary>
        static Tuple<string, string> GetPropertyAsPair(IImageFile imageFile, string key)
        {
            object val = imageFile.GetProperty(key);
            if (val != null && val is string)
            {
                return new Tuple<string, string>(key, val as string);
            }
            return null;
        }
    }
}
