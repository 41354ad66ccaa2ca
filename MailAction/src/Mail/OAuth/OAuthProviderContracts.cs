using System.Threading.Tasks;

namespace Mivolix.Mail.OAuth
{
  public interface IOAuthProviderSettings
  {
    /// <summary>
    /// Each usage may map to its own provider application settings.
    /// </summary>
    OAuthProviderSettings GetOAuthProviderSettings( OAuthUsage usage );
  }

  public enum OAuthProvider
  {
    /// <summary>
    /// OAuthService keeps one cached instance per provider and usage pair; the factory makes
    /// providers for MicrosoftOffice365 only.
    /// </summary>
    None,
    Google,
    MicrosoftOffice365
  }

  public enum OAuthUsage
  {
    SMTPSend 
  }

  public interface IOAuthProvider
  {
    Task<string> AcquireAccessTokenAsync();
    Task AttemptSilentSignInAsync();
    Task AttemptInteractiveSignInAsync();

    /// <summary>
    /// Reflects only this instance's state; OAuthService reports false for pairs it has never
    /// created.
    /// </summary>
    bool IsSignedIn { get; }
    Task SignOutAsync();
  }
}
