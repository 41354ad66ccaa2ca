/*
 * Routes OAuth calls for each provider and usage pair to one IOAuthProvider that is created on
 * first use and cached in a static dictionary. Lookup and creation happen under a lock, so
 * concurrent first calls share the same instance. Every public async method except IsSignedIn goes
 * through GetInstance and passes its call on unchanged. IsSignedIn only reads the cache, so it
 * reports false for a pair until another method has created that pair's instance. Nothing in this
 * class removes cached instances, so their sign-in state lasts for the life of the process.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace Mivolix.Mail.OAuth
{
    public static class OAuthService
    {
        static Dictionary<(OAuthProvider, OAuthUsage), IOAuthProvider> m_instances = new();
        static object m_lock = new object();
        static IOAuthProvider GetInstance(OAuthProvider provider, OAuthUsage usage)
        {
            (OAuthProvider, OAuthUsage) key = (provider, usage);

            lock ( m_lock )
            {
                if ( !m_instances.TryGetValue(key, out var instance) )
                {
                    // The factory runs inside the lock, so it is called at most once per pair; if
                    // it throws, nothing is cached and the next call tries again.
                    instance = OAuthProviderFactory.Create(provider, usage);
                    m_instances[key] = instance ;
                }
                return instance ;
            }
        }

        /// <summary>
        /// Attempts to acquire access token, performing interactive sign-in if necessary.
        /// </summary>
        /// <param name="provider">Identifies the OAUth provider</param>
        /// <param name="usage">Defines which provider application should be used.</param>
        /// <returns>The acquired access token, or null if unable to acquire.</returns>
        public static async Task<string> AcquireAccessTokenAsync(OAuthProvider provider, OAuthUsage usage)
        {
            return await GetInstance(provider, usage).AcquireAccessTokenAsync();
        }

        public static async Task AttemptSilentSignInAsync(OAuthProvider provider, OAuthUsage usage)
        {
            await GetInstance(provider, usage).AttemptSilentSignInAsync();
        }

        public static async Task AttemptInteractiveSignInAsync(OAuthProvider provider, OAuthUsage usage)
        {
            await GetInstance(provider, usage).AttemptInteractiveSignInAsync();
        }

        public static async Task SignOutAsync(OAuthProvider provider, OAuthUsage usage)
        {
            await GetInstance(provider, usage).SignOutAsync();
        }

        public static bool IsSignedIn(OAuthProvider provider, OAuthUsage usage)
        {
            if ( m_instances.TryGetValue((provider, usage), out var instance) )
            { 
                return instance.IsSignedIn;
            } 
            return false ;
        }
    }
}
