namespace Mivolix.Mail
{
  using System;
  using System.Net;
  using System.Net.Mail;
  using System.Collections.Generic;
  using System.Text;
  using System.Threading.Tasks;
  using System.IO;

  /// <summary>
  /// General SMTP mail-sending support.
  /// </summary>
  class SmtpBasicMailAction : MailActionBase
  {
    public SmtpBasicMailAction() : base()
    {
      // Plain SMTP port by default; callers using SSL or submission ports must set Port
      // themselves.
      this.Port = 25;
    }

    private bool _useSSL;
    public bool UseSSL
    {
      set => _useSSL = value;
      get => _useSSL;
    }

    private string _serverAddress;
    public string ServerAddress
    {
      set => _serverAddress = value;
      get => _serverAddress;
    }

    private string _userName;
    public string UserName
    {
      set => _userName = value;
      get => _userName;
    }

    private string _password;
    public string Password
    {
      set => _password = value;
      get => _password;
    }

    private int _port;
    public int Port
    {
      set => _port = value;
      get => _port;
    }

    /// <summary>
    /// Returns an Encoding object to use for subject and body.
    /// Otherwise, the mail body would be broken on some environments.
    /// </summary>
    /// <returns></returns>
    private Encoding GetEncoding()
    {
      // Priority to language which uses 3 character code such as FRA 
      string lang2 = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName; // eg. JP, FR
      // The two-letter name is checked first; the three-letter Windows name is only a fallback for
      // cultures it does not match.
      if( String.Compare( lang2, "ja", StringComparison.OrdinalIgnoreCase ) == 0 )
      {
        return System.Text.Encoding.GetEncoding( AppSpec.JIS_ENCODING_NAME );
      }
      if( String.Compare( lang2, "zh", StringComparison.OrdinalIgnoreCase ) == 0 )
      {
        return System.Text.Encoding.GetEncoding( "gb2312" );
      }
      if( String.Compare( lang2, "ko", StringComparison.OrdinalIgnoreCase ) == 0 )
      {
        return System.Text.Encoding.GetEncoding( "ks_c_5601-1987" );
      }

      string lang3 = System.Globalization.CultureInfo.CurrentUICulture.ThreeLetterWindowsLanguageName; // eg. JPN, FRA.
      if( String.Compare( lang3, "JPN", StringComparison.OrdinalIgnoreCase ) == 0 )
      {
        return System.Text.Encoding.GetEncoding( AppSpec.JIS_ENCODING_NAME );
      }
      if( String.Compare( lang3, "CHS", StringComparison.OrdinalIgnoreCase ) == 0 )
      {
        return System.Text.Encoding.GetEncoding( "gb2312" );
      }
      // Null means no special character set: the subject and body are left as plain text and
      // attachment names fall back to UTF-8.
      return null;
    }

    /// <summary>
    /// Returns the encoded string for input to MailMessage.
    /// </summary>
    /// <param name="src">Not encoded string</param>
    /// <param name="encoding"></param>
    /// <returns>Encoded string</returns>
    private string Base64EncodeInvariant( string src, Encoding encoding)
    {
      // Builds an RFC 2047 encoded word, e.g. "a" in UTF-8 gives "=?utf-8?B?YQ==?=".
      string base64 = Convert.ToBase64String( encoding.GetBytes( src ) );	
	  return string.Format(System.Globalization.CultureInfo.InvariantCulture, "=?{0}?B?{1}?=", encoding.BodyName, base64);
    }

    /// <summary>
    /// Sends a SMTP mail.
    /// </summary>
    public override void Send()
    {
      SmtpClient client = new SmtpClient( this.ServerAddress, this.Port );

      // Set credentials.
      if( !String.IsNullOrEmpty( this.UserName ) && !String.IsNullOrEmpty( this.Password ) )
      {
        client.Credentials = new NetworkCredential( this.UserName, this.Password );
      }

      Encoding encoding = this.GetEncoding();

      // Set to use SSL.
      client.EnableSsl = this.UseSSL;

      // Compose the mail message.
      using( MailMessage message = new MailMessage() )
      {
        message.Subject = this.Subject;
        // The subject is set before the check so it is always assigned; only the character set
        // depends on the language.
        if( encoding != null )
        {
          message.Subject = this.Subject;
          message.SubjectEncoding = encoding;
        }

        message.From = new MailAddress( this.Sender );

        // TO
        foreach( string receiver in this.ToAddresses )
        {
          message.To.Add( new MailAddress( receiver ) );
        }

        // Body
        if( encoding != null )
        {
          // With a special character set the body goes into an alternate view in that set instead
          // of Body.
          this.setAlternateViewBody( encoding, message );
        }
        else
        {
          message.Body = this.Body;
        }

        // Attachment
        List<FileStream> files = new List<FileStream>();
        // Streams opened so far are tracked so they are closed even if a later file fails to open
        // or the send throws.
        try
        {
          foreach( string attachment in this.Attachments )
          {
            FileStream fileStream = new FileStream( attachment, FileMode.Open, FileAccess.Read ); // Do not forget to close
            files.Add( fileStream );
            Attachment attachs = new Attachment( fileStream, Path.GetFileName( attachment ), "application/" + AppSpec.CONTENT_TYPE_OCTET_STREAM );
            // Encoded by hand so non-ASCII file names arrive readable; with no language set UTF-8
            // is used.
            attachs.ContentDisposition.FileName = Base64Encode( Path.GetFileName( attachment ), encoding ); // Avoid garbled text problem.
            message.Attachments.Add( attachs );
          }

          // Send the mail.
          client.Send( message );
        }
        finally
        {
          foreach( FileStream fs in files )
          {
            fs.Close();
          }
        }
      }
    }

