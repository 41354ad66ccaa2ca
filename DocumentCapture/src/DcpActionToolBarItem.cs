using DocumentCaptureCore;
using System;
using System.ComponentModel;

namespace DocumentCapture
{
    /// <summary>
    /// One destination action type as an entry of an action list (tool bar editor, quick-scan
    /// destinations): its type, name, order and whether it is shown.
    /// </summary>
    public class DcpActionToolBarItem : INotifyPropertyChanged
    {
        private bool isSelected;

        public DcpActionToolBarItem(ActionManager actionManager)
        {
            this.ActionManager = actionManager;
            this.OrderHint = actionManager.OrderHint;
            // An action with no stored option is shown.
            ActionOption option;
            this.IsActionEnabled = AppGlobalSettings.Instance.ActionOptions == null
                || !AppGlobalSettings.Instance.ActionOptions.TryGetValue(actionManager.TypeId.ToString(), out option)
                || option.Visible;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ActionManager ActionManager { get; private set; }

        public Guid TypeId
        {
            get { return this.ActionManager.TypeId; }
        }

        public string Name
        {
            get { return this.ActionManager.Name; }
        }

        public int OrderHint { get; set; }

        public bool IsActionEnabled { get; set; }

        public bool IsSelected
        {
            get { return this.isSelected; }
            set
            {
                this.isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
