/*
 * Builds a redirect URL whose query string carries the UI language, the region, a link-type code,
 * a fixed product name and the OS bitness and version. The two public methods differ only in the
 * link-type code passed to GetURL.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;

namespace DocumentCapture
{
    public class GoMivolixURLBuilder
    {
        static int CTI_PURCHASE = 156;
        static int CTI_LICENSE_INFO = 108;

        public static string GetURLForPurchase()
        {
            return GetURL(CTI_PURCHASE);
        }

        public static string GetURLForLearnMore()
        {
            return GetURL(CTI_LICENSE_INFO);
        }

        private static string GetURL(int CTI)
        {
            //言語と地域の設定を取得
            //URI作成とerr.log用に地域、その他URIの情報を作成
            //　LGW : 地域ごとの言語設定
            //　CNW : 地域設定
            //　CTI : URIタイプ
            //　PRN : iCardなら　0xMMMM　　Desktopならモデル名
            //　OSV : OS名_OSバージョン
            StringBuilder strBuff = new StringBuilder();
            strBuff.Append("https://go.vendor.example/redirect.aspx?");
            // LCID and GeoId are masked to their low byte and written as two hex digits, e.g. LCID
            // 0x0411 gives LGW=0x11; the mask keeps Convert.ToByte from overflowing.
            strBuff.Append("LGW=0x" + String.Format("{0:X2}", Convert.ToByte(CultureInfo.CurrentUICulture.LCID & 0xFF)));
            strBuff.Append("&CNW=0x" + String.Format("{0:X2}", Convert.ToByte(RegionInfo.CurrentRegion.GeoId & 0xFF)));
            // The "D" format writes the code as plain decimal digits.
            strBuff.Append("&CTI=" + CTI.ToString("D"));
            strBuff.Append("&PRN=" + GetModelID());
            strBuff.Append("&OSV=" + GetOSV());
            return strBuff.ToString();
        }

        private static string GetModelID()
        {
            return "Document Capture";
        }

        private static string GetOSV()
        {
            StringBuilder strBuff = new StringBuilder();

            // OS名　WIN32、WIN64
            strBuff.Append("WIN");
            // Reports the bitness of the operating system, not of the running process.
            if (Environment.Is64BitOperatingSystem)
            {
                strBuff.Append("64");
            }
            else
            {
                strBuff.Append("32");
            }
            // _ 
            strBuff.Append("_" + Environment.OSVersion.Version.Major.ToString("D") + "." + Environment.OSVersion.Version.Minor.ToString("D"));

            return strBuff.ToString();
        }

    }
}
