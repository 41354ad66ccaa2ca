/*
 * Gets Microsoft sign-in access tokens through an MSAL public client application whose user token
 * cache is kept in a file chosen per usage. The constructor picks the settings for the usage,
 * builds the client and registers the file cache, so accounts from earlier runs are visible before
 * any token call. Token and sign-in methods try a silent call with the first cached account where
 * they use one, or open the system browser. A failed attempt that is not retried removes all
 * accounts, deletes the cache file, clears the signed-in flag and rethrows the original exception.
 * The flag is the only state these methods update.
 */
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensions.Msal;
using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace Mivolix.Mail.OAuth
{
    /// <summary>
    /// Microsoft用認証プロバイダ
    /// </summary>
    public class MicrosoftOAuthProvider : IOAuthProvider, IOAuthProviderSettings
    {
        /// <summary>
        /// 用途
        /// </summary>
        private readonly OAuthUsage usage;
        /// <summary>
        /// 設定情報
        /// </summary>
        private readonly OAuthProviderSettings settings;
        /// <summary>
        /// 認証
        /// </summary>
        private readonly IPublicClientApplication application;
        /// <summary>
        /// サインインフラグ
        /// </summary>
        private bool isSignedIn;

        /// <summary>
        /// アプリケーションID
        /// </summary>
        private readonly string clientId = "00000000-0000-0000-0000-000000000000";
        /// <summary>
        /// 認証共通URI
        /// </summary>
        private readonly string tenant = "common";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="usage">用途</param>
        public MicrosoftOAuthProvider(OAuthUsage usage)
        {
            this.usage = usage;
            // Settings must be set before RegisterTokenCache runs, because that method reads
            // TokenCachePath. An unsupported usage throws here, so no provider is created.
            this.settings = this.GetOAuthProviderSettings(this.usage);
            // The authority is the public Azure cloud with the "common" tenant. The localhost
            // redirect is where the system browser returns during interactive calls.
            this.application = PublicClientApplicationBuilder.Create(this.clientId)
                                                    .WithAuthority(AzureCloudInstance.AzurePublic, this.tenant, true)
                                                    .WithRedirectUri("http://localhost")
                                                    .Build();
            // This runs after Build because it attaches to application.UserTokenCache. Once
            // attached, GetAccountsAsync can return accounts cached by an earlier process.
            this.RegisterTokenCache();
        }

        /// <summary>
        /// サインインフラグのゲッター
        /// </summary>
        public bool IsSignedIn
        {
            get
            {
                // The flag starts false and holds the outcome of the last sign-in or sign-out
                // call, not whether a cached token is still valid.
                return this.isSignedIn;
            }
        }

        /// <summary>
        /// セッターのカプセル化メソッド
        /// </summary>
        /// <param name="value">オン／オフ</param>
        private void SetSignedIn(bool value)
        {
            this.isSignedIn = value;
        }

        /// <summary>
        /// 認証設定情報取得
        /// </summary>
        /// <param name="usage">用途</param>
        /// <returns>認証設定情報</returns>
        /// <exception cref="NotSupportedException">不明な用途</exception>
        public OAuthProviderSettings GetOAuthProviderSettings(OAuthUsage usage)
        {
            switch (usage)
            {
                case OAuthUsage.SMTPSend:
                    // The SMTP usage asks for the SMTP send scope on outlook.office.com; the cache file
                    // sits under the roaming application data folder, one file per usage.
                    return new OAuthProviderSettings(new[] { "https://outlook.office.com/SMTP.Send" },
                                                     System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                                                            @"TokenCache\Microsoft\smtp.cache"));
                default:
                    // Any usage other than SMTPSend has no settings, so construction of the provider
                    // fails.
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// アクセストークン取得
        /// </summary>
        /// <returns>アクセストークン</returns>
        public async Task<string> AcquireAccessTokenAsync()
        {
            // Each path below either overwrites this with a token or rethrows.
            var accessToken = "";
            var accounts = await this.application.GetAccountsAsync();
            // Only the first cached account is tried. Any further accounts are ignored here but
            // are still removed on failure.
            var account = accounts.FirstOrDefault();
            if (account != null)
            {
                try
                {
                    // The silent call uses the cached token or refresh token and shows no UI.
                    var authResult = await this.application.AcquireTokenSilent(this.settings.Scopes, account).ExecuteAsync();
                    accessToken = authResult.AccessToken;
                    this.SetSignedIn(true);
                }
                catch
                {
                    // Any exception from the silent call, of any type, falls through to a browser
                    // prompt instead of being reported.
                    try
                    {
                        // WithUseEmbeddedWebView(false) uses the system browser, which comes back
                        // through the localhost redirect.
                        var authResult = await this.application.AcquireTokenInteractive(this.settings.Scopes)
                                                      .WithUseEmbeddedWebView(false)
                                                      .ExecuteAsync();

                        this.SetSignedIn(true);
                        accessToken = authResult.AccessToken;
                    }
                    catch (Exception e)
                    {
                        Exception capture;
                        capture = e;
                        // Accounts and the cache file are cleared first, so the next call finds no
                        // account and goes straight to the interactive branch.
                        await this.RemoveAccountsAsync();
                        this.SetSignedIn(false);
                        if (capture != null)
                        {
                            // Rethrowing through ExceptionDispatchInfo keeps the original
                            // exception's stack trace instead of starting a new one here.
                            ExceptionDispatchInfo.Capture(capture).Throw();
                        }
                        capture = null;
                    }
                }
            }
            else
            {
                // With no cached account there is nothing to try silently, so the user is prompted
                // at once.
                try
                {
                    var authResult = await this.application.AcquireTokenInteractive(this.settings.Scopes)
                                                      .WithUseEmbeddedWebView(false)
                                                      .ExecuteAsync();
                    this.SetSignedIn(true);
                    accessToken = authResult.AccessToken;
                }
                catch (Exception e)
                {
                    Exception capture;
                    capture = e;
                    await this.RemoveAccountsAsync();
                    this.SetSignedIn(false);
                    if (capture != null)
                    {
                        ExceptionDispatchInfo.Capture(capture).Throw();
                    }
                    capture = null;
                }
            }
            return accessToken;
        }

        /// <summary>
        /// サイレントサインイン
        /// </summary>
        /// <returns>なし</returns>
        public async Task AttemptSilentSignInAsync()
        {
            // With no cached account this returns without changing the signed-in flag.
            var accounts = await this.application.GetAccountsAsync();
            var account = accounts.FirstOrDefault();
            if (account != null)
            {
                try
                {
                    // Unlike AcquireAccessTokenAsync, a failure here is not retried interactively;
                    // it clears the cache and rethrows. The token itself is not kept, only the
                    // flag is set.
                    var authResult = await this.application.AcquireTokenSilent(this.settings.Scopes, account).ExecuteAsync();
                    this.SetSignedIn(true);
                }
                catch (Exception e)
                {
                    Exception capture;
                    capture = e;
                    await this.RemoveAccountsAsync();
                    this.SetSignedIn(false);
                    if (capture != null)
                    {
                        ExceptionDispatchInfo.Capture(capture).Throw();
                    }
                    capture = null;
                }
            }
        }

        /// <summary>
        /// 通常サインイン
        /// </summary>
        /// <returns>なし</returns>
        public async Task AttemptInteractiveSignInAsync()
        {
            try
            {
                // This prompts even when a cached account exists. On success the account lands in
                // the registered file cache, so later silent calls can find it.
                var authResult = await this.application.AcquireTokenInteractive(this.settings.Scopes)
                                              .WithUseEmbeddedWebView(false)
                                              .ExecuteAsync();
                this.SetSignedIn(true);
            }
            catch (Exception e)
            {
                Exception capture;
                capture = e;
                await this.RemoveAccountsAsync();
                this.SetSignedIn(false);
                if (capture != null)
                {
                    ExceptionDispatchInfo.Capture(capture)
                                         .Throw();
                }
                capture = null;
            }
        }

        /// <summary>
        /// サインアウト
        /// </summary>
        /// <returns>なし</returns>
        public async Task SignOutAsync()
        {
            // Errors from removing accounts are swallowed inside RemoveAccountsAsync, but a
            // failure to delete the file would propagate before the flag is cleared.
            await this.RemoveAccountsAsync();
            this.SetSignedIn(value: false);
        }

        /// <summary>
        /// キャッシュ登録
        /// </summary>
        private void RegisterTokenCache()
        {
            var tokenCachePath = this.settings.TokenCachePath;
            // The folder is created first so the cache helper has an existing directory for the
            // cache file.
            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(tokenCachePath)))
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(tokenCachePath));
            }

            // The cache name is the file name and the directory is the folder of TokenCachePath.
            // The .Result call blocks the constructor until the helper is created.
            MsalCacheHelper.CreateAsync(new StorageCreationPropertiesBuilder(System.IO.Path.GetFileName(tokenCachePath),
                                                                                 System.IO.Path.GetDirectoryName(tokenCachePath))
                                           .Build()).Result.RegisterCache(this.application.UserTokenCache);
        }

        /// <summary>
        /// キャッシュクリア
        /// </summary>
        /// <returns>なし</returns>
        private async Task RemoveAccountsAsync()
        {
            // Failures while listing or removing accounts are swallowed so that the file deletion
            // below still runs.
            try
            {
                var accounts = await this.application.GetAccountsAsync();

                if (accounts != null)
                {
                    foreach (var account in accounts)
                    {
                        await this.application.RemoveAsync(account);
                    }
                }
            }
            catch
            {
            }

            // The file is deleted outright even when removing accounts failed above. The next
            // GetAccountsAsync then finds nothing on disk.
            if (System.IO.File.Exists(this.settings.TokenCachePath))
            {
                System.IO.File.Delete(this.settings.TokenCachePath);
            }
        }
    }
}
