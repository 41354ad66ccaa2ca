/*
 * Wraps one TD1DocSetting for binding. Each property reads and writes straight through to that
 * object, so GetTD1DocSetting returns the same instance carrying every edit. The Element,
 * DetectAllArea and ShowConfirmation setters raise PropertyChanged for the UI.
 */
using System.ComponentModel;

using Mivolix.DocumentCaptureCore.ImagingCore;

namespace DocumentCapture
{
    public class TD1DocSettingsViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// -101 is one of the two values for which TD1DocSettingsVisibilityConverter returns
        /// Visible.
        /// </summary>
        public const int OcrBLangId = -101; // TD1書類にOCRは使用されない

        private TD1DocSetting td1DocSettings = new TD1DocSetting();

        /// <summary>
        /// TD1書類の設定 UIと紐づけられた ViewModel
        /// </summary>
        /// <param name="td1DocSettings"></param>
        public TD1DocSettingsViewModel(TD1DocSetting td1DocSettings)
        {
            // A null argument is replaced with a default TD1DocSetting, so the wrapped object is
            // never null.
            if (td1DocSettings == null)
            {
                td1DocSettings = new TD1DocSetting();
            }

            this.td1DocSettings = td1DocSettings;
            // This writes the wrapped Element back to itself; no handler can be attached yet
            // during construction.
            this.Element = td1DocSettings.Element;
        }

        /// <summary>
        /// TD1書類の設定を返します
        /// </summary>
        /// <returns></returns>
        public TD1DocSetting GetTD1DocSetting()
        {
            return this.td1DocSettings;
        }

        public string Element
        {
            get { return td1DocSettings.Element; }
            set
            {
                td1DocSettings.Element = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Element"));
            }
        }

        public bool DetectAllArea
        {
            get { return td1DocSettings.DetectAllArea; }
            set
            {
                td1DocSettings.DetectAllArea = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DetectAllArea"));
            }
        }

        public bool ShowConfirmation
        {
            get { return td1DocSettings.ShowConfirmationDialog; }
            set
            {
                td1DocSettings.ShowConfirmationDialog = value;
                this.PropertyChanged?.Invoke( this , new PropertyChangedEventArgs( nameof( ShowConfirmation ) ) );
            }
        }

        public DcRectangleF TargetRectangle
        {
            get { return td1DocSettings.TargetArea; }
            // This setter raises no PropertyChanged, so bindings on TargetRectangle do not refresh
            // when it is set.
            internal set
            {
                td1DocSettings.TargetArea = value;
            }
        }
    }
}
