namespace Mivolix.Mail {
  /// <summary>
  /// Mail access method.
  /// </summary>
  public enum MailMode {
    /// <summary>
    /// Values are fixed by number and may be stored in settings, so do not renumber them.
    /// </summary>
    SMTP			= 0,
    EXTENDED_MAPI	= 1,
    MAPI			= 2
  }

  public enum SmtpAuthMethod {
    /// <summary>
    /// BASIC selects the user name and password action; OAUTH2 selects the token action.
    /// </summary>
    BASIC		= 0,
    OAUTH2		= 1
  }
}
