/*
 * Holds bindable progress state for a WPF progress display, fed by handlers that the processing
 * stages (prefilter, action, save) hook up. Each handler property returns a lambda that sets that
 * stage's label and passes the percentage through SetProgress, which also leaves indeterminate
 * mode. Every property setter raises PropertyChanged so bindings refresh. Cancel goes through
 * CancelRequested, which the action handler points at the sending action, while close only clears
 * IsBusy. Recognition result windows are built on the UI dispatcher.
 */
using DocumentCapture;
using DocumentCaptureCore;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace JobRunner
{
    internal class ProgressInfo : IProgressInfo, INotifyPropertyChanged, IProjectProgressCallback
    {
        public ProgressInfo()
        {
            // Close only ends the busy state; the command can always execute.
            ProgressCloseCommand = new DelegateCommand(_ => { IsBusy = false; }, () => true);
            // Whatever CancelRequested holds at click time is invoked; if nothing has been
            // assigned yet, the click does nothing.
            ProgressCancellationCommand = new DelegateCommand(_ => { CancelRequested?.Invoke(this, EventArgs.Empty); }, () => true);
        }

        public event ProgressChangedEventHandler ActionProgressChanged;

        /// <summary>
        /// Reading this getter changes state: it shows the Cancel button and sets the processing
        /// label before any progress arrives. Each read returns a new delegate.
        /// </summary>
        public ProgressChangedEventHandler ActionProgressChangedEvent
        {
            get
            {
                if (!ShowCancelButton)
                {
                    ShowCancelButton = true;
                }

                if (ProgressText != Properties.Resources.Processing_Label)
                {
                    ProgressText = Properties.Resources.Processing_Label;
                }

                return (o, e) =>
                {
                    // The running action is the sender: the Cancel button asks it to stop.
                    if (o is Mivolix.Action.IAction action)
                    {
                        // Assignment replaces any earlier handler, so Cancel reaches only the
                        // action that most recently reported progress. It is reassigned on every
                        // progress event from that action.
                        CancelRequested = delegate { action.Cancel(); };
                    }
                    SetProgress(e);

                    // Forwarded after the local state is updated, with this object as sender
                    // rather than the action.
                    ActionProgressChanged?.Invoke(this, e);
                };
            }
        }

        /// <summary>
        /// Returns null when there is no current Application or dispatcher, or when the setting is
        /// none of the three filter types.
        /// </summary>
        public IRecognitionResultWindow CreateRecognitionResultWindow(IImageFilterSetting setting)
        {
            IRecognitionResultWindow window = null;

            // Dispatcher.Invoke is synchronous, so the window is created on the UI thread and
            // assigned before the method returns.
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                if (setting is OcrFilterSetting || setting is BarcodeFilterSetting)
                {
                    window = new ImageRecognitionResultWindow();
                }

                if (setting is FormFilterSetting)
                {
                    window = new FormRecognitionResultWindow();
                }
            });

            return window;
        }

        /// <summary>
        /// Unlike the action handler, this one leaves the Cancel button and CancelRequested
        /// untouched.
        /// </summary>
        public ProgressChangedEventHandler PrefilterProgressChangedEvent
        {
            get
            {
                return (o, e) =>
                {
                    // Comparing before assigning avoids raising a PropertyChanged for the label on
                    // every progress tick.
                    if (ProgressText != Properties.Resources.Analysing_Label)
                    {
                        ProgressText = Properties.Resources.Analysing_Label;
                    }

                    SetProgress(e);
                };
            }
        }

        public ProgressChangedEventHandler SaveProgressChangedEvent
        {
            get
            {
                return (o, e) =>
                {
                    if (ProgressText != Properties.Resources.Saving_Label)
                    {
                        ProgressText = Properties.Resources.Saving_Label;
                    }

                    SetProgress(e);
                };
            }
        }

        /// <summary>
        /// The first reported percentage switches the display from indeterminate to determinate.
        /// The flag is written only when set, which spares a redundant notification. The percentage
        /// is stored as given, with no clamping, so 150 stays 150.
        /// </summary>
        void SetProgress(ProgressChangedEventArgs e)
        {
            if (IsIndeterminateProgress)
            { 
                IsIndeterminateProgress = false;
            }

            Progress = e.ProgressPercentage;
        }

        public ICommand ProgressCloseCommand { get; private set; } = null;

        public ICommand ProgressCancellationCommand { get; private set; } = null;

        /// <summary>
        /// A plain settable delegate: assigning replaces the handler rather than adding one.
        /// </summary>
        public EventHandler CancelRequested { get; set; }

        /// <summary>
        /// Always false, so no progress image is offered even though ProgressImage can be set.
        /// </summary>
        public bool HasProgressImage => false;

        /// <summary>
        /// Like every property below, the setter notifies even when the value has not changed.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            set
            {
                isBusy = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsBusy)));
            }
        }

        public bool IsIndeterminateProgress
        {
            get
            {
                return isIndeterminateProgress;
            }
            set
            {
                isIndeterminateProgress = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsIndeterminateProgress)));
            }
        }

        public int Progress
        {
            get
            {
                return progress;
            }
            set
            {
                progress = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Progress)));
            }
        }

        public ImageSource ProgressIcon
        {
            get
            {
                return progressIcon;
            }
            set
            {
                progressIcon = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProgressIcon)));
            }
        }

        public string IconBackgroundColor
        {
            get
            {
                return iconBackgroundColor;
            }
            set
            {
                iconBackgroundColor = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IconBackgroundColor)));
            }
        }

        public ImageSource ProgressImage
        {
            get
            {
                return progressImage;
            }
            set
            {
                progressImage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProgressImage)));
            }
        }

        public string ProgressText
        {
            get
            {
                return progressText;
            }
            set
            {
                progressText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProgressText)));
            }
        }

        public string ProgressTitle
        {
            get
            {
                return progressTitle;
            }
            set
            {
                progressTitle = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProgressTitle)));
            }
        }

        public bool ShowCancelButton
        {
            get
            {
                return showCancelButton;
            }
            set
            {
                showCancelButton = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowCancelButton)));
            }
        }

        public bool ShowCloseButton
        {
            get
            {
                return showCloseButton;
            }
            set
            {
                showCloseButton = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowCloseButton)));
            }
        }

        /// <summary>
        /// Raised from every property setter with the property's name.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Defaults: not busy, determinate progress at 0, no icon, image, text or title, and both
        /// buttons hidden.
        /// </summary>
        bool isBusy = false;
        bool isIndeterminateProgress = false;
        int progress = 0;
        ImageSource progressIcon = null;
        string iconBackgroundColor = null;
        ImageSource progressImage = null;
        string progressText = null;
        string progressTitle = null;
        bool showCancelButton = false;
        bool showCloseButton = false;
    }
}
