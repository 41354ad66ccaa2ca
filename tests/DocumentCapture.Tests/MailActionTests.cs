using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
    readonly string dir = ActionTestSupport.NewFolder();
    readonly Process server;
    readonly int port;
    readonly string accountBackup;

    public MailActionTests()
    {
      port = ActionTestSupport.FreePort();
      server = ActionTestSupport.StartServer("/usr/bin/python3", $"-m aiosmtpd -n -l 127.0.0.1:{port} -c aiosmtpd.handlers.Mailbox {Path.Combine(dir, "maildir")}", port);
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
      foreach (var f in files) action.AddFile(new TestFileInfo(f));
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
      var parts = message.Attachments.OfType<MimeKit.MimePart>().ToArray();
      Assert.Equal(2, parts.Length);
      foreach (var (part, file) in parts.Zip(new[] { a, b }, (p, f) => (p, f)))
      {
        Assert.Equal(Path.GetFileName(file), part.ContentType.Name);
        using (var ms = new MemoryStream())
        {
          part.Content.DecodeTo(ms);
          Assert.Equal(File.ReadAllBytes(file), ms.ToArray());
        }
      }
    }

    [Fact]
    public void DoAction_OAuth2_SignsInAndAuthenticatesWithTheToken()
    {
      // The sign-in stand-in (stubs/MailSignIn) takes the place of the Microsoft sign-in.
      var oauthPort = ActionTestSupport.FreePort();
      var root = Path.GetDirectoryName(typeof(MailActionTests).Assembly.Location);
      while (!File.Exists(Path.Combine(root, "DocumentCapture.sln"))) root = Path.GetDirectoryName(root);
      var oauthServer = ActionTestSupport.StartServer("/usr/bin/python3", $"\"{Path.Combine(root, "stubs", "SmtpXOAuth2", "smtp_xoauth2.py")}\" {oauthPort} \"{Path.Combine(dir, "oauthmail")}\" scanner@example.com token-1", oauthPort);
      Environment.SetEnvironmentVariable("MAIL_OAUTH_PROVIDER_TYPE", "MailSignIn.LocalSignInProvider, MailSignIn");
      Environment.SetEnvironmentVariable("MAIL_OAUTH_ACCESS_TOKEN", "token-1");
      try
      {
        var account = new MailAccountSetting { Mode = MailMode.SMTP, SmtpServer = "127.0.0.1", SmtpPort = oauthPort, FromAddress = "scanner@example.com", SmtpAuthMethod = SmtpAuthMethod.OAUTH2, OAuthProvider = Mivolix.Mail.OAuth.OAuthProvider.MicrosoftOffice365 };
        using (var sw = new StreamWriter(MailEnvironment.AccountFile)) { new XmlSerializer(typeof(MailAccountSetting)).Serialize(sw, account); }
        CreateAction(5000, WriteFile("page1.pdf", 3000, 7)).DoAction();

        var box = Path.Combine(dir, "oauthmail", "new");
        for (int i = 0; i < 50 && !(Directory.Exists(box) && Directory.GetFiles(box).Length > 0); i++) Thread.Sleep(100);
        Assert.Equal("Scanned documents", MimeKit.MimeMessage.Load(Assert.Single(Directory.GetFiles(box))).Subject);
      }
      finally
      {
        Environment.SetEnvironmentVariable("MAIL_OAUTH_PROVIDER_TYPE", null);
        Environment.SetEnvironmentVariable("MAIL_OAUTH_ACCESS_TOKEN", null);
        try { oauthServer.Kill(); } catch (InvalidOperationException) { }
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
