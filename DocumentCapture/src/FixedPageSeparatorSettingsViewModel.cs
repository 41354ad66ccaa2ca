/*
 * Serves the fixed-page separation settings to bindings. UseActualPageIndex and PageCount read and
 * write fields of the FixedPageFilterSetting given to the constructor. CanCountBlankPage lives
 * only in this view model and is never written to that setting. Each setter raises PropertyChanged
 * with its own property name so bound controls refresh.
 */
using System.ComponentModel;

namespace DocumentCapture
{
    /// <summary>
    /// 固定ページ数分離設定用ModelViewクラス
    /// </summary>
    public class FixedPageSeparatorSettingsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 余計な白紙を含める/スキャンするときに含めない時の判定フラグ
        /// </summary>
        private bool canCountBlankPage = false;

        /// <summary>
        /// 固定ページ数による分離設定アイテム
        /// </summary>
        private FixedPageFilterSetting setting = new FixedPageFilterSetting();

        /// <summary>
        /// PropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public FixedPageSeparatorSettingsViewModel(FixedPageFilterSetting settings)
        {
            this.setting = settings;
        }

        /// <summary>
        /// 余計な白紙を含める/スキャンするときに含めない時の判定フラグ
        /// </summary>
        public bool CanCountBlankPage
        {
            get { return this.canCountBlankPage; }

            set
            {
                // Only this view model keeps the flag, so anything that needs it must read it from
                // here rather than from the setting.
                this.canCountBlankPage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanCountBlankPage"));
            }
        }

        /// <summary>
        /// スキャン原稿中の位置を考慮/考慮しない時の判定フラグ
        /// </summary>
        public bool UseActualPageIndex
        {
            get { return this.setting.UseActualPageIndex; }

            set
            {
                this.setting.UseActualPageIndex = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UseActualPageIndex"));
            }
        }

        /// <summary>
        /// 固定ページ数
        /// </summary>
        public int PageCount
        {
            get { return this.setting.SeparationPageCount; }

            set
            {
                // Maps to SeparationPageCount with no range check, so zero or negative values pass
                // through unchanged.
                this.setting.SeparationPageCount = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PageCount"));
            }
        }
    }
}
