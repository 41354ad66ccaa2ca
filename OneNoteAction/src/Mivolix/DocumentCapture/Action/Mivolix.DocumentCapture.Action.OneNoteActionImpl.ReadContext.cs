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
			public void ReadVersion()
			{
				Version = new Version(XmlReader.ReadElementContentAsString());
			}

			public void ReadName()
			{
				Owner.Name = XmlReader.ReadElementContentAsString();
			}

			public void ReadId()
			{
				Owner.Id = new Guid(XmlReader.ReadElementContentAsString());
			}

			public void ReadTitle()
			{
				Owner.Title = XmlReader.ReadElementContentAsString();
			}

			/// <summary>
			/// The access token, which WriteXml encrypts with the token password and keeps plain
			/// when that fails.
			/// </summary>
			public void ReadAccessToken()
			{
				string storedToken = XmlReader.ReadElementContentAsString();
				if (string.IsNullOrEmpty(storedToken))
				{
					Owner.AccessToken = storedToken;
					return;
				}
				try
				{
					Owner.AccessToken = EncryptUtility.DecryptString(storedToken, StringTable.t(882667773));
				}
				catch (CryptographicException)
				{
					Owner.AccessToken = storedToken;
				}
				catch (FormatException)
				{
					Owner.AccessToken = storedToken;
				}
			}
		}
	}
}
