/*
 * Maps a button color index to a hex RGB string and to a localized color name, with eight colors
 * in the order of the Color enum. Both lookups fall back to index 0 (blue) for any index outside 0
 * to 7.
 */
using DocumentCapture.Properties;

namespace DocumentCapture.Utility
{
    public static class JobButtonColor
    {
        public enum Color
        {
            Blue,
            LightBlue,
            Green,
            Orange,
            Red,
            Brown,
            Pink,
            Purple,
        }
        public static string GetRgbString(int index)
        {
            // Entries are positional and must stay in the same order as the Color enum and the
            // names array below.
            string[] colorArray = { "#6081C2", "#68C8F2", "#018882", "#F5A100", "#EB6110", "#8B3B2C", "#FF9D97", "#63208A" };

            if (index >= 0 && colorArray.Length > index)
                return colorArray[index];

            return colorArray[0];

        }
        public static string GetColorName(int index)
        {
            string[] colorArray = { Resources.String_Button_Color_Blue, Resources.String_Button_Color_LightBlue, Resources.String_Button_Color_Green, Resources.String_Button_Color_Orange, Resources.String_Button_Color_Red, Resources.String_Button_Color_Brown, Resources.String_Button_Color_Pink, Resources.String_Button_Color_Purple };

            if (index >= 0 && colorArray.Length > index)
                return colorArray[index];

            return colorArray[0];

        }

        /// <summary>
        /// Counts the enum members, currently 8, and the setter discards any assignment.
        /// </summary>
        public static int Count { get => System.Enum.GetNames(typeof(Color)).Length; set { } }
    }
}