    private static string Base64Encode(string src, Encoding encoding)
    {
		// A null character set means the language had no special one, so UTF-8 keeps any file name
		// readable.
		if (encoding == null)
		{
			encoding = Encoding.UTF8;
		}
		string base64 = Convert.ToBase64String(encoding.GetBytes(src));	
		base64 = string.Format("=?{0}?B?{1}?=", encoding.BodyName, base64);
		return base64;
    }

	/// <summary>
	/// Sets the body using AlternateView if text has multi-byte characters.
	/// About AlternateView, see also article uid: 1-8096.
	/// </summary>
	/// <param name="encoding"></param>
	/// <param name="message"></param>
    private void setAlternateViewBody(Encoding   encoding, MailMessage message)
    {
      // Remove the last line break cord.
      string tempBody      = this.Body;
      // The leading "\r" and the later Substring(1) cancel out, so only "\r\n" pairs are turned
      // into "\r"; e.g. "a\r\nb" becomes "a\rb".
      tempBody             = "\r" + tempBody;
      tempBody             = tempBody.Replace("\r\n", "\r");
      tempBody             = tempBody.Substring(1);

      AlternateView body   = AlternateView.CreateAlternateViewFromString(tempBody, encoding, System.Net.Mime.MediaTypeNames.Text.Plain) ;
      // Seven-bit transfer encoding is set explicitly, so the text is not re-encoded as base64 or
      // quoted-printable.
      body.TransferEncoding = System.Net.Mime.TransferEncoding.SevenBit;
      message.AlternateViews.Add( body );
    }
  }

  /// <summary>
  /// General SMTP mail-sending support.
  /// </summary>
  class SmtpOAuthMailAction : MailActionBase
  {
    string m_serverAddress;
    int    m_port;
    bool   m_useSSL;
    Mivolix.Mail.OAuth.OAuthProvider m_oauthProvider;

    public SmtpOAuthMailAction() : base()
    {
    }

    public string ServerAddress
    {
      set => m_serverAddress = value;
      get => m_serverAddress;
    }

    public int Port
    {
      set => m_port = value;
      get => m_port;
    }

    public bool UseSSL
    {
      set => m_useSSL = value;
      get => m_useSSL;
    }

    public OAuth.OAuthProvider OAuthProvider
    {
      set => m_oauthProvider = value;
      get => m_oauthProvider;
    }

