/*
 * Uploads the files queued with AddFile to a web endpoint, sending each batch as one multipart
 * POST led by a generated document titled with Title. DoAction checks the stored token with
 * CanLogin and, if that fails, runs the sign-in dialog on an STA thread. It then batches the files
 * for UploadBatch. WriteFilePart reports list-wide progress through ProgressChanged. Name, Id,
 * Title and the encrypted token persist through WriteXml and ReadXml.
 */
using Mivolix.Action;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Net;
using System.IO;
using System.Xml;
using System.Text;
using System.Security;
using System.Threading;
using Mivolix.DocumentCapture;
using OneNoteAction;
using OneNoteAction.Properties;

namespace Mivolix.DocumentCapture.Action
{
	[XmlRoot("OneNoteAction")]
	public partial class OneNoteActionImpl : IAction, IXmlSerializable
	{
		/// <summary>
		/// XmlSerializer also calls this constructor before ReadXml runs on the new object.
		/// </summary>
		public OneNoteActionImpl()
		{
			Id = Guid.NewGuid();
			Title = StringTable.t(882668331);
		}

		/// <summary>
		/// Copies only the persisted settings; queued files, the cancel flag and ProgressChanged
		/// subscribers are not carried over.
		/// </summary>
		public OneNoteActionImpl(OneNoteActionImpl action)
		{
			Name = action.Name;
			Id = action.Id;
			AccessToken = action.AccessToken;
			Title = action.Title;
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

		public string Title
		{
			get
			{
				return title;
			}
			set
			{
				title = value;
			}
		}

		public static HttpWebRequest MakeRequest(string method, string accessToken, string urlString)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(urlString);
			request.Method = method;
			request.KeepAlive = true;
			request.SendChunked = false;
			request.ServicePoint.Expect100Continue = false;
			return request;
		}

		/// <summary>
		/// Content-Length is fixed before any byte is written. It is the presentation plus all part
		/// headers, the summed file sizes, the closing boundary and one separator per file. For
		/// example, a 300-byte presentation, two 40-byte headers, files of 100 and 200 bytes, a
		/// 20-byte closing and a 5-byte separator give 300 + 80 + 300 + 20 + 10 = 710. The files
		/// must keep the sizes read here until they are streamed.
		/// </summary>
		private void UploadBatch(string[] fileNames, int offset)
		{
			HttpWebRequest request = CreateUploadRequest();
			StringBuilder presentation = BuildPresentation(fileNames, Title, offset);
			int index = 1;
			// Slot 0 stays unused so that slot i holds the header for the 1-based part i that
			// BuildPresentation refers to.
			string[] partHeaders = new string[fileNames.Length + 1];
			long totalFileLength = 0L;
			FileInfo info;
			foreach (string fileName in fileNames)
			{
				partHeaders[index] = GetPartHeader(index, fileName);
				info = new FileInfo(fileName);
				totalFileLength += info.Length;
				index++;
			}
			string closing = GetClosingBoundary();
			string presentationText = presentation.ToString();
			byte[] presentationBytes = Encoding.UTF8.GetBytes(presentationText);
			int headersLength = 0;
			for (int i = 1; i < index; i++)
			{
				headersLength += Encoding.UTF8.GetBytes(partHeaders[i]).Length;
			}
			byte[] closingBytes = Encoding.UTF8.GetBytes(closing);
			byte[] separatorBytes = Encoding.UTF8.GetBytes(StringTable.t(882668342));
			request.ContentLength = presentationBytes.Length + headersLength + totalFileLength + closingBytes.Length + separatorBytes.Length * (index - 1);
			using (Stream stream = request.GetRequestStream())
			{
				stream.Write(presentationBytes, 0, presentationBytes.Length);
				index = 1;
				foreach (string fileName in fileNames)
				{
					WriteFilePart(partHeaders[index], stream, fileName, offset + index);
					// Cancel is checked only after a whole file has been written, so it takes
					// effect between files.
					if (cancelled)
					{
						return;
					}
					stream.Write(separatorBytes, 0, separatorBytes.Length);
					index++;
				}
				stream.Write(closingBytes, 0, closingBytes.Length);
			}
			request.GetResponse().Close();
		}

		private static string GetPartHeader(int index, string fileName)
		{
			if (Path.GetExtension(fileName).ToUpperInvariant() == StringTable.t(882668303))
			{
				return string.Format(System.Globalization.CultureInfo.InvariantCulture, StringTable.t(882668314), new object[]
				{
					index
				});
			}
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, StringTable.t(882668429), new object[]
			{
				index
			});
		}

		private static string GetClosingBoundary()
		{
			return StringTable.t(882668083);
		}

