/*
 * Shows the current user's name and the naming item's type id, binding the view to the control's
 * own properties.
 */
using System.Windows.Controls;

namespace DocumentCapture
{
	/// <summary>
	/// UserNameControl.xaml の相互作用ロジック
	/// </summary>
	public partial class UserNameControl : UserControl
	{
		public UserNameControl()
		{
			InitializeComponent();
			this.DataContext = this;
		}

		public string UserName {
			get { return System.Environment.UserName; }
		}

		public System.Guid NameTypeId {
			get { return UserNameNamingItem.GetTypeId(); }
		}
	}
}
