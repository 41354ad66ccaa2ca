using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ActionExec;
using Mivolix.Action;
using Xunit;

namespace DocumentCapture.Tests
{
  /// <summary>
  /// The OneNote action against its stand-in (stubs/OneNoteServer) on 127.0.0.1, which the setting
  /// ONENOTE_SERVICE_URI points the action at: saved by the host's ActionStore, run by ActionExec.
  /// </summary>
  public class OneNoteActionTests : IDisposable
  {
    static readonly Guid TypeId = new Guid("BB4A9620-FDE2-485E-9D1E-F60A0CB5DDBA");
    readonly string dir = ActionTestSupport.NewFolder();
    readonly string service;
    readonly Process server;

    public OneNoteActionTests()
    {
      int port = ActionTestSupport.FreePort();
      service = "http://127.0.0.1:" + port;
      string script = Path.Combine(ActionHostTests.ProgramDir, "..", "..", "stubs", "OneNoteServer", "onenote_server.py");
      server = ActionTestSupport.StartServer("/usr/bin/python3", $"\"{script}\" {port} \"{Path.Combine(dir, "pages")}\"", port);
      Environment.SetEnvironmentVariable("ONENOTE_SERVICE_URI", service);
    }

    public void Dispose()
    {
      server.Kill();
      server.WaitForExit();
      Environment.SetEnvironmentVariable("ONENOTE_SERVICE_URI", null);
      Directory.Delete(dir, true);
    }

    /// <summary>Signs in as the sign-in form does: the sign-in page redirects with #access_token=….</summary>
    string SignIn()
    {
      var request = (HttpWebRequest)WebRequest.Create(service + "/oauth20_authorize.srf?client_id=YOUR_CLIENT_ID&response_type=token&redirect_uri=" + service + "/oauth20_desktop.srf");
      request.AllowAutoRedirect = false;
      using (WebResponse response = request.GetResponse())
      {
        return response.Headers["Location"].Split('#')[1].Split('&')[0].Substring("access_token=".Length);
      }
    }

    /// <summary>The host saves an action with the token; ActionExec runs it on a JPEG and a PDF.</summary>
    void Send(string token, string jpeg, string pdf)
    {
      var store = new ActionStore(Directory.GetFiles(Path.Combine(ActionHostTests.ProgramDir, "Resources", "Applications", "Extensions"), "*.adi"), 0) { Location = Path.Combine(dir, "actions") };
      store.Load();
      ActionManager manager = store.GetActionManager(TypeId);
      var action = (IAction)Assembly.LoadFrom(manager.ExtModule).CreateInstance("Mivolix.DocumentCapture.Action.OneNoteActionImpl");
      action.GetType().GetProperty("AccessToken").SetValue(action, token);
      store.Update(TypeId, new[] { action });
      string list = ActionTestSupport.WriteFile(dir, "list.ini", "[file]\ncount=2\n1=" + jpeg + "\n2=" + pdf + "\n");
      new ActionExecImpl(TypeId, manager.ExtModule, Path.Combine(store.Location, action.Id + ".xml")).DoAction(list);
    }

    [Fact]
    public void ActionExecSendsAJpegAndAPdfAsOnePageWithBothParts()
    {
      string jpeg = Path.Combine(dir, "page.jpg");
      using (var bitmap = new Bitmap(40, 30)) bitmap.Save(jpeg, ImageFormat.Jpeg);
      string pdf = ActionTestSupport.WriteFile(dir, "page.pdf", "%PDF-1.4\n%%EOF\n");

      Send(SignIn(), jpeg, pdf);

      string page = Directory.GetDirectories(Path.Combine(dir, "pages")).Single();
      string html = File.ReadAllText(Path.Combine(page, "Presentation"));
      Assert.Contains("<img src=\"name:part1\"", html);
      Assert.Contains("<object data-attachment=\"page.pdf\" data=\"name:part2\"", html);
      Assert.Equal(File.ReadAllBytes(jpeg), File.ReadAllBytes(Path.Combine(page, "part1")));
      Assert.Equal(File.ReadAllBytes(pdf), File.ReadAllBytes(Path.Combine(page, "part2")));
    }

    [Fact]
    public void ARefusedTokenOpensTheSignInAndCancellingItGivesTheUploadsError()
    {
      string file = ActionTestSupport.WriteFile(dir, "page.pdf", "%PDF-1.4\n%%EOF\n");
      Task run = Task.Run(() => Send("wrong", file, file));
      // The token check refuses the token, so the sign-in form opens; the user cancels it.
      Form form = null;
      for (int i = 0; i < 100 && form == null; i++)
      {
        Thread.Sleep(100);
        form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == "AuthenticationForm");
      }
      form.Invoke(new MethodInvoker(() => form.DialogResult = DialogResult.Cancel));

      var e = Assert.IsType<ActionException>(Assert.Throws<AggregateException>(() => run.Wait()).InnerException);
      Assert.Equal("The remote server returned an error: (401) Unauthorized.", e.Message);
      Assert.Empty(Directory.GetDirectories(Path.Combine(dir, "pages")));
    }
  }
}
