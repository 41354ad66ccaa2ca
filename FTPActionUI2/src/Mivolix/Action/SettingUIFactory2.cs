/*
 * Factory that returns a new FTP settings UI for every type id.
 */
using System;
using FTPActionUI2;
using Mivolix.Action.Ftp;

namespace Mivolix.Action
{
	public class SettingUIFactory2 : IActionSettingUIFactory2
	{
		IActionSettingUI2 IActionSettingUIFactory2.Create (Guid typeId)
		{
			return new FTPSettingsUI();
		}
	}
}
