using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Mivolix.Action;

namespace DocumentCapture.Tests
{
  /// <summary>A saved file as the host hands it to an action, with the properties the action reads.</summary>
  public class TestFileInfo : IFileInfo
  {
    private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

    public TestFileInfo(string fileName, string key = null, object value = null)
    {
      FileName = fileName;
      if (key != null) properties[key] = value;
    }

    public string FileName { get; private set; }

    public object GetProperty(string name)
    {
      object value;
      return properties.TryGetValue(name, out value) ? value : null;
    }
  }

  /// <summary>A temporary folder, and a server process started on 127.0.0.1 for one test class.</summary>
  public static class ActionTestSupport
  {
    public static string NewFolder()
    {
      string dir = Path.Combine(Path.GetTempPath(), "dc-test-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      return dir;
    }

    public static string WriteFile(string dir, string name, string text)
    {
      string path = Path.Combine(dir, name);
      File.WriteAllText(path, text);
      return path;
    }

    public static int FreePort()
    {
      var listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      int port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      return port;
    }

    /// <summary>
    /// Starts lighttpd (Debian: lighttpd, lighttpd-mod-webdav) serving the folder over WebDAV on
    /// 127.0.0.1, for the user scan with the password secret (basic authentication).
    /// </summary>
    public static Process StartWebDav(string root, string configDir, int port)
    {
      string users = WriteFile(configDir, "users", "scan:secret\n");
      string config = WriteFile(configDir, "lighttpd.conf", string.Join("\n",
        "server.modules = (\"mod_auth\", \"mod_authn_file\", \"mod_webdav\")",
        "server.document-root = \"" + root + "\"",
        "server.bind = \"127.0.0.1\"",
        "server.port = " + port,
        "server.errorlog = \"" + Path.Combine(configDir, "error.log") + "\"",
        "webdav.activate = \"enable\"",
        "webdav.is-readonly = \"disable\"",
        "webdav.opts = (\"propfind-depth-infinity\" => \"enable\")",
        "auth.backend = \"plain\"",
        "auth.backend.plain.userfile = \"" + users + "\"",
        "auth.require = (\"/\" => (\"method\" => \"basic\", \"realm\" => \"dav\", \"require\" => \"valid-user\"))",
        ""));
      return StartServer("/usr/sbin/lighttpd", "-D -f " + config, port);
    }

    /// <summary>Starts the program and waits until it accepts connections on the port.</summary>
    public static Process StartServer(string program, string arguments, int port)
    {
      var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
      process.OutputDataReceived += (s, e) => { };
      process.ErrorDataReceived += (s, e) => { };
      process.BeginOutputReadLine();
      process.BeginErrorReadLine();
      for (int i = 0; i < 100; i++)
      {
        try
        {
          using (new TcpClient("127.0.0.1", port)) return process;
        }
        catch (SocketException)
        {
          Thread.Sleep(100);
        }
      }
      process.Kill();
      throw new InvalidOperationException(program + " did not start on port " + port);
    }
  }
}
