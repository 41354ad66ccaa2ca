using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Mivolix.Action
{
    /// <summary>
    /// The list dialog of FTP destinations that SettingUIFactory.Create hands to the host: each
    /// entry is added or edited through FtpDetailSettingForm and removed from the list.
    /// </summary>
    public class FtpActionSettingForm : Form, IActionSettingUI
    {
        private readonly ListBox mActionListBox = new ListBox();
        private readonly Button mAddButton = new Button();
        private readonly Button mEditButton = new Button();
        private readonly Button mRemoveButton = new Button();
        private readonly Button mOkButton = new Button();
        private readonly Button mCancelButton = new Button();
        private readonly List<IAction> actions = new List<IAction>();

        public FtpActionSettingForm()
        {
            Text = "FTP Destinations";
            ClientSize = new Size(392, 260);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            mActionListBox.SetBounds(12, 12, 270, 200);
            mActionListBox.DoubleClick += OnEditButtonClick;
            SetButton(mAddButton, "Add...", 295, 12, OnAddButtonClick);
            SetButton(mEditButton, "Edit...", 295, 43, OnEditButtonClick);
            SetButton(mRemoveButton, "Remove", 295, 74, OnRemoveButtonClick);
            SetButton(mOkButton, "OK", 204, 224, null);
            SetButton(mCancelButton, "Cancel", 295, 224, null);
            mOkButton.DialogResult = DialogResult.OK;
            mCancelButton.DialogResult = DialogResult.Cancel;
            AcceptButton = mOkButton;
            CancelButton = mCancelButton;
            Controls.Add(mActionListBox);
        }

        private void SetButton(Button button, string text, int x, int y, EventHandler click)
        {
            button.Text = text;
            button.SetBounds(x, y, 85, 25);
            if (click != null)
            {
                button.Click += click;
            }
            Controls.Add(button);
        }

        public IAction[] GetActions()
        {
            return actions.ToArray();
        }

        public void SetActions(IAction[] actions)
        {
            this.actions.Clear();
            this.actions.AddRange(actions ?? new IAction[0]);
            UpdateList();
        }

        public DialogResult ShowSetting(IWin32Window parent)
        {
            return ShowDialog(parent);
        }

        private void UpdateList()
        {
            mActionListBox.Items.Clear();
            foreach (IAction action in actions)
            {
                mActionListBox.Items.Add(action.Name ?? string.Empty);
            }
        }

        private void OnAddButtonClick(object sender, EventArgs e)
        {
            using (FtpDetailSettingForm form = new FtpDetailSettingForm())
            {
                if (form.ShowSetting(this) == DialogResult.OK)
                {
                    actions.Add(form.SelectedAction);
                    UpdateList();
                }
            }
        }

        private void OnEditButtonClick(object sender, EventArgs e)
        {
            int index = mActionListBox.SelectedIndex;
            if (index < 0)
            {
                return;
            }
            using (FtpDetailSettingForm form = new FtpDetailSettingForm())
            {
                form.SelectedAction = actions[index];
                if (form.ShowSetting(this) == DialogResult.OK)
                {
                    // The edited copy keeps the id of the action it replaces.
                    IAction edited = form.SelectedAction;
                    edited.Id = actions[index].Id;
                    actions[index] = edited;
                    UpdateList();
                }
            }
        }

        private void OnRemoveButtonClick(object sender, EventArgs e)
        {
            int index = mActionListBox.SelectedIndex;
            if (index >= 0)
            {
                actions.RemoveAt(index);
                UpdateList();
            }
        }
    }
}
