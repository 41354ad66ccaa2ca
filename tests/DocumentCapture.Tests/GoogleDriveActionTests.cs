using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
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
    readonly string dir = ActionTestSupport.NewFolder();
    readonly string tokenDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MIVOLIX.GoogleDriveAction.Credentials");
    readonly string secretsFile = Path.Combine(Path.GetDirectoryName(typeof(GoogleDriveActionImpl).Assembly.Location), "GoogleDriveClientSecrets.dat");
    Process server;

    static string RawEncrypt(string text, string key)
    {
      var m = typeof(GoogleDriveActionImpl).Assembly.GetType("Mivolix.DocumentCapture.Action.RawCryptExtensions").GetMethod("RawEncrypt");
      return (string)m.Invoke(null, new object[] { text, key ?? m.GetParameters()[1].DefaultValue });
    }

    public GoogleDriveActionTests()
    {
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
      var root = Path.GetDirectoryName(typeof(GoogleDriveActionTests).Assembly.Location);
      while (!File.Exists(Path.Combine(root, "DocumentCapture.sln"))) root = Path.GetDirectoryName(root);
      server = ActionTestSupport.StartServer("/usr/bin/python3", $"\"{Path.Combine(root, "stubs", "GoogleDriveServer", "drive_server.py")}\" {port} \"{Path.Combine(dir, "drive")}\"", port);
    }

    IAction CreateAction(params string[] files)
    {
      var saved = new GoogleDriveActionImpl { Name = "Drive", Folder = "Scans", IsRootFolder = false };
      var settings = Path.Combine(dir, "action.xml");
      saved.Save(settings);
      // As the host loads plug-ins: the module's Mivolix.Action.ActionFactory by name.
      var factory = (IActionFactory)saved.GetType().Assembly.CreateInstance("Mivolix.Action.ActionFactory");
      var action = factory.Create(saved.TypeId, settings);
      foreach (var f in files) action.AddFile(new TestFileInfo(f, "Path", "Batch1"));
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
      var port = ActionTestSupport.FreePort();
      StartServer(port);
      Environment.SetEnvironmentVariable("GOOGLE_DRIVE_BASE_URI", $"http://127.0.0.1:{port}/drive/v3/");
      var a = WriteFile("page1.pdf", "first page");
      var b = WriteFile("page2.tif", "second page");
      // A folder of the same name deeper down (Scans/2026/Batch1) is not Scans/Batch1.
      var older = CreateAction();
      older.AddFile(new TestFileInfo(WriteFile("old.pdf", "older"), "Path", Path.Combine("2026", "Batch1")));
      older.DoAction();

      CreateAction(a, b).DoAction();

      var target = Path.Combine(dir, "drive", "Scans", "Batch1");
      Assert.Equal("first page", File.ReadAllText(Path.Combine(target, "page1.pdf")));
      Assert.Equal("second page", File.ReadAllText(Path.Combine(target, "page2.tif")));
    }

    [Fact]
    public void HasAccessToken_SeesTheTokenOfAnEarlierSignIn()
    {
      Assert.True(new GoogleDriveActionImpl().HasAccessToken);
    }

    [Fact]
    public void DoAction_ServiceUnreachable_ThrowsActionException()
    {
      Environment.SetEnvironmentVariable("GOOGLE_DRIVE_BASE_URI", $"http://127.0.0.1:{ActionTestSupport.FreePort()}/drive/v3/");
      var action = CreateAction(WriteFile("page1.pdf", "first page"));
      Assert.Throws<ActionException>(() => action.DoAction());
    }

    [Fact]
    public void RunnerForm_ShowsAndKeepsTheSavedAction()
    {
      var saved = CreateAction();
      // As ActionManager.CreateRunnerForm creates it.
      var factory = (IActionSettingUIFactory)Assembly.Load("GoogleDriveActionUI").CreateInstance("Mivolix.Action.SettingUIFactory");
      using (var form = (System.Windows.Forms.Form)factory.CreateRunnerUI(saved.TypeId))
      {
        ((IActionRunnerUI)form).SelectedAction = saved;
        form.Show();
        Assert.Equal("Drive", form.Controls.Find("nameText", true)[0].Text);
        Assert.Equal("Scans", form.Controls.Find("folderCombo", true)[0].Text);
        var kept = (GoogleDriveActionImpl)((IActionRunnerUI)form).SelectedAction;
        Assert.Equal(("Drive", "Scans", saved.Id), (kept.Name, kept.Folder, kept.Id));
      }
    }

    [Fact]
    public void SettingControl_OpensFromTheFactory_NotValidWithoutSignIn()
    {
      Directory.Delete(tokenDir, true);
      var factory = (IActionSettingUIFactory2)Assembly.Load("GoogleDriveActionUI").CreateInstance("Mivolix.Action.SettingUIFactory2");
      using (var ui = factory.Create(new GoogleDriveActionImpl().TypeId))
      using (var form = new System.Windows.Forms.Form())
      {
        var control = ui.CreateControl();
        form.Controls.Add(control);
        form.Show();
        System.Windows.Forms.Application.DoEvents();
        Assert.True(control.Visible);
        Assert.False(ui.IsValidSetting);
        Directory.CreateDirectory(tokenDir);
      }
    }
  }
}
