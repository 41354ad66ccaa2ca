using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace JobCore
{
    /// <summary>
    /// パッチコード（4本の太線・細線の組み合わせ）をページ画像から読み取る
    /// </summary>
    public class PatchCodeRecognizer
    {
        /// <summary>
        /// 読み取り設定（patchcode_setting.xml）
        /// </summary>
        public class Setting
        {
            /// <summary>これより暗い画素を黒とみなす（0-255）</summary>
            public int Threshold { get; set; } = 128;

            /// <summary>バーとみなす最小の幅（ミリ）</summary>
            public double MinBarWidthMm { get; set; } = 1.0;

            /// <summary>太線とみなす、最も細い線に対する幅の比</summary>
            public double WideRatio { get; set; } = 1.8;

            /// <summary>同じパターンが続くべき走査線の割合（0-1、バーの長さの目安）</summary>
            public double MinLineRatio { get; set; } = 0.1;

            /// <summary>走査線の数</summary>
            public int ScanLineCount { get; set; } = 64;

            /// <summary>パッチの種類ごとの太線(W)・細線(N)の並び。返す値はこの並びの番号</summary>
            public List<string> Patterns { get; set; } = new List<string>();

            /// <summary>
            /// 設定ファイルから読み込む。ファイルがない場合は既定の設定
            /// </summary>
            public static Setting CreateSettingFromFile(string path)
            {
                if (!File.Exists(path))
                {
                    return new Setting();
                }
                using (var stream = File.OpenRead(path))
                {
                    return (Setting)new XmlSerializer(typeof(Setting)).Deserialize(stream);
                }
            }
        }

        /// <summary>
        /// 現在の設定
        /// </summary>
        public Setting CurrentSetting { get; set; } = new Setting();

        /// <summary>
        /// パッチコードを読み取る
        /// </summary>
        /// <param name="bmp">ページ画像</param>
        /// <returns>見つかったパターンの番号。見つからない場合は-1</returns>
        public int Recognize(IBitmapImage bmp)
        {
            int width = bmp.PixelWidth;
            int height = bmp.PixelHeight;
            var gray = new byte[width * height];
            bmp.CopyPixels(new DcRectangle(0, 0, width, height), gray, width, 0, DcPixelFormats.Format8bppGrayScale);

            // バーは縦にも横にも置かれうるので、両方向に走査する
            int found = Scan(gray, width, height, width, 1, bmp.HorizontalResolution);
            if (found < 0)
            {
                found = Scan(gray, height, width, 1, width, bmp.VerticalResolution);
            }
            return found;
        }

        /// <summary>
        /// lines本の走査線それぞれでパターンを読み、十分な数の線で同じパターンなら返す
        /// </summary>
        private int Scan(byte[] gray, int length, int lines, int lineStep, int pixelStep, float dpi)
        {
            var setting = CurrentSetting;
            int count = Math.Max(1, Math.Min(setting.ScanLineCount, lines));
            var votes = new Dictionary<int, int>();
            double minBar = setting.MinBarWidthMm * (dpi > 0 ? dpi : 200) / 25.4;

            for (int n = 0; n < count; n++)
            {
                int line = (int)((n + 0.5) * lines / count);
                var bars = new List<int>();
                int run = 0;
                for (int i = 0; i <= length; i++)
                {
                    bool black = i < length && gray[line * lineStep + i * pixelStep] < setting.Threshold;
                    if (black)
                    {
                        run++;
                    }
                    else
                    {
                        if (run >= minBar)
                        {
                            bars.Add(run);
                        }
                        run = 0;
                    }
                }

                int pattern = Match(bars);
                if (pattern >= 0)
                {
                    int v;
                    votes.TryGetValue(pattern, out v);
                    votes[pattern] = v + 1;
                }
            }

            foreach (var vote in votes)
            {
                if (vote.Value >= Math.Max(1, setting.MinLineRatio * count))
                {
                    return vote.Key;
                }
            }
            return -1;
        }

        /// <summary>
        /// 4本のバーの幅を太線・細線に分けてパターンと比べる
        /// </summary>
        private int Match(List<int> bars)
        {
            if (bars.Count != 4)
            {
                return -1;
            }
            int narrow = int.MaxValue;
            foreach (int bar in bars)
            {
                narrow = Math.Min(narrow, bar);
            }
            var code = new char[4];
            for (int i = 0; i < 4; i++)
            {
                code[i] = bars[i] >= narrow * CurrentSetting.WideRatio ? 'W' : 'N';
            }
            return CurrentSetting.Patterns.IndexOf(new string(code));
        }
    }
}
