/*
 * Holds the scopes and the token cache file path for one usage. Both are checked for null when
 * constructed and are then exposed read-only.
 */
using System;

namespace Mivolix.Mail.OAuth
{
    /// <summary>
    /// 認証設定情報
    /// </summary>
    public class OAuthProviderSettings
    {
        /// <summary>
        /// 認証スコープリスト
        /// </summary>
        private readonly string[] scopes;
        /// <summary>
        /// トークンキャッシュパス
        /// </summary>
        private readonly string tokenCachePath;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="scopes">認証スコープリスト</param>
        /// <param name="tokenCachePath">トークンキャッシュパス</param>
        /// <exception cref="ArgumentNullException">何れかの引数がnull</exception>
        public OAuthProviderSettings(string[] scopes, string tokenCachePath)
        {
            // Only null is rejected; an empty array or an empty path is stored as given.
            this.scopes = scopes ?? throw new ArgumentNullException(nameof(scopes));
            this.tokenCachePath = tokenCachePath ?? throw new ArgumentNullException(nameof(tokenCachePath));
        }

        /// <summary>
        /// 認証スコープリストのゲッター
        /// </summary>
        public string[] Scopes
        {
            get
            {
                // The stored array itself is returned, so a caller that changes its elements
                // changes the scopes the provider requests.
                return this.scopes;
            }
        }

        /// <summary>
        /// トークンキャッシュパスのゲッター
        /// </summary>
        public string TokenCachePath
        {
            get
            {
                return this.tokenCachePath;
            }
        }
    }
}
