using System;
using System.IO;
using System.Net;

namespace Mivolix.Action.WebDAV
{
    /// <summary>
    /// The IWebClient that WebDavActionImpl uploads with: a WebClient that asks the server with
    /// HEAD whether a file is already there.
    /// </summary>
    internal class WebDavClient : WebClient, IWebClient
    {
        public bool FileExists(Uri targetUri, ICredentials credential, string fileName)
        {
            string url = targetUri.ToString();
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(url.EndsWith("/") ? url : url + "/"), Path.GetFileName(fileName)));
            request.Method = "HEAD";
            if (credential != null)
            {
                request.Credentials = credential;
            }
            // Any failure (a missing file, a refused login, no answer) counts as absent, so the
            // upload goes ahead and reports the problem itself.
            try
            {
                using (request.GetResponse())
                {
                }
                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }
    }
}
