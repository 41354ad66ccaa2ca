/*
 * Supplies the FTP settings editor to the host. The factory returns a new FTPSettingsUI for any
 * type id; that wrapper creates an FTPSettingControl, relays its change event as
 * SettingValueChanged and copies its edited values into a new action on request. CreateControl
 * must run first: before it, Action reads null, its setter does nothing and IsValidSetting is
 * false.
 */
using System;

using Mivolix.Action;


namespace Mivolix.Action
{
	public class SettingUIFactory2 : IActionSettingUIFactory2
	{
		IActionSettingUI2 IActionSettingUIFactory2.Create(System.Guid typeId)
		{
			return new FTPActionUI2.FTPSettingsUI();
		}
	}
}

namespace FTPActionUI2
{
	internal class FTPSettingsUI : IActionSettingUI2
	{
		private FTPSettingControl control = null;

		public IAction Action
		{
			get
			{
				return control != null ? control.Action : null;									   
			}
			set
			{
				// A value that is not an FtpActionImpl throws on the cast; the exception is
				// swallowed and the control keeps its current action.
				try
				{
				if (control != null && value != null)
				{
					control.Action = (Mivolix.Action.Ftp.FtpActionImpl) value;
				}
				}
				catch { }
			}
		}

		public System.Windows.Forms.Control CreateControl()
		{
			control = new FTPSettingControl();
			control.SettingsValueChanged += new EventHandler(webDAVSetingChanged);
			return control;
		}

		void webDAVSetingChanged(object sender, EventArgs e)
		{
			if (this.SettingValueChanged != null)
			{
				this.SettingValueChanged(this, e);
			}
		}

		/// <summary>
		/// Returns a new object filled field by field from the control's action, so later edits in
		/// the control do not reach it. With no control, it is returned as newly constructed.
		/// </summary>
		public IAction CreateAction()
		{
			Mivolix.Action.Ftp.FtpActionImpl action = new Mivolix.Action.Ftp.FtpActionImpl();
			if (this.control != null)
			{
				action.OverwriteFie = this.control.Action.OverwriteFie;
				action.CreateFolder = this.control.Action.CreateFolder;
				action.Password = this.control.Action.Password;
				action.DestinationUri = this.control.Action.DestinationUri;
				action.UserName = this.control.Action.UserName;
				action.UseSsl = this.control.Action.UseSsl;
				action.UsePassive = this.control.Action.UsePassive;
				action.Protocol = this.control.Action.Protocol;
				action.Host = this.control.Action.Host;
				action.Port = this.control.Action.Port;
				action.SftpPath = this.control.Action.SftpPath;
				action.hasConfirmedSettings = this.control.Action.hasConfirmedSettings;
				action.UsesLegacyHostFormat = this.control.Action.UsesLegacyHostFormat;
			}
			return action;
		}
		public void Dispose()
		{ }

		/// <summary>
		/// True only when a control exists, holds an action, and its address parsed as an absolute
		/// URI.
		/// </summary>
		public bool IsValidSetting
		{
			get
			{
				return (this.control != null && this.control.Action != null && this.control.Action.DestinationUri != null);
			}
		}

		public event EventHandler SettingValueChanged;
	}

}
