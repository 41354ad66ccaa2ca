/*
 * Adapts FTPSettingControl to the IActionSettingUI2 interface. CreateControl builds the control
 * and relays its change event as SettingValueChanged. Action, CreateAction and IsValidSetting all
 * read the control's current FtpActionImpl. Before a control exists, they fall back to null, a
 * default action and false.
 */
using System;
using Mivolix.Action;
using System.Windows.Forms;
using System.Security.Cryptography;
using Mivolix.Action.Ftp;

namespace FTPActionUI2
{
	/// <summary>
	/// Settings UI for the FTP action.
	/// </summary>
	internal class FTPSettingsUI :IActionSettingUI2
	{
		private FTPSettingControl control = null;

		public IAction Action
		{
			get
			{
				if (this.control != null)
				{
					return this.control.Action;
				}
                return null;
			}
			// Ignored before CreateControl or for null. A value that is not an FtpActionImpl fails
			// the cast, and the exception is swallowed, so the control keeps its action.
			set
			{
				try
				{
					if (this.control != null)
					{
						if (value != null)
						{
							this.control.Action = (FtpActionImpl)value;
						}
					}
				}
				catch
				{
					//eat exception
				}
			}
		}

		/// <summary>
		/// Each call builds a new control and replaces the one the other members read.
		/// </summary>
		public Control CreateControl ()
		{
			this.control = new FTPSettingControl ();
            this.control.SettingsValueChanged += webDAVSetingChanged;
			return this.control;
		}

		/// <summary>
		/// Re-raises the control's change with this object as the sender.
		/// </summary>
		private void webDAVSetingChanged(Object sender, EventArgs e)
		{
			if (this.SettingValueChanged != null)
			{
				this.SettingValueChanged (this,e);
			}
		}

		/// <summary>
		/// Copies each setting into a new instance, so later edits in the control do not change the
		/// returned action.
		/// </summary>
		public IAction CreateAction ()
		{
            FtpActionImpl action = new FtpActionImpl();
            if(control != null)
            {
				action.OverwriteFie = control.Action.OverwriteFie;
				action.CreateFolder = control.Action.CreateFolder;
				action.Password = control.Action.Password;
				action.DestinationUri = control.Action.DestinationUri;
				action.UserName = control.Action.UserName;
				action.UseSsl = control.Action.UseSsl;
				action.UsePassive = control.Action.UsePassive;
				action.Protocol = control.Action.Protocol;
				action.Host = control.Action.Host;
				action.Port = control.Action.Port;
				action.SftpPath = control.Action.SftpPath;
				action.hasConfirmedSettings = control.Action.hasConfirmedSettings;
				action.UsesLegacyHostFormat = control.Action.UsesLegacyHostFormat;
			}
			
			return action;
		}

		public void Dispose ()
		{
			// do nothing
		}

		/// <summary>
		/// Only the parsed DestinationUri is checked.
		/// </summary>
		public bool IsValidSetting
		{
			get { return this.control != null && this.control.Action != null && this.control.Action.DestinationUri != null; }
		}

		public event EventHandler SettingValueChanged;

    }
}
