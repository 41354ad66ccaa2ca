using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Mivolix.DocumentCapture.Engine;
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace Mivolix.Imaging.Filter
{
    /// <summary>
    /// OCR of a page's target area (or the whole page) through an OCR engine: the multi-language
    /// engine NuOCREngine when EngineMode is "NuanceMultiLanguageOcr", else YdOCREngine. When that
    /// engine is not installed (its constructor throws NotSupportedException) there is no result.
    /// The text keeps only the enabled character types.
    /// </summary>
    public class OCRFilter : IImageFilter, IDisposable
    {
        public const string NuanceEngineMode = "NuanceMultiLanguageOcr";

        /// <summary>
        /// The "…_Enabled" keys and the characters each one lets through; characters of no class,
        /// such as spaces and line breaks, always pass.
        /// </summary>
        private static readonly Dictionary<string, Func<char, bool>> CharacterKeys = new Dictionary<string, Func<char, bool>>
        {
            { "NumericCharacter_Enabled", char.IsDigit },
            { "SmallAlphabetType_Enabled", char.IsLower },
            { "CapitalAlphabetCharacter_Enabled", char.IsUpper },
            { "SymbolCharacter_Enabled", c => char.IsPunctuation(c) || char.IsSymbol(c) },
        };

        private readonly Dictionary<string, object> engineProperties = new Dictionary<string, object>();
        private readonly HashSet<string> enabledCharacters = new HashSet<string>(CharacterKeys.Keys);
        private bool allCharacters = true;
        private bool detectAllArea;
        private DcRectangleF targetArea = new DcRectangleF(0, 0, 30, 30);
        private string engineMode = string.Empty;
        private IImageFilter engine;
        private IImageProperty property;

        public Guid Id => new Guid("B3E0C1A2-6D4F-4C8B-9A7E-5F2D1C0B8A96");

        public event ProgressChangedEventHandler ProgressChanged;

        public int PropertyCount => property != null ? 1 : 0;

        public void Cancel()
        {
            engine?.Cancel();
        }

        public IImageProperty GetProperty(int index)
        {
            return property;
        }

        public void SetFilterProperty(string key, object value)
        {
            switch (key)
            {
                case "EngineMode":
                    if (!Equals(engineMode, value))
                        CloseEngine();
                    engineMode = value as string ?? string.Empty;
                    break;
                case "DetectAllArea_Enabled":
                    detectAllArea = value is bool all && all;
                    break;
                case "TargetArea":
                    if (value is DcRectangleF area) targetArea = area;
                    break;
                case "AllCharacterType_Enabled":
                    allCharacters = value is bool allTypes && allTypes;
                    break;
                case "Language":
                case "MaxTextLength":
                    engineProperties[key] = value;
                    break;
                default:
                    if (CharacterKeys.ContainsKey(key) && value is bool enabled)
                    {
                        if (enabled) enabledCharacters.Add(key); else enabledCharacters.Remove(key);
                    }
                    break;
            }
        }

        public void ProcessImage(IBitmapImage bmp)
        {
            property = null;
            IImageFilter ocr = GetEngine();
            if (ocr != null)
            {
                foreach (var pair in engineProperties)
                    ocr.SetFilterProperty(pair.Key, pair.Value);
                ocr.SetFilterProperty("TargetArea", detectAllArea
                    ? new DcRectangleF(0, 0, bmp.PixelWidth / bmp.HorizontalResolution, bmp.PixelHeight / bmp.VerticalResolution)
                    : targetArea);
                ocr.ProcessImage(bmp);
                if (ocr.PropertyCount > 0)
                {
                    IImageProperty result = ocr.GetProperty(0);
                    string text = FilterText(result.GetData("Text") as string ?? string.Empty);
                    property = new OCRProperty(text, (DcRectangle)result.GetData("Rectangle"), text.Length);
                }
            }
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(100, null));
        }

        /// <summary>
        /// Drops the characters of the types that are not enabled.
        /// </summary>
        public string FilterText(string text)
        {
            if (allCharacters)
                return text;
            return new string(text.Where(c => !CharacterKeys.Values.Any(isOfType => isOfType(c))
                || CharacterKeys.Any(t => enabledCharacters.Contains(t.Key) && t.Value(c))).ToArray());
        }

        /// <summary>
        /// The engine EngineMode asks for, created once; null when it is not installed.
        /// </summary>
        private IImageFilter GetEngine()
        {
            try
            {
                return engine ?? (engine = engineMode == NuanceEngineMode ? (IImageFilter)new NuOCREngine() : new YdOCREngine());
            }
            catch (NotSupportedException)
            {
                return null;
            }
        }

        private void CloseEngine()
        {
            (engine as IDisposable)?.Dispose();
            engine = null;
        }

        public void Dispose()
        {
            CloseEngine();
        }
    }
}
