/*
 * Decides whether a zoom choice shows as checked by comparing its "X,Y" parameter string with the
 * current x and y values and the fit-to-viewer flag. A fifth bool value turns on a mode where
 * certain current x, y pairs never check anything. Any bad cast or parse yields false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DocumentCapture.V3.ViewModel
{
	public class ZoomModeCheckedConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
                // パラメータ確認
                string param = (string)values[0];
                int x = (int)values[1];
                int y = (int)values[2];
                bool isFitViewer = (bool)values[3];

                // vals[0] and vals[1] are the choice's own X and Y, read with InvariantCulture.
                string[] vals = param.Split(',');

                // 表示枠サイズに合わせる場合、拡大率が1.0でかつ表示枠サイズに合わせる場合にチェックを付与する。
                if(isFitViewer)
                {
                    // In fit mode only the "1,1" choice is checked, whatever x and y are.
                    return int.Parse(vals[0], System.Globalization.CultureInfo.InvariantCulture) == 1 && int.Parse(vals[1], System.Globalization.CultureInfo.InvariantCulture) == 1;
                }

                // 表示枠サイズに合わせる場合以外は、表示枠サイズに合わせる設定を無効にし、拡大率のみを比較する。
                {
                    // ZoomCheckerのプロパティから抽出した倍率＆表示枠サイズに合わせる設定を取得
                    if (values.Length > 4)
                    {
                        int pX = int.Parse(vals[0], System.Globalization.CultureInfo.InvariantCulture);
                        int pY = int.Parse(vals[1], System.Globalization.CultureInfo.InvariantCulture);
                        // In this mode the listed current x, y pairs return false at once; other
                        // pairs return true only on an exact match and otherwise fall through to
                        // the plain comparison below.
                        if (values[4] is bool)
                        {
                            // 微調整ボタン関連
                            if ((x == 1) && (y == 1)) return false; //1.0倍
                            if ((x == 2) && (y == 1)) return false; //1.01倍
                            if ((x == 2) && (y == 2)) return false; //1.02倍
                            if ((x == 2) && (y == 4)) return false; //1.04倍
                            else if ((x == pX) && (y == pY))
                            {
                                return true;
                            }
                        }
                    }
                }

                // 倍率チェック
                if (int.Parse(vals[0], System.Globalization.CultureInfo.InvariantCulture) == x && int.Parse(vals[1], System.Globalization.CultureInfo.InvariantCulture) == y)
                {
                    return true;
                }
            }
			catch
			{
				// 何もしない
			}
			// Reached on no match and on any exception, including too few values or a parameter
			// without a comma.
			return false;
		}

		// ConvertBack
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new System.NotImplementedException();
		}

	}
}
