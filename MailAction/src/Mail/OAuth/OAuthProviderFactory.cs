using System;

namespace Mivolix.Mail.OAuth
{
    /// <summary>
    /// 認証プロバイダファクトリ
    /// </summary>
    public static class OAuthProviderFactory
    {
        /// <summary>
        /// 認証プロバイダ作成
        /// </summary>
        /// <param name="provider">認証サービス</param>
        /// <param name="usage">用途</param>
        /// <returns>認証プロバイダ</returns>
        /// <exception cref="NotSupportedException">対応しない認証サービス</exception>
        public static IOAuthProvider Create(OAuthProvider provider, OAuthUsage usage)
        {
            // The setting MAIL_OAUTH_PROVIDER_TYPE (environment) can name another provider type
            // to sign in with, such as a local stand-in for the sign-in service.
            var providerType = Environment.GetEnvironmentVariable("MAIL_OAUTH_PROVIDER_TYPE");
            if (!string.IsNullOrEmpty(providerType))
            {
                return (IOAuthProvider)Activator.CreateInstance(Type.GetType(providerType, true), usage);
            }
            // Only the Microsoft service is supported; the usage is passed through, so an
            // unsupported usage throws from the provider constructor.
            switch (provider)
            {
                case OAuthProvider.MicrosoftOffice365:
                    return new MicrosoftOAuthProvider(usage);
                default:
                    // Any other provider value fails fast instead of returning null.
                    throw new NotSupportedException();
            }
        }
    }
}
