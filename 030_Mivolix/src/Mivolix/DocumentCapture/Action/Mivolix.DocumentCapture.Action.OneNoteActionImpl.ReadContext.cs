using System;
using System.Security.Cryptography;
using Mivolix.Action;

namespace Mivolix.DocumentCapture.Action
{
	public partial class OneNoteActionImpl
	{
		public void SetParameter(string name, object value)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// The element readers of ReadXml: each reads its element's text and moves past it.
		/// </summary>
		private sealed partial class ReadContext
		{
			/// <summary>
			/// Format version of the file.
			/// </summary>
			public void ay()
			{
				Version = new Version(XmlReader.ReadElementContentAsString());
			}

			public void az()
			{
				Owner.Name = XmlReader.ReadElementContentAsString();
			}

			public void ba()
			{
				Owner.Id = new Guid(XmlReader.ReadElementContentAsString());
			}

			public void bb()
			{
				Owner.Title = XmlReader.ReadElementContentAsString();
			}

			/// <summary>
			/// The access token, which WriteXml encrypts with the token password and keeps plain
			/// when that fails.
			/// </summary>
			public void bc()
			{
				string text = XmlReader.ReadElementContentAsString();
				if (string.IsNullOrEmpty(text))
				{
					Owner.AccessToken = text;
					return;
				}
				try
				{
					Owner.AccessToken = EncryptUtility.DecryptString(text, StringTable.t(882667773));
				}
				catch (CryptographicException)
				{
					Owner.AccessToken = text;
				}
				catch (FormatException)
				{
					Owner.AccessToken = text;
				}
			}
		}
	}
}
