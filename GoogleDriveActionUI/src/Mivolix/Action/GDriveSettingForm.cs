/*
 * Holds a list of up to 30 Google Drive actions for the host. SetActions loads them; Add, Edit and
 * Delete change them through GoogleDriveDetailSettingForm; GetActions returns them as an array.
 * gdriveActions and the list box hold the same objects in the same order, which lets Delete remove
 * by index from both. Edits change the action in place, so only the list box entry needs
 * refreshing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Mivolix.Action
{
	/// <summary>
	/// Google Drive Setting Form.
	/// </summary>
	public partial class GDriveSettingForm : Form, IActionSettingUI
	{
		/// <summary>
		/// 最大リスト件数
		/// </summary>
		private const int MaxItemCount = 30;

		#region Private Fields
		/// <summary>
		/// Kept parallel to serverList.Items; both must change together to keep indexes aligned.
		/// </summary>
		private List<IAction> gdriveActions = new List<IAction>();
		#endregion

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the Form class.
		/// </summary>
		public GDriveSettingForm()
		{
			InitializeComponent();
		}
		#endregion

		#region IActionSettingUI members
		public IAction[] GetActions()
		{
			IAction[] actions = this.gdriveActions.ToArray();
			foreach (DocumentCapture.Action.GoogleDriveActionImpl action in actions)
			{
			}

			return actions;
		}

		public void SetActions(IAction[] actions)
		{
			this.gdriveActions.Clear();
			this.serverList.Items.Clear();
			this.serverList.Items.AddRange(actions);
			this.gdriveActions.AddRange(actions);

			// Add is disabled once 30 entries are shown.
			this.addButton.Enabled = serverList.Items.Count < MaxItemCount;
		}

		public DialogResult ShowSetting(IWin32Window parent)
		{
			return this.ShowDialog(parent);
		}
		#endregion

		#region Event Handlers
		private void addButton_Click(object sender, EventArgs e)
		{
			DocumentCapture.Action.GoogleDriveActionImpl action = new DocumentCapture.Action.GoogleDriveActionImpl();
			action.Name = string.Empty;
			action.Folder = string.Empty;

			// The new action joins both lists only if the dialog ends with OK.
			if (this.ShowEditDialog(action) == DialogResult.OK)
			{
				this.serverList.Items.Add(action);
				this.gdriveActions.Add(action);
				this.addButton.Enabled = serverList.Items.Count < MaxItemCount;
			}
		}

		/// <summary>
		/// The dialog edits a copy, and the name, folder and root-folder choice are written back to the
		/// passed action. On a duplicate name the dialog reopens until the name is unique or the user
		/// cancels.
		/// </summary>
		private DialogResult ShowEditDialog(DocumentCapture.Action.GoogleDriveActionImpl action)
		{
			using (GoogleDriveActionUI.GoogleDriveDetailSettingForm dlg = new GoogleDriveActionUI.GoogleDriveDetailSettingForm())
			{
				// The dialog gets a separate instance, so a cancelled edit leaves the action
				// unchanged.
				dlg.Action = new DocumentCapture.Action.GoogleDriveActionImpl(action);
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					if (this.HasSameActionName(action, dlg.Action.Name))
					{
						MessageBox.Show(GoogleDriveActionUI.Properties.Resources.ResourceManager.GetString("Message_SameNameExist"));
						// Each retry starts from the unchanged action, so the rejected input is
						// not shown again.
						return this.ShowEditDialog(action);
					}
					else
					{
						action.Name = dlg.Action.Name;
						action.Folder = dlg.Action.Folder;
						action.IsRootFolder = dlg.Action.IsRootFolder;
						return dlg.DialogResult;
					}
				}
				else
				{
					return dlg.DialogResult;
				}
			}
		}

		private bool HasSameActionName(IAction inAction, string name)
		{
			foreach (IAction action in this.serverList.Items)
			{
				// The reference check skips the action being edited; a new action is not yet
				// listed, so any equal name counts.
				if (action.Name == name && action != inAction)
				{
					return true;
				}
			}

			return false;
		}

		private void editButton_Click(object sender, EventArgs e)
		{
			if (this.serverList.SelectedIndex < 0)
			{
				return;
			}

			DocumentCapture.Action.GoogleDriveActionImpl action = (DocumentCapture.Action.GoogleDriveActionImpl)this.serverList.Items[this.serverList.SelectedIndex];
			var index = this.serverList.SelectedIndex;

			if (this.ShowEditDialog(action) == DialogResult.OK)
			{
				// Removing and reinserting the same object makes the list box format it again and
				// show the new name.
				this.serverList.Items.RemoveAt(index);
				this.serverList.Items.Insert(index, action);
			}
		}

		private void deleteButton_Click(object sender, EventArgs e)
		{
			if (this.serverList.SelectedIndex < 0)
			{
				return;
			}

			var index = this.serverList.SelectedIndex;
			this.serverList.Items.RemoveAt(index);
			// Uses the same index in both lists, relying on their matching order.
			this.gdriveActions.RemoveAt(index);
			this.addButton.Enabled = serverList.Items.Count < MaxItemCount;
		}

		private void serverList_Format(object sender, ListControlConvertEventArgs e)
		{
			if (e.DesiredType == typeof(string))
			{
				DocumentCapture.Action.GoogleDriveActionImpl action = (DocumentCapture.Action.GoogleDriveActionImpl)e.ListItem;
				// Each entry is shown by the action's Name.
				e.Value = action.Name;
			}
		}

		private void serverList_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Edit and Delete need a selection.
			this.editButton.Enabled = this.serverList.SelectedIndex >= 0;
			this.deleteButton.Enabled = this.serverList.SelectedIndex >= 0;
		}
		#endregion
	}
}
