using System;
using System.Collections.Generic;
using System.Globalization;
using DocumentCapture;
using Mivolix.Imaging.IO;

namespace DocumentCaptureCore
{
    /// <summary>
    /// 保存したページ1枚分の注釈（保存先ファイル、文書内のページ番号、認識結果の文字列）
    /// </summary>
    public class PageAnnotation
    {
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        /// <summary>
        /// プロパティ名の一覧
        /// </summary>
        public IEnumerable<string> PropertyNames => properties.Keys;

        /// <summary>
        /// プロパティ値を取得する。ない場合はnull。
        /// </summary>
        public string GetProperty(string name)
        {
            string value;
            return properties.TryGetValue(name, out value) ? value : null;
        }

        internal void SetProperty(string name, string value)
        {
            properties[name] = value;
        }
    }

    /// <summary>
    /// 削除されなかったページの注釈を、ページ順に並べたもの
    /// </summary>
    public class PageAnnotationList
    {
        private readonly List<PageAnnotation> pages = new List<PageAnnotation>();

        /// <summary>
        /// 注釈の数
        /// </summary>
        public int Count => pages.Count;

        /// <summary>
        /// 指定したページの注釈を取得する。範囲外はnull。
        /// </summary>
        public PageAnnotation GetPage(int index)
        {
            return (index >= 0 && index < pages.Count) ? pages[index] : null;
        }

        internal void Add(PageAnnotation page)
        {
            pages.Add(page);
        }
    }

    /// <summary>
    /// 保存したページから注釈を作成する
    /// </summary>
    public static class AnnotationGenerator
    {
        /// <summary>
        /// ジョブ分割が有効で、ページが区切りと認識されたかどうか
        /// </summary>
        public static bool IsSeparator(SaveSetting setting, IImageFile file)
        {
            object isSeparator = file.GetProperty("IsSeparator");
            return isSeparator is bool && (bool)isSeparator
                && setting.JobSeparationSettings != null && setting.JobSeparationSettings.UseJobSeparation;
        }

        /// <summary>
        /// 区切りページを削除する設定で、ページが区切りかどうか
        /// </summary>
        public static bool IsDeleted(SaveSetting setting, bool isSeparator)
        {
            return isSeparator && setting.JobSeparationSettings != null && setting.JobSeparationSettings.DeleteSeparatorPage;
        }

        /// <summary>
        /// ページごとの保存ファイル名から注釈の一覧を作成する。削除したページは含めない。
        /// </summary>
        /// <param name="setting">保存設定</param>
        /// <param name="sources">保存したページ</param>
        /// <param name="fileNames">ページごとの保存ファイル名（sourcesと同じ並び）</param>
        public static PageAnnotationList CreateAnnotationList(SaveSetting setting, IList<IImageFile> sources, IList<string> fileNames)
        {
            var list = new PageAnnotationList();
            var kept = new List<KeyValuePair<IImageFile, string>>();
            for (int i = 0; i < sources.Count; i++)
            {
                if (IsDeleted(setting, IsSeparator(setting, sources[i])))
                {
                    continue;
                }
                kept.Add(new KeyValuePair<IImageFile, string>(sources[i], i < fileNames.Count ? fileNames[i] : null));
            }

            // 同じファイルに保存されたページの中での番号と、そのファイルのページ数
            var pageCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (var page in kept)
            {
                string key = page.Value ?? string.Empty;
                int count;
                pageCounts.TryGetValue(key, out count);
                pageCounts[key] = count + 1;
            }

            var pageNumbers = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (var page in kept)
            {
                string key = page.Value ?? string.Empty;
                int number;
                pageNumbers.TryGetValue(key, out number);
                pageNumbers[key] = ++number;

                var annotation = new PageAnnotation();
                annotation.SetProperty("FilePath", page.Value);
                annotation.SetProperty("DocumentPageNumber", number.ToString(CultureInfo.InvariantCulture));
                annotation.SetProperty("TotalDocumentPageCount", pageCounts[key].ToString(CultureInfo.InvariantCulture));
                foreach (string name in page.Key.GetPropertyKeys())
                {
                    if (name.EndsWith(".Text", StringComparison.Ordinal) || name.EndsWith(".SymbolType", StringComparison.Ordinal))
                    {
                        annotation.SetProperty(name, Convert.ToString(page.Key.GetProperty(name), CultureInfo.InvariantCulture));
                    }
                }
                list.Add(annotation);
            }
            return list;
        }
    }
}
