/*
 * Exposes the byte threshold of a SizeFilterSetting to bindings in kilobytes and raises
 * PropertyChanged when it is set.
 */
using System.ComponentModel;

namespace DocumentCapture
{
    /// <summary>
    /// ファイルサイズによる分離設定用ModelViewクラス
    /// </summary>
    public class FileSizeSeparationSettingsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// ファイルサイズによる分離設定アイテム
        /// </summary>
        private SizeFilterSetting settings = new SizeFilterSetting();

        /// <summary>
        /// PropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public FileSizeSeparationSettingsViewModel(SizeFilterSetting settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// ファイルサイズ [KB]
        /// </summary>
        public int FileSize
        {
            // Integer division truncates, so a Threshold of 1500 reads as 1 and 2048 reads as 2.
            get { return this.settings.Threshold / 1024; }

            set
            {
                // Entering 3 stores 3072 bytes. A value read back is a whole multiple of 1024.
                this.settings.Threshold = value * 1024;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileSize"));
            }
        }
    }
}
