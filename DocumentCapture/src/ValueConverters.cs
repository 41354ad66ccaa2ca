/*
 * Supplies one-way WPF converters that turn settings values into display text. They produce a
 * file-extension string for save and log formats, a skew-correction label from two booleans, a
 * double-feed label from three booleans, and the name of the active job separator. Each
 * ConvertBack throws NotImplementedException. The three label converters catch any exception and
 * return a fallback text, so a bad bound value shows that fallback instead of breaking the
 * binding.
 */
using System;
using System.Windows.Data;
using System.Collections.Generic;
using DocumentCaptureCore;
using System.Resources;

namespace DocumentCapture
{
    internal sealed class SaveFormatExtensionConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Dispatches on the runtime type of value. Null or any unlisted type matches no case and
        /// returns an empty string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            switch (value)
            {
                case EnumInfo enumInfo:
                    // TIFF and MultiTiff both show "tif". Formats not named here use the
                    // lowercased name, so an entry named "PDF" gives "pdf".
                    return enumInfo.Value == (int)SaveFormat.MultiTiff || enumInfo.Value == (int)SaveFormat.TIFF ? "tif" :
                        enumInfo.Value == (int)SaveFormat.JPEG ? "jpg" : enumInfo.Value == (int)SaveFormat.JPEG2000 ? "jp2" : enumInfo.Name.ToLowerInvariant();
                // Same mapping as the EnumInfo case but for the raw enum. Other formats use
                // PropertyFormatter's name, lowercased.
                case SaveFormat saveFormat:
                    return saveFormat == SaveFormat.JPEG ? "jpg" :
                        saveFormat == SaveFormat.MultiTiff || saveFormat == SaveFormat.TIFF ? "tif" :
                        saveFormat == SaveFormat.JPEG2000 ? "jp2" :
                        PropertyFormatter.GetString(saveFormat).ToLowerInvariant();
                // A log format other than the three listed also gives csv, the same as CSV itself.
                case LogOutputSetting.LogFormatIndex logFormat:
                    return
                        logFormat == LogOutputSetting.LogFormatIndex.CSV ? "csv" :
                        logFormat == LogOutputSetting.LogFormatIndex.TXT ? "txt" :
                        logFormat == LogOutputSetting.LogFormatIndex.XML ? "xml" :
                        "csv";
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    internal sealed class SkewTextConverter : IMultiValueConverter
    {
        #region IMultiValueConverter メンバ

        /// <summary>
        /// Expects two booleans in order: paper skew, then content skew. Any other count gives the
        /// plain text, and a null or non-bool element makes the cast throw, which the catch turns
        /// into the same plain text. For example, (true, false) fills the WithParam text with the
        /// paper type, and (false, false) returns the plain text.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (values.Length == 2)
                {
                    var isSkewPaper = (bool)values[0];
                    var isSkewCharacter = (bool)values[1];

                    // Both-true is tested first so it gets the combined label rather than the
                    // paper-only one.
                    if (isSkewPaper && isSkewCharacter)
                    {
                        return string.Format(global::DocumentCapture.Properties.Resources.SkewCorrectionCheck_Text_WithParam, global::DocumentCapture.Properties.Resources.SkewCorrectType_PaperAndContents);
                    }

                    if (isSkewPaper)
                    {
                        return string.Format(global::DocumentCapture.Properties.Resources.SkewCorrectionCheck_Text_WithParam, global::DocumentCapture.Properties.Resources.SkewCorrectType_Paper);
                    }

                    if (isSkewCharacter)
                    {
                        return string.Format(global::DocumentCapture.Properties.Resources.SkewCorrectionCheck_Text_WithParam, global::DocumentCapture.Properties.Resources.SkewCorrectType_Contents);
                    }
                }
            }
            catch
            {
            }

            return global::DocumentCapture.Properties.Resources.SkewCorrectionCheck_Text;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    internal sealed class DoubleFeedTextConverter : IMultiValueConverter
    {
        #region IMultiValueConverter メンバ

        /// <summary>
        /// Expects three booleans in order: ultrasonic, length, image. Each true adds its label,
        /// and the labels are joined with "/". For example, (true, false, true) fills the WithParam
        /// text with the ultrasonic and image labels separated by a slash. All false or a wrong
        /// count returns the plain text.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (values.Length == 3)
                {
                    var items = new List<string>();

                    if ((bool)values[0])
                    {
                        items.Add(global::DocumentCapture.Properties.Resources.DoubleFeedType_Ultrasonic);
                    }

                    if ((bool)values[1])
                    {
                        items.Add(global::DocumentCapture.Properties.Resources.DoubleFeedType_Length);
                    }

                    if ((bool)values[2])
                    {
                        items.Add(global::DocumentCapture.Properties.Resources.DoubleFeedType_Image);
                    }


                    if (items.Count != 0)
                    {
                        return string.Format(global::DocumentCapture.Properties.Resources.DoubleFeedChack_Text_WithParam, string.Join("/", items));
                    }
                }
            }
            catch
            {
            }

            return global::DocumentCapture.Properties.Resources.DoubleFeedChack_Text;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    internal sealed class JobSeparationSettingsConverter : IValueConverter
    {

        #region IValueConverter Members

        /// <summary>
        /// If value is not a JobSeparationSetting, setting is null and reading UseJobSeparation
        /// throws, which the catch turns into an empty string. With separation on, the current
        /// filter's TypeId is checked against each known setting type id in turn. A null filter
        /// gives a null id that equals none of them, so it shows the Off text, as an unmatched id
        /// does.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                JobSeparationSetting setting = value as JobSeparationSetting;
                if (setting.UseJobSeparation)
                {
                    var separatorName = setting ?.CurrentFilter?.TypeId;

                    if (separatorName == FixedPageFilterSetting.GetTypeId())
                    {
                        return global::DocumentCapture.Properties.Resources.SeparatorType_FixedPage;
                    }

                    if (separatorName == BlankPageFilterSetting.GetTypeId())
                    {
                        return global::DocumentCapture.Properties.Resources.SeparatorType_BlankPage;
                    }
                    if (separatorName == BarcodeFilterSetting.GetTypeId())
                    {
                        return global::DocumentCapture.Properties.Resources.SeparatorType_BarcodePage;
                    }
                    if (separatorName == OcrFilterSetting.GetTypeId())
                    {
                        return global::DocumentCapture.Properties.Resources.SeparatorType_OcrPage;
                    }
                    if (separatorName == FormFilterSetting.GetTypeId())
                    {
                        return global::DocumentCapture.Properties.Resources.SeparatorType_FormPage;
                    }
                    if (separatorName == SizeFilterSetting.GetTypeId())
                    {
                        return global::DocumentCapture.Properties.Resources.SeparatorType_FileSize;
                    }
                    if(separatorName == PatchCodeFilterSetting.GetTypeId())
                    {
                        return global::DocumentCapture.Properties.Resources.SeparatorType_PatchCode;
                    }
                    return global::DocumentCapture.Properties.Resources.String_Off;
                }
                else
                {
                    return global::DocumentCapture.Properties.Resources.String_Off;
                }
            }
            catch
            {
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
