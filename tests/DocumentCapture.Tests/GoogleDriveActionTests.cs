using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Json;
using Mivolix.Action;
using Mivolix.DocumentCapture.Action;
using Xunit;

namespace DocumentCapture.Tests
{
  /// <summary>
  /// The Google Drive action against the Drive stand-in server (stubs/GoogleDriveServer) on
  /// 127.0.0.1, signed in with a token stored as an earlier sign-in leaves it.
  /// </summary>
  public class GoogleDriveActionTests : IDisposable
  {
    class TestFile : IFileInfo
    {
      readonly string subfolder;
      public TestFile(string fileName, string subfolder) { FileName = fileName; this.subfolder = subfolder; }
      public string FileName { get; }
      public object GetProperty(string name) { return name == "Path" ? subfolder : null; }
    }

    readonly string dir = Path.Combine(Path.GetTempPath(), "drivetest-" + Guid.NewGuid().ToString("N"));
    readonly string tokenDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MIVOLIX.GoogleDriveAction.Credentials");
    readonly string secretsFile = Path.Combine(Path.GetDirectoryName(typeof(GoogleDriveActionImpl).Assembly.Location), "GoogleDriveClientSecrets.dat");
    Process server;

    static string RawEncrypt(string text, string key)
    {
      var m = typeof(GoogleDriveActionImpl).Assembly.GetType("Mivolix.DocumentCapture.Action.RawCryptExtensions").GetMethod("RawEncrypt");
      return (string)m.Invoke(null, new object[] { text, key ?? m.GetParameters()[1].DefaultValue });
    }

    static int FreePort()
    {
      var l = new TcpListener(IPAddress.Loopback, 0);
      l.Start();
      var port = ((IPEndPoint)l.LocalEndpoint).Port;
      l.Stop();
      return port;
    }

    public GoogleDriveActionTests()
    {
      Directory.CreateDirectory(dir);
      // The plug-in's client registration and the token of an earlier sign-in, in their stored forms.
      File.WriteAllText(secretsFile, RawEncrypt("{\"installed\":{\"client_id\":\"test-client\",\"client_secret\":\"test-secret\"}}", "CLIENT_SECRETS_KEY_PLACEHOLDER"));
      Directory.CreateDirectory(tokenDir);
      var token = new TokenResponse { AccessToken = "test-access-token", TokenType = "Bearer", ExpiresInSeconds = 3600, IssuedUtc = DateTime.UtcNow, Scope = "https://www.googleapis.com/auth/drive.file" };
      File.WriteAllText(Path.Combine(tokenDir, "Google.Apis.Auth.OAuth2.Responses.TokenResponse-user"), RawEncrypt(NewtonsoftJsonSerializer.Instance.Serialize(token), null));
    }

    public void Dispose()
    {
      try { server?.Kill(); } catch (InvalidOperationException) { }
      Environment.SetEnvironmentVariable("GOOGLE_DRIVE_BASE_URI", null);
      Directory.Delete(tokenDir, true);
      File.Delete(secretsFile);
      Directory.Delete(dir, true);
    }

    void StartServer(int port)
    {
      var root = AppDomain.CurrentDomain.BaseDirectory;
      while (!File.Exists(Path.Combine(root, "DocumentCapture.sln"))) root = Path.GetDirectoryName(root);
      server = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"\"{Path.Combine(root, "stubs", "GoogleDriveServer", "drive_server.py")}\" {port} \"{Path.Combine(dir, "drive")}\"") { UseShellExecute = false });
      for (int i = 0; i < 100; i++)
      {
        try { using (new TcpClient("127.0.0.1", port)) break; } catch (SocketException) { Thread.Sleep(100); }
      }
    }

    IAction CreateAction(params string[] files)
    {
      var saved = new GoogleDriveActionImpl { Name = "Drive", Folder = "Scans", IsRootFolder = false };
      var settings = Path.Combine(dir, "action.xml");
      saved.Save(settings);
      // As the host loads plug-ins: the module's Mivolix.Action.ActionFactory by name.
      var factory = (IActionFactory)saved.GetType().Assembly.CreateInstance("Mivolix.Action.ActionFactory");
      var action = factory.Create(saved.TypeId, settings);
      foreach (var f in files) action.AddFile(new TestFile(f, "Batch1"));
      return action;
    }

    string WriteFile(string name, string text)
    {
      var path = Path.Combine(dir, name);
      File.WriteAllText(path, text);
      return path;
    }

    [Fact]
    public void DoAction_UploadsTwoFilesIntoNewSubFolder()
    {
      var port = FreePort();
      StartServer(port);
      Environment.SetEnvironmentVariable("GOOGLE_DRIVE_BASE_URI", $"http://127.0.0.1:{port}/drive/v3/");
      var a = WriteFile("page1.pdf", "first page");
      var b = WriteFile("page2.tif", "second page");

      CreateAction(a, b).DoAction();

      var target = Path.Combine(dir, "drive", "Scans", "Batch1");
      Assert.Equal("first page", File.ReadAllText(Path.Combine(target, "page1.pdf")));
      Assert.Equal("second page", File.ReadAllText(Path.Combine(target, "page2.tif")));
    }

    [Fact]
    public void DoAction_ServiceUnreachable_ThrowsActionException()
    {
      Environment.SetEnvironmentVariable("GOOGLE_DRIVE_BASE_URI", $"http://127.0.0.1:{FreePort()}/drive/v3/");
      var action = CreateAction(WriteFile("page1.pdf", "first page"));
      Assert.Throws<ActionException>(() => action.DoAction());
    }
  }
}
