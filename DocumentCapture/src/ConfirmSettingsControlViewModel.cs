/*
 * View model for choosing a job's icon and colour. It holds observable lists of both and exposes
 * the current choices as properties that read and write JobIconIndex and JobColorIndex on the
 * assigned Project. LoadJobIcons and LoadJobIconColor fill the lists, and the selection getters
 * find nothing until they have run. Setters only write indices, so after a change UpdateJobIcon
 * raises the notifications that make bindings re-read. When Project is null the setters do nothing
 * and the getters find no match.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DocumentCapture
{
    public class ConfirmSettingsControlViewModel: System.ComponentModel.INotifyPropertyChanged
    {
        private DeviceInfo deviceInfo;
        private bool isPanelLocked;

        /// <summary>
        /// List of available job icon
        /// </summary>
        public ObservableCollection<JobIconViewModel> JobIcons { get; private set; } = new ObservableCollection<JobIconViewModel>();

        /// <summary>
        /// List of available job icon color
        /// </summary>
        public ObservableCollection<JobIconColor> JobIconColors { get; private set; } = new ObservableCollection<JobIconColor>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="device">Devices information</param>
        public ConfirmSettingsControlViewModel(DeviceInfo device)
        {
            deviceInfo = device;
        }

        /// <summary>
        /// Panel locked if this is true.
        /// </summary>
        public bool IsPanelLocked
        {
            get
            {
                return isPanelLocked;
            }
            set
            {
                isPanelLocked = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsPanelLocked"));
            }
        }

        public ProjectInfo Project { get; set; }

        /// <summary>
        /// Load available job icon
        /// </summary>
        public void LoadJobIcons()
        {
            JobIcons.Clear();
            // Indexes from 0 to NumberJobIcon-1 are probed, and missing or undecodable files are
            // skipped. As a result, IconIndex values can have gaps and need not match positions in
            // the list.
            for (int i = 0; i < ProjectInfo.NumberJobIcon; i++)
            {
                string jobIconPath = ProjectInfo.GetJobIconPath(i);
                if (System.IO.File.Exists(jobIconPath))
                {
                    try
                    {
                        var image = Mivolix.DocumentCaptureCore.ImagingCore.DcBitmapFactory.CreateBitmap(jobIconPath).Bitmap;

                        if (image != null)
                        {
                            // For built-in icons, Icon and ItemImage hold the same image, and
                            // ItemType 0 marks an ordinary entry.
                            JobIcons.Add(new JobIconViewModel(i, image, 0, image));
                        }
                    }
                    catch { }
                }
            }

            // For a custom icon, one extra entry is appended: its Icon is decoded from the
            // project's stored data, and its ItemImage is a fixed resource picture.
            if (Project?.JobIconIndex == -1)
            {
                var bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.UriSource = new Uri("Resources/i_job_custom_48.png", UriKind.Relative);
                bmp.EndInit();
                JobIcons.Add(new JobIconViewModel(-1, ApplicationUtility.LoadJobIconData(Project), 0, bmp));
            }

            // Raised after the list is rebuilt, so bindings re-match the selection against the new
            // entries.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("SelectedJobIcon"));
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("SelectedJobIconImage"));
        }

        /// <summary>
        /// Load avalable job icon colors
        /// </summary>
        public void LoadJobIconColor()
        {
            JobIconColors.Clear();
            var count = Utility.JobButtonColor.Count;
            for (int i=0; i<count; i++)
            {
                // One entry per colour in Utility.JobButtonColor, with ColorIndex equal to its
                // position.
                JobIconColors.Add(new JobIconColor(Utility.JobButtonColor.GetRgbString(i), Utility.JobButtonColor.GetColorName(i), i));
            }
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("SelectedJobIconColor"));
        }


        /// <summary>
        /// current selected job icon
        /// </summary>
        public JobIconViewModel SelectedJobIcon
        {
            get
            {
                // Matches on IconIndex, not list position. JobIconViewModel is a struct, so when
                // nothing matches (including when Project is null) the result is a default value
                // with IconIndex 0 and null images, not null.
                return JobIcons.FirstOrDefault(i => i.IconIndex == Project?.JobIconIndex);
            }
            set
            {
                if (Project != null)
                {
                    Project.JobIconIndex = value.IconIndex;
                }
            }
        }

        /// <summary>
        /// selected icon image
        /// </summary>
        public ImageSource SelectedJobIconImage
        {
            get
            {
                // Uses the same lookup as SelectedJobIcon; when nothing matches, the default
                // struct's Icon is null, so this returns null.
                return JobIcons.FirstOrDefault(i => i.IconIndex == Project?.JobIconIndex).Icon;
            }
        }

        /// <summary>
        /// selected icon color
        /// </summary>
        public JobIconColor SelectedJobIconColor
        {
            get
            {
                // Matches on ColorIndex; as with icons, no match yields a default JobIconColor
                // rather than null.
                return JobIconColors.FirstOrDefault(i => i.ColorIndex == Project?.JobColorIndex);
            }
            set
            {
                if (Project != null)
                {
                    Project.JobColorIndex = value.ColorIndex;
                }
            }
        }

        /// <summary>
        /// Update job icons
        /// </summary>
        public void UpdateJobIcon()
        {
            // All three are raised because a change to either the icon or the colour can alter
            // what these properties return.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("SelectedJobIcon"));
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("SelectedJobIconImage"));
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("SelectedJobIconColor"));
        }

        /// <summary>
        /// Property changed event handler
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Job icon view model
        /// </summary>
        public struct JobIconViewModel
        {
            public JobIconViewModel(int iconIndex, ImageSource imageSource, int itemType, ImageSource itemImage)
            {
                IconIndex = iconIndex;
                Icon = imageSource;
                ItemType = itemType;
                ItemImage = itemImage;
            }

            public int IconIndex { get; set; }
            public ImageSource Icon { get; set; }
            public int ItemType { get; set; }
            public ImageSource ItemImage { get; set; }
        }

        /// <summary>
        /// Job icon color view model
        /// </summary>
        public struct JobIconColor
        {
            /// <summary>
            /// In LoadJobIconColor, CodeColor receives the RGB string and TextColor the colour's
            /// name.
            /// </summary>
            public JobIconColor(string codeColor, string textColor, int index)
            {
                CodeColor = codeColor;
                TextColor = textColor;
                ColorIndex = index;
            }

            public string CodeColor { get; set; }
            public string TextColor { get; set; }
            public int ColorIndex { get; set; }
        }
    }
}
