/*
 * Shows a modal sign-in window that hosts a WebBrowser. When shown, it opens a start address and
 * checks every navigation URL for one carrying the token. Once a token has been captured and a
 * page finishes loading, it closes with OK. Cancel or Esc closes it with Cancel, and new windows
 * are suppressed so the flow stays in the embedded browser.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Specialized;

namespace OneNoteAction
{
	public class AuthenticationForm : Form
	{
		public AuthenticationForm()
		{
			InitializeComponent();
			AccessToken = string.Empty;
		}

		public string AccessToken
		{
			get
			{
				return accessToken;
			}
			set
			{
				accessToken = value;
			}
		}

		private void OnShown(object sender, System.EventArgs e)
		{
			webBrowser.Show();
			Uri startUri = new Uri(StringTable.t(882667822));
			webBrowser.Url = startUri;
		}

		private void OnNavigated(object sender, WebBrowserNavigatedEventArgs e)
		{
			this.CheckForToken(e.Url);
		}

		/// <summary>
		/// When the table marker is present, drops everything through the first '#', then splits on
		/// '&amp;' and on the first '=' of each pair; values are not URL-decoded. For example,
		/// "a=1&amp;b&amp;c=x=y" gives a=1 and c=x=y, while b, lacking '=', throws in Substring and
		/// is skipped. A null input yields an empty collection.
		/// </summary>
		public static NameValueCollection ParseQueryString(string queryString)
		{
			NameValueCollection result = new NameValueCollection();
			try
			{
				if (queryString.Contains(StringTable.t(882668028)))
				{
					queryString = queryString.Substring(queryString.IndexOf('#') + 1);
				}
				string[] pairs = queryString.Split(new char[] { '&' });
				for (int i = 0; i < pairs.Length; i++)
				{
					try
					{
						string key = pairs[i].Substring(0, pairs[i].IndexOf('=')).Trim();
						string value = pairs[i].Substring(pairs[i].IndexOf('=') + 1).Trim();
						result.Add(key, value);
					}
					catch
					{
					}
				}
			}
			catch
			{
			}
			return result;
		}

		/// <summary>
		/// The token part is cut at the prefix's length counted from position 0, so it is correct
		/// only when the URL begins with the prefix. A missing parameter leaves AccessToken null
		/// but still marks the token as received.
		/// </summary>
		private void CheckForToken(Uri url)
		{
			string lowerUrl = url.ToString().ToLowerInvariant();
			if (lowerUrl.Contains(StringTable.t(882668020)) && lowerUrl.IndexOf(StringTable.t(882667557), StringComparison.OrdinalIgnoreCase) >= 0)
			{
				string token = url.ToString().Substring(StringTable.t(882668020).Length);
				token = ParseQueryString(token)[StringTable.t(882667529)];
				AccessToken = token;
				tokenReceived = true;
			}
		}

		private void OnNavigating(object sender, WebBrowserNavigatingEventArgs e)
		{
			this.CheckForToken(e.Url);
		}

		private void OnDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			this.CheckForToken(e.Url);
			if (tokenReceived)
			{
				WaitBriefly();
				base.DialogResult = DialogResult.OK;
			}
		}

		/// <summary>
		/// Pumps messages 50 times with a 10 ms sleep each, about half a second, before the dialog
		/// closes.
		/// </summary>
		private static void WaitBriefly()
		{
			int count = 0;
			do
			{
				Application.DoEvents();
				Thread.Sleep(10);
				count++;
			}
			while (count < 50);
		}

		private void OnNewWindow(object sender, CancelEventArgs e)
		{
			e.Cancel = true;
		}

		private void OnCancelClick(object sender, System.EventArgs e)
		{
			base.DialogResult = DialogResult.Cancel;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(AuthenticationForm));
			webBrowser = new WebBrowser();
			cancelButton = new Button();
			messageLabel = new Label();
			browserPanel = new Panel();
			browserPanel.SuspendLayout();
			base.SuspendLayout();
			resources.ApplyResources(webBrowser, StringTable.t(882667548));
			webBrowser.Name = StringTable.t(882667548);
			webBrowser.DocumentCompleted += OnDocumentCompleted;
			webBrowser.Navigated += OnNavigated;
			webBrowser.Navigating += OnNavigating;
			webBrowser.NewWindow += OnNewWindow;
			resources.ApplyResources(cancelButton, StringTable.t(882667618));
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Name = StringTable.t(882667618);
			cancelButton.UseVisualStyleBackColor = true;
			cancelButton.Click += OnCancelClick;
			resources.ApplyResources(messageLabel, StringTable.t(882667633));
			messageLabel.Name = StringTable.t(882667633);
			resources.ApplyResources(browserPanel, StringTable.t(882667586));
			browserPanel.Controls.Add(webBrowser);
			browserPanel.Name = StringTable.t(882667586);
			resources.ApplyResources(this, StringTable.t(882667615));
			base.AutoScaleMode = AutoScaleMode.Font;
			base.CancelButton = cancelButton;
			base.Controls.Add(browserPanel);
			base.Controls.Add(messageLabel);
			base.Controls.Add(cancelButton);
			base.MinimizeBox = false;
			base.Name = StringTable.t(882667691);
			base.ShowIcon = false;
			base.ShowInTaskbar = false;
			base.TopMost = true;
			base.Shown += OnShown;
			browserPanel.ResumeLayout(false);
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		private bool tokenReceived;

		private IContainer components;

		private Button cancelButton;

		private Label messageLabel;

		private Panel browserPanel;

		private WebBrowser webBrowser;

		private string accessToken;
	}
}
