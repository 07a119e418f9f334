/*
 * Stores the MSAL token cache in a file encrypted with Windows DPAPI for the current user, so a
 * sign-in can be reused across runs. EnableSerialization must be called first: it makes sure the
 * cache folder exists, then registers the two callbacks. The before-access callback loads the file
 * into the cache, and the after-access callback writes the cache back. FileLock makes reads and
 * writes of the file take turns within this process.
 */
using System.IO;
using System.Security.Cryptography;
using Microsoft.Identity.Client;
using System;

namespace IXVEVO.Server.MIK.SDKCore.Helper.Azure
{
    /// <summary>
    /// Cache helper for the login session of the azure user
    /// </summary>
    /// <see cref="https://docs.microsoft.com/en-us/azure/active-directory/develop/msal-net-token-cache-serialization"/> 
    class TokenCacheHelper
    {
        /// <summary>
        /// Sits under the user's roaming application data folder. It must exist before
        /// AfterAccessNotification writes into it.
        /// </summary>
        public static readonly string CacheFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/BEAM/Cache";
        public static readonly string CacheFilePath = CacheFolder + "/auth.msalcache.bin3";
        private static readonly object FileLock = new object();

        public static void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            lock (FileLock)
            {
                // A missing file passes null, so the cache starts empty. The CurrentUser scope
                // means only the same Windows user can decrypt the file.
                args.TokenCache.DeserializeMsalV3(File.Exists(CacheFilePath)
                        ? ProtectedData.Unprotect(File.ReadAllBytes(CacheFilePath), null, DataProtectionScope.CurrentUser)
                        : null);
            }
        }

        public static void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            // The file is rewritten only when MSAL reports a change, not on every read.
            if (args.HasStateChanged)
            {
                lock (FileLock)
                {
                    File.WriteAllBytes(CacheFilePath, ProtectedData.Protect(args.TokenCache.SerializeMsalV3(), null, DataProtectionScope.CurrentUser));
                }
            }
        }

        internal static void EnableSerialization(ITokenCache tokenCache)
        {
            try
            {
                if (!Directory.Exists(CacheFolder))
                {

                    Directory.CreateDirectory(CacheFolder);

                }
            }
            catch (Exception ex)
            {
                throw new Exception("Folder Not Found.", ex);
            }

                // Registered only after the folder step succeeds, because the after-access
                // callback writes into that folder.
                tokenCache.SetBeforeAccess(BeforeAccessNotification);
                tokenCache.SetAfterAccess(AfterAccessNotification);

        }
    }
}