    /// <summary>
    /// Sends a SMTP mail.
    /// </summary>
    public override async Task SendAsync()
    {
      // The same language-based character set as the basic action is used for subject, body and
      // attachment names.
      Encoding encoding = this.GetEncoding();

      // Compose the mail message.
      using var message = new MailMessage();
      
      message.Subject = this.Subject;
      if (encoding != null)
      {
        message.Subject = this.Subject;
        message.SubjectEncoding = encoding;
      }

      message.From = new MailAddress(this.Sender);

      // TO
      foreach (string receiver in this.ToAddresses)
      {
        message.To.Add(new MailAddress(receiver));
      }

      // Body
      if (encoding != null)
      {
        this.setAlternateViewBody(encoding, message);
      }
      else
      {
        message.Body = this.Body;
      }

      // Attachment
      var files = new List<FileStream>();
      try
      {
        foreach (string attachment in this.Attachments)
        {
          // Every opened stream is added to the list at once, so the finally block closes it
          // whatever fails later.
          FileStream fileStream = new FileStream(attachment, FileMode.Open, FileAccess.Read); // Do not forget to close
          files.Add(fileStream);
          Attachment attachs = new Attachment(fileStream, Path.GetFileName(attachment), "application/" + AppSpec.CONTENT_TYPE_OCTET_STREAM);
          attachs.ContentDisposition.FileName = Base64Encode(Path.GetFileName(attachment), encoding); // Avoid garbled text problem.
          message.Attachments.Add(attachs);
        }

        // MailKit is used here because the System.Net client cannot authenticate with an OAuth2
        // token.
        using var smtp = new MailKit.Net.Smtp.SmtpClient();
        // The token is fetched only after the message is built and may show an interactive sign-in
        // if the silent one fails.
        var accessToken = await OAuth.OAuthService.AcquireAccessTokenAsync( 
            m_oauthProvider, OAuth.OAuthUsage.SMTPSend );
        // The Sender address doubles as the OAuth2 user name, so it must match the account the
        // token was issued for.
        var oauth2 = new MailKit.Security.SaslMechanismOAuth2(this.Sender, accessToken);
        // UseSSL selects STARTTLS on a plain connection, not an SSL connection from the start.
        await smtp.ConnectAsync(this.ServerAddress, this.Port,
            this.UseSSL ? MailKit.Security.SecureSocketOptions.StartTls : MailKit.Security.SecureSocketOptions.None);
        await smtp.AuthenticateAsync(oauth2);
        // The System.Net message is converted to a MimeKit message because MailKit sends only
        // MimeKit messages.
        await smtp.SendAsync(MimeKit.MimeMessage.CreateFromMailMessage(message));
        // Passing true sends QUIT before the connection is closed.
        await smtp.DisconnectAsync(true);
      }
      finally
      {
        foreach (FileStream fs in files)
        {
          fs.Close();
        }
      }
    }

    /// <summary>
    /// Same encoded-word form as the basic action: "=?charset?B?base64?=".
    /// </summary>
    private static string Base64Encode(string src, Encoding encoding)
    {
      if (encoding == null)
      {
        encoding = Encoding.UTF8;
      }
      string base64 = Convert.ToBase64String(encoding.GetBytes(src));
      base64 = string.Format("=?{0}?B?{1}?=", encoding.BodyName, base64);
      return base64;
    }

    /// <summary>
    /// Sets the body using AlternateView if text has multi-byte characters.
    /// About AlternateView, see also article uid: 1-8096.
    /// </summary>
    /// <param name="encoding"></param>
    /// <param name="message"></param>
    private void setAlternateViewBody(Encoding encoding, MailMessage message)
    {
      // Remove the last line break cord.
      string tempBody = this.Body;
      // Only "\r\n" pairs become "\r"; the added "\r" is removed again by Substring(1).
      tempBody = "\r" + tempBody;
      tempBody = tempBody.Replace("\r\n", "\r");
      tempBody = tempBody.Substring(1);

      AlternateView body = AlternateView.CreateAlternateViewFromString(tempBody, encoding, System.Net.Mime.MediaTypeNames.Text.Plain);
      body.TransferEncoding = System.Net.Mime.TransferEncoding.SevenBit;
      message.AlternateViews.Add(body);
    }

    /// <summary>
    /// Returns an Encoding object to use for subject and body.
    /// Otherwise, the mail body would be broken on some environments.
    /// </summary>
    /// <returns></returns>
    private Encoding GetEncoding()
    {
      // Priority to language which uses 3 character code such as FRA 
      string lang2 = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName; // eg. JP, FR
      if (String.Compare(lang2, "ja", StringComparison.OrdinalIgnoreCase) == 0)
      {
        return System.Text.Encoding.GetEncoding(AppSpec.JIS_ENCODING_NAME);
      }
      if (String.Compare(lang2, "zh", StringComparison.OrdinalIgnoreCase) == 0)
      {
        return System.Text.Encoding.GetEncoding("gb2312");
      }
      if (String.Compare(lang2, "ko", StringComparison.OrdinalIgnoreCase) == 0)
      {
        return System.Text.Encoding.GetEncoding("ks_c_5601-1987");
      }

      string lang3 = System.Globalization.CultureInfo.CurrentUICulture.ThreeLetterWindowsLanguageName; // eg. JPN, FRA.
      if (String.Compare(lang3, "JPN", StringComparison.OrdinalIgnoreCase) == 0)
      {
        return System.Text.Encoding.GetEncoding(AppSpec.JIS_ENCODING_NAME);
      }
      if (String.Compare(lang3, "CHS", StringComparison.OrdinalIgnoreCase) == 0)
      {
        return System.Text.Encoding.GetEncoding("gb2312");
      }

      return null;
    }

  }
}
