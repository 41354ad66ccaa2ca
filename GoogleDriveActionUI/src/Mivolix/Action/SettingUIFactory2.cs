/*
 * Implements IActionSettingUIFactory2 explicitly and returns a new GDriveActionSettingsUI for any
 * typeId.
 */
using System;

using Mivolix.Action;

using GoogleDriveActionUI;

namespace Mivolix.Action
{
	/// <summary>
	/// 設定画面作成クラス
	/// </summary>
	public class SettingUIFactory2 : IActionSettingUIFactory2
	{
		#region IActionSettingUIFactory2 
		IActionSettingUI2 IActionSettingUIFactory2.Create(Guid typeId)
		{
			return new GDriveActionSettingsUI();
		}
		#endregion
	}
}
