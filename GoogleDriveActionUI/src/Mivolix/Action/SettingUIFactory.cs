/*
 * The host calls this factory for settings UI: Create ignores typeId and returns the list form,
 * and CreateRunnerUI returns the detail form in runner mode.
 */
using System;

using Mivolix.Action;

using GoogleDriveActionUI;

namespace Mivolix.Action
{
	/// <summary>
	/// 設定画面作成クラス
	/// </summary>
	public class SettingUIFactory : IActionSettingUIFactory
	{
		#region IActionSettingUIFactory メンバ

		/// <summary>
		/// 設定画面(IActionSettingUI)作成処理
		/// </summary>
		/// <returns>設定画面を返す</returns>
		public IActionSettingUI Create(Guid typeId)
		{
			return new GDriveSettingForm();
		}

		/// <summary>
		/// 実行コンポーネントUI(IActionRunnerUI)作成処理
		/// </summary>
		/// <returns>実行コンポーネントUIを返す</returns>
		public IActionRunnerUI CreateRunnerUI(Guid typeId)
		{
			// Runner mode hides the name panel and always enables OK.
			return new GoogleDriveActionUI.GoogleDriveDetailSettingForm()
			{
				ShowAsRunnerUI = true
			};
		}

		#endregion
	}
}
