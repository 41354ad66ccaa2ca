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
    /// The only provider so far; OAuthService keeps one cached instance per provider and usage
    /// pair.
    /// </summary>
    MICROSOFT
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
