/*
 * Holds the state a progress view binds to (busy flag, percentage, texts, icons and button
 * visibility), raising PropertyChanged on every set even when the value is unchanged. Callers read
 * one of three handler properties, for processing, analysing or saving, each of which relabels
 * ProgressText and feeds percentages into Progress while turning off indeterminate mode. The
 * cancel command cancels the last action that reported through the processing handler and then
 * raises CancelRequested. The close command clears IsBusy and raises CloseButtonClicked.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Mivolix.Action;
using DocumentCapture.Utility;
using DocumentCapture.Properties;
using System.ComponentModel;
using Mivolix.DocumentCaptureCore;

namespace DocumentCapture.ViewModels
{
    public class ProgressInfo : IProgressInfo, INotifyPropertyChanged, DocumentCaptureCore.IProjectProgressCallback
    {
        /// <summary>
        /// Set only by the processing handler when the sender is an IAction, and null until then,
        /// so a cancel before any such report only raises CancelRequested.
        /// </summary>
        private IAction currentAction;
        private bool isBusy;
        private bool isIndeterminateProgress;
        private int progress;
        private ImageSource progressIcon;
        /// <summary>
        /// The icon background defaults to the named color Transparent.
        /// </summary>
        private string color = "Transparent";
        private ImageSource progressImage;
        private string progressText;
        private string progressTitle;
        private bool showCancelButton;
        private bool showCloseButton;

        public ProgressInfo()
        {
            // Both commands can always execute.
            ProgressCloseCommand = new DelegateCommand(_ =>
            {
                IsBusy = false;
                CloseButtonClicked?.Invoke(this, EventArgs.Empty);
            }, () => true);
            ProgressCancellationCommand = new DelegateCommand(_ =>
                                                               {
                                                                   currentAction?.Cancel();
                                                                   CancelRequested?.Invoke(this, EventArgs.Empty);
                                                               }, () => true);
        }

        public event EventHandler CloseButtonClicked;
        public event ProgressChangedEventHandler ActionProgressChanged;

        /// <summary>
        /// Each read has side effects: it shows the cancel button and sets the processing label at
        /// once, before any progress arrives, and then returns a new handler.
        /// </summary>
        public ProgressChangedEventHandler ActionProgressChangedEvent
        {
            get
            {
                if (!ShowCancelButton)
                {
                    ShowCancelButton = true;
                }
                if (ProgressText != Resources.Processing_Label)
                {
                    ProgressText = Resources.Processing_Label;
                }
                return (o, e) =>
                       {
                           // ActionシリーズはProgressChangedEventを持っている、現在のActionを保持する
                           if (o is IAction action)
                           {
                               // A later report from another action replaces this reference, so
                               // cancel targets the most recent reporter.
                               currentAction = action;
                           }
                           SetProgress(e);
                           // ActionProgressChanged is raised with this object as the sender, not
                           // the original action.
                           ActionProgressChanged?.Invoke(this, e);
                       };
            }
        }

        /// <summary>
        /// Unlike the processing handler, it changes the label only when progress arrives and
        /// leaves the cancel button and currentAction untouched.
        /// </summary>
        public ProgressChangedEventHandler PrefilterProgressChangedEvent =>
            (o, e) =>
            {
                if (ProgressText != Resources.Analysing_Label)
                {
                    ProgressText = Resources.Analysing_Label;
                }
                SetProgress(e);
            };

        public ProgressChangedEventHandler SaveProgressChangedEvent =>
            (o, e) =>
            {
                if (ProgressText != Resources.Saving_Label)
                {
                    ProgressText = Resources.Saving_Label;
                }
                SetProgress(e);
            };

        private void SetProgress(ProgressChangedEventArgs e)
        {
            // The first report switches the bar from indeterminate to a fixed value, and the check
            // avoids raising PropertyChanged again on later reports.
            if (this.IsIndeterminateProgress)
            {
                this.IsIndeterminateProgress = false;
            }
            // The percentage is passed through without clamping, so a report of 150 stays 150.
            this.Progress = e.ProgressPercentage;
        }

        public ICommand ProgressCloseCommand { get; private set; }
        public ICommand ProgressCancellationCommand { get; private set; }
        /// <summary>
        /// This is a delegate property rather than an event, so outside code can also replace or
        /// clear it.
        /// </summary>
        public EventHandler CancelRequested { get; set; }

        /// <summary>
        /// Always false, whatever ProgressImage holds.
        /// </summary>
        public bool HasProgressImage => false;

        public bool IsBusy
        {
            get => isBusy;
            set
            {
                // Every assignment is logged with the old and new value, even when they are the
                // same.
                DCPLog.Info($"ProgressInfo.IsBusy.set[{isBusy} -> {value}]");
                isBusy = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsBusy)));
            }
        }

        public bool IsIndeterminateProgress
        {
            get => isIndeterminateProgress;
            set
            {
                isIndeterminateProgress = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsIndeterminateProgress)));
            }
        }

        public int Progress
        {
            get => progress;
            set
            {
                progress = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Progress)));
            }
        }

        public ImageSource ProgressIcon
        {
            get => progressIcon;
            set
            {
                progressIcon = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProgressIcon)));
            }
        }
        public string IconBackgroundColor
        {
            get => color;
            set
            {
                color = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IconBackgroundColor)));
            }
        }


        public ImageSource ProgressImage
        {
            get => progressImage;
            set
            {
                progressImage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProgressImage)));
            }
        }

        public string ProgressText
        {
            get => progressText;
            set
            {
                progressText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProgressText)));
            }
        }

        public string ProgressTitle
        {
            get => progressTitle;
            set
            {
                progressTitle = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProgressTitle)));
            }
        }

        public bool ShowCancelButton
        {
            get => showCancelButton;
            set
            {
                showCancelButton = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowCancelButton)));
            }
        }

        public bool ShowCloseButton
        {
            get => showCloseButton;
            set
            {
                showCloseButton = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowCloseButton)));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
