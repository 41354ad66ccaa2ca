/*
 * Wraps a GoogleDriveSettingControl for the IActionSettingUI2 interface and re-raises its change
 * events as SettingValueChanged. CreateControl must run first: until then Action reads null,
 * writes are ignored and CreateAction returns a default action.
 */
using Mivolix.Action;
using Mivolix.DocumentCapture.Action;
using System;
using System.Windows.Forms;

namespace GoogleDriveActionUI
{
	internal class GDriveActionSettingsUI : IActionSettingUI2
	{
		GoogleDriveSettingControl control;
		public IAction Action
		{
			get
			{
				if (control == null) return null;
				return control.Action;
			}
			set
			{
				try
				{
					// A value that is not a GoogleDriveActionImpl fails the cast, and the catch
					// discards it.
					if (control != null && value != null) { control.Action = (GoogleDriveActionImpl)value; }
				}
				catch
				{

				}
			}
		}

		public Control CreateControl()
		{
			control = new GoogleDriveSettingControl();
			control.SettingsValueChanged += gdriveSetingChanged;
			return control;
		}

		void gdriveSetingChanged(object sender, EventArgs e)
		{
			if (SettingValueChanged != null) { SettingValueChanged(this, e); }
		}

		public IAction CreateAction()
		{
			// The control's action is passed to the constructor, given a new Guid and an empty
			// name.
			if (control != null)
				return new GoogleDriveActionImpl(control.Action) { Id = Guid.NewGuid(), Name = string.Empty };
			else
				return new GoogleDriveActionImpl();
		}

		public bool IsValidSetting
		{
			get
			{
				return control.Action.HasAccessToken;
			}
		}

		public event EventHandler SettingValueChanged;

		public void Dispose()
		{
		}
	}
}
