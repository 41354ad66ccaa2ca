/*
 * Adapts a BlankPageFilterSetting for WPF binding. The detection level appears as an EnumInfo
 * chosen from a fixed three-entry list, and the setters write straight into the wrapped settings
 * object. The constructor raises an Off level to Low, since Off has no entry in the list.
 * HasBacksidePage is state held only in the view model.
 */
using Mivolix.DocumentCaptureCore.ImagingCore;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace DocumentCapture
{
    public class BlankPageSettingsViewModel : INotifyPropertyChanged
    {
        private BlankPageFilterSetting settings;

        private bool hasBackPage = false;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="BlankPageSettingsViewModel"/>
        /// </summary>
        public BlankPageSettingsViewModel(BlankPageFilterSetting settings)
        {
            if (settings == null)
            {
                settings = new BlankPageFilterSetting();
            }
            this.InitializeDetectionLevels();

            this.settings = settings;

            // This writes into the caller's object, so a settings object passed in with Off comes
            // out with Low even if the user edits nothing.
            if (this.settings.DetectionLevel == BlankPageDetectionLevel.Off)
            {
                this.settings.DetectionLevel = BlankPageDetectionLevel.Low;
            }
        }

        // Create levels available for detection
        private void InitializeDetectionLevels()
        {
            var levels = new List<EnumInfo>()
            {
                new EnumInfo((int)BlankPageDetectionLevel.Low, Properties.Resources.String_BlankPage_Low),
                new EnumInfo((int)BlankPageDetectionLevel.Middle, Properties.Resources.String_BlankPage_Medium),
                new EnumInfo((int)BlankPageDetectionLevel.High, Properties.Resources.String_BlankPage_High),
            };
            // The list order is the display order. Each Value holds the enum's int, so the
            // DetectionLevel setter can cast it straight back.
            this.AvailableDetectionLevels = new ReadOnlyCollection<EnumInfo>(levels);
        }

        public ReadOnlyCollection<EnumInfo> AvailableDetectionLevels { get; private set; }

        public EnumInfo DetectionLevel
        {
            // Looks up the list entry whose Value matches the stored level.
            get { return EnumInfo.Find(this.AvailableDetectionLevels, (int)this.settings.DetectionLevel); }
            set
            {
                this.settings.DetectionLevel = (BlankPageDetectionLevel)value.Value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.DetectionLevel)));
            }
        }

        /// <summary>
        /// Stored only here and never copied into the wrapped settings.
        /// </summary>
        public bool HasBacksidePage
        {
            get { return this.hasBackPage; }
            set
            {
                this.hasBackPage = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.HasBacksidePage)));
            }
        }

        public bool DetectBackside
        {
            get { return this.settings.ApplyBacksideOfDuplex; }
            // Writes ApplyBacksideOfDuplex directly; unlike the other setters, it raises no
            // PropertyChanged.
            set
            {
                this.settings.ApplyBacksideOfDuplex = value;
            }
        }
    }
}
