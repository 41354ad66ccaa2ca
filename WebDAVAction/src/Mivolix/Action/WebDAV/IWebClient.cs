/*
 * Abstraction over the client that checks whether a remote file already exists and uploads a local
 * file, holding the credentials it uses.
 */
using System;
using System.Net;

namespace Mivolix.Action.WebDAV
{
	public interface IWebClient : IDisposable
	{
		bool FileExists(Uri targetUri, ICredentials credential, string fileName);
		ICredentials Credentials
		{
			get;
			set;
		}
		byte[] UploadFile(Uri address, string method, string fileName);
	}
}
