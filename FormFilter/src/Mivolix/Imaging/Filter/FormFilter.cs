using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace Mivolix.Imaging.Filter
{
    /// <summary>
    /// Registers forms (a name and a sample page each) in the form database folder and tells
    /// which registered form a page is. A page is compared by its layout: both pages are shrunk
    /// to a grid of grey averages, and the correlation of the two grids must reach the matching
    /// threshold. With AutoRotation a page upside down matches too.
    /// The folder holds FormList.txt (one "id TAB name" line per form) and a PNG per form.
    /// </summary>
    public class FormFilter : IImageFilter, IDisposable
    {
        private const string ListFile = "FormList.txt";
        private const int GridSize = 32;

        /// <summary>
        /// Least correlation for a match at the Low, Middle and High thresholds.
        /// </summary>
        private static readonly double[] Thresholds = { 0.6, 0.75, 0.9 };

        private readonly List<FormDesignInfo> forms = new List<FormDesignInfo>();
        private readonly Dictionary<Guid, double[]> features = new Dictionary<Guid, double[]>();
        private readonly Dictionary<Guid, bool> enabled = new Dictionary<Guid, bool>();
        private string databasePath = string.Empty;
        private int threshold = 1;
        private bool autoRotation;
        private bool detectAll = true;
        private List<FormDesignInfo> candidates = new List<FormDesignInfo>();

        public Guid Id => new Guid("4A0F6E2B-8C1D-4B7E-A3F5-9D2C6B1E0F47");

        public event ProgressChangedEventHandler ProgressChanged;

        public int PropertyCount => candidates.Count > 0 ? 1 : 0;

        public void Cancel()
        {
        }

        public void SetFilterProperty(string key, object value)
        {
            if (key == "FormDatabasePath" && value is string path)
            {
                databasePath = path;
                Load();
            }
            else if (key == "FormMatchingThreashold" && value is int level)
                threshold = Math.Max(0, Math.Min(Thresholds.Length - 1, level));
            else if (key == "AutoRotation" && value is bool rotate)
                autoRotation = rotate;
            else if (key == "DetectAll" && value is bool all)
                detectAll = all;
            else if (key.StartsWith("FormEnabled.", StringComparison.Ordinal) && value is bool on
                && Guid.TryParse(key.Substring("FormEnabled.".Length), out Guid id))
                enabled[id] = on;
        }

        /// <summary>
        /// Index 0 (or any index from 0) is the best match: "Text" is its name. Index -1 is the
        /// whole result: "TargetFormCount" and, per candidate from the best down, "FormName.N"
        /// and "FormPicture.N" (the path of its sample page).
        /// </summary>
        public IImageProperty GetProperty(int index)
        {
            var found = candidates;
            if (index < 0)
                return new FormProperty(key =>
                {
                    if (key == "TargetFormCount") return found.Count;
                    int n;
                    if (key.StartsWith("FormName.") && int.TryParse(key.Substring(9), out n) && n < found.Count) return found[n].Name;
                    if (key.StartsWith("FormPicture.") && int.TryParse(key.Substring(12), out n) && n < found.Count) return GetPicturePath(found[n].Id);
                    return null;
                });
            return found.Count > 0 ? new FormProperty(key => key == "Text" ? found[0].Name : null) : null;
        }

        public void ProcessImage(IBitmapImage bmp)
        {
            candidates = Match(GetFeature(bmp), false);
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(100, null));
        }

        /// <summary>
        /// The id of the registered form the page is, or Guid.Empty. allForms leaves the enabled
        /// states aside.
        /// </summary>
        public Guid FindForm(IBitmapImage bmp, bool allForms)
        {
            return Match(GetFeature(bmp), allForms).FirstOrDefault()?.Id ?? Guid.Empty;
        }

        public int GetFormCount()
        {
            return forms.Count;
        }

        public FormDesignInfo GetDesignInfo(int index)
        {
            return forms[index];
        }

        public FormDesignInfo GetDesignInfo(Guid id)
        {
            return forms.FirstOrDefault(f => f.Id == id);
        }

        /// <summary>
        /// Registers a form; Guid.Empty when the page already matches a registered form.
        /// </summary>
        public Guid AddFormW(string name, IBitmapImage bmp)
        {
            if (FindForm(bmp, true) != Guid.Empty)
                return Guid.Empty;
            var info = new FormDesignInfo(Guid.NewGuid(), name);
            forms.Add(info);
            SavePicture(info.Id, bmp);
            Save();
            return info.Id;
        }

        public void UpdateForm(Guid id, string name, IBitmapImage bmp)
        {
            FormDesignInfo info = GetDesignInfo(id);
            if (info == null)
                return;
            info.Name = name;
            SavePicture(id, bmp);
            Save();
        }

        /// <summary>
        /// 0 when the form can be told from others; 1 when its page is too plain (its grid varies
        /// by less than 2 grey levels); 2 when no such form is registered.
        /// </summary>
        public int ValidateForm(Guid id)
        {
            double[] feature = GetFormFeature(id);
            if (feature == null)
                return 2;
            return Math.Sqrt(feature.Sum(v => v * v) / feature.Length) >= 2 ? 0 : 1;
        }

        public IBitmapImage GetPicture(Guid id)
        {
            return DcBitmapFactory.CreateBitmap(GetPicturePath(id));
        }

        public void Dispose()
        {
            features.Clear();
        }

        private string GetPicturePath(Guid id)
        {
            return Path.Combine(databasePath, id.ToString() + ".png");
        }

        private void Load()
        {
            forms.Clear();
            features.Clear();
            string file = Path.Combine(databasePath, ListFile);
            if (!File.Exists(file))
                return;
            foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
            {
                string[] parts = line.Split(new[] { '\t' }, 2);
                if (parts.Length == 2 && Guid.TryParse(parts[0], out Guid id))
                    forms.Add(new FormDesignInfo(id, parts[1]));
            }
        }

        private void Save()
        {
            Directory.CreateDirectory(databasePath);
            File.WriteAllLines(Path.Combine(databasePath, ListFile), forms.Select(f => f.Id + "\t" + f.Name), Encoding.UTF8);
        }

        private void SavePicture(Guid id, IBitmapImage bmp)
        {
            Directory.CreateDirectory(databasePath);
            DcBitmapEncoder.Save(bmp, GetPicturePath(id), ImageFileType.Png, new Dictionary<string, string>());
            features[id] = GetFeature(bmp);
        }

        private double[] GetFormFeature(Guid id)
        {
            if (!features.ContainsKey(id))
            {
                if (GetDesignInfo(id) == null || !File.Exists(GetPicturePath(id)))
                    return null;
                using (IBitmapImage picture = GetPicture(id))
                    features[id] = GetFeature(picture);
            }
            return features[id];
        }

        /// <summary>
        /// The forms the feature matches, best first.
        /// </summary>
        private List<FormDesignInfo> Match(double[] page, bool allForms)
        {
            var scored = new List<KeyValuePair<FormDesignInfo, double>>();
            foreach (FormDesignInfo form in forms)
            {
                if (!allForms && !detectAll && !(enabled.TryGetValue(form.Id, out bool on) && on))
                    continue;
                double[] feature = GetFormFeature(form.Id);
                if (feature == null)
                    continue;
                double score = Similarity(page, feature);
                if (autoRotation)
                    score = Math.Max(score, Similarity(page.Reverse().ToArray(), feature));
                if (score >= Thresholds[threshold])
                    scored.Add(new KeyValuePair<FormDesignInfo, double>(form, score));
            }
            return scored.OrderByDescending(s => s.Value).Select(s => s.Key).ToList();
        }

        private static double[] GetFeature(IBitmapImage bmp)
        {
            byte[] gray = new byte[bmp.PixelWidth * bmp.PixelHeight];
            bmp.CopyPixels(new DcRectangle(0, 0, bmp.PixelWidth, bmp.PixelHeight), gray, bmp.PixelWidth, 0, DcPixelFormats.Format8bppGrayScale);
            return GetFeature(gray, bmp.PixelWidth, bmp.PixelHeight);
        }

        /// <summary>
        /// The page as a GridSize × GridSize grid of grey averages, less their mean, so that a
        /// lighter or darker scan of the same form gives the same layout. Read back to front, the
        /// grid is the page turned upside down.
        /// </summary>
        public static double[] GetFeature(byte[] gray, int width, int height)
        {
            var sums = new double[GridSize * GridSize];
            var counts = new int[GridSize * GridSize];
            for (int y = 0; y < height; y++)
            {
                int row = y * GridSize / height * GridSize;
                for (int x = 0; x < width; x++)
                {
                    int cell = row + x * GridSize / width;
                    sums[cell] += gray[y * width + x];
                    counts[cell]++;
                }
            }
            for (int i = 0; i < sums.Length; i++)
                sums[i] = counts[i] > 0 ? sums[i] / counts[i] : 0;
            double mean = sums.Average();
            return sums.Select(v => v - mean).ToArray();
        }

        /// <summary>
        /// Correlation of two grids, from -1 to 1; 0 when either is one shade all over.
        /// </summary>
        public static double Similarity(double[] a, double[] b)
        {
            double ab = 0, aa = 0, bb = 0;
            for (int i = 0; i < a.Length; i++)
            {
                ab += a[i] * b[i];
                aa += a[i] * a[i];
                bb += b[i] * b[i];
            }
            return aa == 0 || bb == 0 ? 0 : ab / Math.Sqrt(aa * bb);
        }

        private class FormProperty : IImageProperty
        {
            private readonly Func<string, object> getData;

            public FormProperty(Func<string, object> getData)
            {
                this.getData = getData;
            }

            public object GetData(string keyName)
            {
                return getData(keyName);
            }
        }
    }
}