		private void WriteFilePart(string header, Stream stream, string fileName, int fileNumber)
		{
			byte[] headerBytes = Encoding.UTF8.GetBytes(header);
			stream.Write(headerBytes, 0, headerBytes.Length);
			// Each file owns an equal slice of 0–100 across all queued files. With 4 files, file 3
			// starts at 50 with a 25-point slice, and after half its bytes the value is 12 + 50 =
			// 62. An empty file never enters the read loop, so a zero fileLength is never used as
			// a divisor.
			int startPercent = (fileNumber - 1) * 100 / files.Count;
			double filePercent = 100d / files.Count;
			int percent = startPercent;
			if (ProgressChanged != null)
			{
				ProgressChanged(this, new ProgressChangedEventArgs(percent, this));
			}
			using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				long fileLength = file.Length;
				long written = 0L;
				int read = 0;
				byte[] buffer = new byte[1024];
				while ((read = file.Read(buffer, 0, buffer.Length)) > 0)
				{
					stream.Write(buffer, 0, read);
					written += read;
					int current = (int)(filePercent * written / fileLength) + startPercent;
					if (percent != current)
					{
						percent = Math.Min(100, current);
						if (ProgressChanged != null)
						{
							ProgressChanged(this, new ProgressChangedEventArgs(percent, this));
						}
					}
				}
			}
		}

		/// <summary>
		/// Escapes the title for XML and stamps the local time in invariant format. Files with the
		/// matched extension are referenced by name and batch part index. Other files get two
		/// entries with the localized label and their list-wide number offset + index, so with
		/// offset 30 the first such file shows 31 while still pointing at part 1.
		/// </summary>
		private static StringBuilder BuildPresentation(string[] fileNames, string pageTitle, int offset)
		{
			int index = 1;
			StringBuilder builder = new StringBuilder(string.Format(System.Globalization.CultureInfo.InvariantCulture, StringTable.t(882668049), new object[]
			{
				SecurityElement.Escape(pageTitle),
				DateTime.Now.ToString(StringTable.t(882668883), System.Globalization.CultureInfo.InvariantCulture)
			}));
			string label = Resources.GetAttachmentLabel();
			index = 1;
			foreach (string fileName in fileNames)
			{
				if (Path.GetExtension(fileName).ToUpperInvariant() == StringTable.t(882668303))
				{
					builder.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, StringTable.t(882668971), new object[]
					{
						Path.GetFileName(fileName),
						index
					}));
				}
				else
				{
					builder.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, StringTable.t(882669047), new object[]
					{
						label,
						offset + index
					}));
					builder.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, StringTable.t(882669016), new object[]
					{
						index,
						label,
						offset + index
					}));
				}
				index++;
			}
			builder.Append(StringTable.t(882668545));
			return builder;
		}

		/// <summary>
		/// The header value is a table prefix followed by AccessToken, so the token must be set
		/// first. KeepAlive is off, so each batch uses its own connection.
		/// </summary>
		private HttpWebRequest CreateUploadRequest()
		{
			HttpWebRequest request = null;
			request = (HttpWebRequest)WebRequest.Create(StringTable.t(882668652));
			request.ServicePoint.Expect100Continue = false;
			request.Method = StringTable.t(882668633);
			request.ContentType = StringTable.t(882668628);
			request.Headers.Add(StringTable.t(882668702), StringTable.t(882668770) + AccessToken);
			request.KeepAlive = false;
			return request;
		}

		/// <summary>
		/// Returns false without any network call when no token is stored. Otherwise any failure of
		/// the check request, including an HTTP error status, yields false.
		/// </summary>
		public bool CanLogin()
		{
			try
			{
				if (string.IsNullOrEmpty(AccessToken))
				{
					return false;
				}
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format(StringTable.t(882668796), AccessToken));
				request.Method = StringTable.t(882669345);
				request.KeepAlive = false;
				using (StreamReader reader = new StreamReader(request.GetResponse().GetResponseStream()))
				{
					reader.ReadToEnd();
				}
				return true;
			}
			catch
			{
			}
			return false;
		}

		public string ShowAuthentificationDialog(IWin32Window window)
		{
			using (AuthenticationForm form = new AuthenticationForm())
			{
				if (form.ShowDialog(window) == DialogResult.OK)
				{
					return form.AccessToken;
				}
			}
			return string.Empty;
		}

		public void AddFile(IFileInfo fileInfo)
		{
			files.Add(fileInfo);
		}

		public bool Cancel()
		{
			cancelled = true;
			return true;
		}

		/// <summary>
		/// Every exception is swallowed here, including the login-failed ActionException from
		/// Authenticate, so DoAction continues with whatever token is stored at that point.
		/// </summary>
		[STAThread]
		private void AuthenticateThreadProc(object state)
		{
			try
			{
				OneNoteActionImpl action = (OneNoteActionImpl)state;
				action.Authenticate();
			}
			catch (Exception)
			{
			}
		}

		public void DoAction()
		{
			cancelled = false;
			try
			{
				if (!CanLogin())
				{
					try
					{
						// The sign-in form hosts a WebBrowser control, which needs an STA thread;
						// Join blocks until the dialog closes.
						Thread thread = new Thread(AuthenticateThreadProc);
						thread.SetApartmentState(ApartmentState.STA);
						thread.Start(this);
						thread.Join();
					}
					catch
					{
					}
				}
				long batchLength = 0L;
				List<string> batch = new List<string>();
				int offset = 0;
				foreach (IFileInfo fileInfo in files)
				{
					FileInfo info = new FileInfo(fileInfo.FileName);
					// A batch is sent before adding a file that would push it past 72351744 bytes,
					// or once it holds 30 files. For sizes of 40, 40 and 10 million bytes, the
					// first file goes alone and the other two go together. A single file over the
					// limit still forms its own batch, because an empty batch is never sent.
					if (batch.Count > 0 && (batchLength + info.Length > 72351744 || batch.Count >= 30))
					{
						this.UploadBatch(batch.ToArray(), offset);
						offset += batch.Count;
						batch.Clear();
						batchLength = 0L;
					}
					batchLength += info.Length;
					batch.Add(fileInfo.FileName);
				}
				if (batch.Count > 0)
				{
					this.UploadBatch(batch.ToArray(), offset);
				}
			}
			catch (Exception ex)
			{
				// Every failure reaches the caller as an ActionException that carries only the
				// original message.
				throw new ActionException(ex.Message);
			}
		}

		private void Authenticate()
		{
			using (AuthenticationForm form = new AuthenticationForm())
			{
				form.TopMost = true;
				if (form.ShowDialog() != DialogResult.OK)
				{
					throw new ActionException(Resources.GetLoginFailedMessage());
				}
				AccessToken = form.AccessToken;
			}
		}

		public Guid Id
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public event ProgressChangedEventHandler ProgressChanged;

		/// <summary>
		/// XmlSerializer writes the XmlRoot element and calls WriteXml for its content;
		/// ActionFactory.Create reads these files back.
		/// </summary>
		public void Save(string fileName)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(OneNoteActionImpl));
			using (StreamWriter writer = new StreamWriter(fileName))
			{
				serializer.Serialize(writer, this);
			}
		}

		public Guid TypeId
		{
			get
			{
				return new Guid(StringTable.t(882667696));
			}
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Handlers are matched by name, so element order in the file does not matter. The names
		/// come from the same table entries WriteXml uses, and both sides must change together.
		/// Parsing stops at the end tag named by another table entry.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			ReadContext context = new ReadContext();
			context.XmlReader = reader;
			context.Owner = this;
			Dictionary<string, XmlElementFoundEventHandler> handlers = new Dictionary<string, XmlElementFoundEventHandler>();
			context.Version = new Version(StringTable.t(882669462));
			handlers.Add(StringTable.t(882669548), context.ReadVersion);
			handlers.Add(StringTable.t(882669566), context.ReadName);
			handlers.Add(StringTable.t(882669557), context.ReadId);
			handlers.Add(StringTable.t(882669506), context.ReadTitle);
			handlers.Add(StringTable.t(882669534), context.ReadAccessToken);
			SerializationUtility.ParseTree(context.XmlReader, handlers, StringTable.t(882669100));
		}

		public void WriteXml(XmlWriter writer)
		{
			if (writer == null)
			{
				return;
			}
			// Writes the same version value that ReadXml sets as its default. The token is
			// encrypted with a password taken from the string table.
			writer.WriteElementString(StringTable.t(882669548), StringTable.t(882669462));
			writer.WriteElementString(StringTable.t(882669566), Name);
			writer.WriteElementString(StringTable.t(882669557), Id.ToString(StringTable.t(882669104)));
			EncryptUtility.WriteEncodeTextToXml(writer, StringTable.t(882669534), AccessToken, StringTable.t(882667773));
			writer.WriteElementString(StringTable.t(882669506), Title);
		}

		/// <summary>
		/// With an empty token, CanLogin returns false and the next DoAction prompts for sign-in.
		/// </summary>
		public void Logout()
		{
			AccessToken = string.Empty;
		}

		private bool cancelled;

		private string accessToken;

		private string title;

		private Guid id;

		private string name;

		/// <summary>
		/// Grows with every AddFile call and is never cleared here. Its Count is the progress
		/// divisor across all batches.
		/// </summary>
		private List<IFileInfo> files = new List<IFileInfo>();

		private sealed partial class ReadContext
		{
			public Version Version;

			public OneNoteActionImpl Owner;

			public XmlReader XmlReader;

			public ReadContext()
			{
			}
		}
	}
}
