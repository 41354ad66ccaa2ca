using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Serialization;
using Mivolix.Action;
using Mivolix.Mail;
using Xunit;

namespace DocumentCapture.Tests
{
  /// <summary>
  /// The mail action against a real SMTP server (python3-aiosmtpd) on 127.0.0.1.
  /// </summary>
  public class MailActionTests : IDisposable
  {
    class TestFile : IFileInfo
    {
      public TestFile(string fileName) { FileName = fileName; }
      public string FileName { get; }
      public object GetProperty(string name) { return null; }
    }

    readonly string dir = Path.Combine(Path.GetTempPath(), "mailtest-" + Guid.NewGuid().ToString("N"));
    readonly Process server;
    readonly int port;
    readonly string accountBackup;

    public MailActionTests()
    {
      Directory.CreateDirectory(dir);
      var l = new TcpListener(IPAddress.Loopback, 0);
      l.Start();
      port = ((IPEndPoint)l.LocalEndpoint).Port;
      l.Stop();
      server = Process.Start(new ProcessStartInfo("/usr/bin/python3",
        $"-m aiosmtpd -n -l 127.0.0.1:{port} -c aiosmtpd.handlers.Mailbox {Path.Combine(dir, "maildir")}") { UseShellExecute = false });
      for (int i = 0; i < 100; i++)
      {
        try { using (new TcpClient("127.0.0.1", port)) break; } catch (SocketException) { Thread.Sleep(100); }
      }
      // The action reads its SMTP account from the user's account file.
      if (File.Exists(MailEnvironment.AccountFile)) { accountBackup = File.ReadAllText(MailEnvironment.AccountFile); }
      var account = new MailAccountSetting { Mode = MailMode.SMTP, SmtpServer = "127.0.0.1", SmtpPort = port, FromAddress = "scanner@example.com", SmtpAuthMethod = SmtpAuthMethod.BASIC };
      using (var sw = new StreamWriter(MailEnvironment.AccountFile)) { new XmlSerializer(typeof(MailAccountSetting)).Serialize(sw, account); }
    }

    public void Dispose()
    {
      try { server.Kill(); } catch (InvalidOperationException) { }
      if (accountBackup != null) File.WriteAllText(MailEnvironment.AccountFile, accountBackup); else File.Delete(MailEnvironment.AccountFile);
      Directory.Delete(dir, true);
    }

    IAction CreateAction(int maxKiB, params string[] files)
    {
      var saved = new MailActionImpl { Name = "Mail", Subject = "Scanned documents", Body = "Two pages", MaxTotalFileSize = maxKiB };
      saved.AddRecipient(new ContactInfo { Name = "Office", MailAddress = "office@example.com" });
      var settings = Path.Combine(dir, "action.xml");
      saved.Save(settings);
      // As the host loads plug-ins: the module's Mivolix.Action.ActionFactory by name.
      var factory = (IActionFactory)saved.GetType().Assembly.CreateInstance("Mivolix.Action.ActionFactory");
      var action = factory.Create(saved.TypeId, settings);
      foreach (var f in files) action.AddFile(new TestFile(f));
      return action;
    }

    string WriteFile(string name, int size, byte seed)
    {
      var path = Path.Combine(dir, name);
      File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)(i * seed)).ToArray());
      return path;
    }

    string[] Received()
    {
      var box = Path.Combine(dir, "maildir", "new");
      return Directory.Exists(box) ? Directory.GetFiles(box) : new string[0];
    }

    [Fact]
    public void DoAction_SendsOneMailWithBothAttachments()
    {
      var a = WriteFile("page1.pdf", 3000, 7);
      var b = WriteFile("page2.jpg", 5000, 13);
      CreateAction(5000, a, b).DoAction();

      for (int i = 0; i < 50 && Received().Length == 0; i++) Thread.Sleep(100);
      var mail = Assert.Single(Received());
      var message = MimeKit.MimeMessage.Load(mail);
      Assert.Equal("Scanned documents", message.Subject);
      Assert.Equal("office@example.com", message.To.Mailboxes.Single().Address);
      // (Mono's SmtpClient names each attachment after its Attachment.Name, so only the contents
      // are compared.)
      var parts = message.Attachments.OfType<MimeKit.MimePart>().ToArray();
      Assert.Equal(2, parts.Length);
      foreach (var (part, file) in parts.Zip(new[] { a, b }, (p, f) => (p, f)))
      {
        using (var ms = new MemoryStream())
        {
          part.Content.DecodeTo(ms);
          Assert.Equal(File.ReadAllBytes(file), ms.ToArray());
        }
      }
    }

    [Fact]
    public void DoAction_OverSizeLimit_DeclinedPromptSendsNothing()
    {
      var a = WriteFile("big.pdf", 3000, 7);
      var action = CreateAction(1, a);
      // The prompt asks whether to send anyway; closing it without Yes must stop the action.
      var timer = new System.Windows.Forms.Timer { Interval = 200 };
      timer.Tick += (s, e) =>
      {
        foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToArray())
          if (form.Modal) form.Close();
      };
      timer.Start();
      try
      {
        Assert.Throws<ActionException>(() => action.DoAction());
      }
      finally { timer.Dispose(); }
      Thread.Sleep(500);
      Assert.Empty(Received());
    }
  }
}
