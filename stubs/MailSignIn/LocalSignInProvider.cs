// Stands in for the Microsoft sign-in service (MSAL) behind MailAction's IOAuthProvider, for the
// SMTP OAuth2 path against a local server. The account signed in to is the access token that the
// setting MAIL_OAUTH_ACCESS_TOKEN (environment) holds: with no such setting every sign-in fails.
// MailAction uses this provider when its setting MAIL_OAUTH_PROVIDER_TYPE names
// "MailSignIn.LocalSignInProvider, MailSignIn".
using System;
using System.Threading.Tasks;
using Mivolix.Mail.OAuth;

namespace MailSignIn
{
    public class LocalSignInProvider : IOAuthProvider
    {
        private readonly OAuthUsage usage;
        private bool isSignedIn;

        public LocalSignInProvider(OAuthUsage usage)
        {
            this.usage = usage;
        }

        public bool IsSignedIn
        {
            get { return this.isSignedIn; }
        }

        public Task<string> AcquireAccessTokenAsync()
        {
            return Task.FromResult(this.SignIn());
        }

        public Task AttemptSilentSignInAsync()
        {
            this.SignIn();
            return Task.CompletedTask;
        }

        public Task AttemptInteractiveSignInAsync()
        {
            this.SignIn();
            return Task.CompletedTask;
        }

        public Task SignOutAsync()
        {
            this.isSignedIn = false;
            return Task.CompletedTask;
        }

        private string SignIn()
        {
            var token = Environment.GetEnvironmentVariable("MAIL_OAUTH_ACCESS_TOKEN");
            this.isSignedIn = !string.IsNullOrEmpty(token);
            if (!this.isSignedIn)
            {
                throw new InvalidOperationException("No account is signed in for " + this.usage + ".");
            }
            return token;
        }
    }
}
