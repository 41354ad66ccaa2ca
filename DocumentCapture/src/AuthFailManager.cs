/*
 * Tracks failed authentication attempts separately for each AuthScreen and turns the count into a
 * wait value for the caller. ProcessResultAndGetWait is the single entry point. On a failure it
 * loads the stored state, clears it if the last failure is fifteen minutes old or older,
 * increments it and writes it back. On a success it only reads and expires the state, without
 * saving. State lives under one current-user registry key, with each value encrypted through
 * KeyUtility. A success never lowers the count; only the fifteen-minute expiry does.
 */
using Microsoft.Win32;
using System;
using System.Windows;

namespace DocumentCapture
{
    public class AuthFailManager
    {
        private static readonly string subKey = @"Software\MIVOLIX\Document Capture\IntegrityState\ULFAIL";
        private static readonly TimeSpan expireTime = TimeSpan.FromMinutes(15);

        public enum AuthScreen
        {
            Import,
            Protection,
            Startup
        }

        public class AuthFailState
        {
            public int FailCount { get; set; }
            public DateTime? LastFailTime { get; set; }
        }

        /// <summary>
        /// Returns the wait for the count after this result. For example, a third failure inside
        /// the window gives a count of 3 and returns 5_000, and a success right after still returns
        /// 5_000.
        /// </summary>
        public int ProcessResultAndGetWait(AuthScreen screen, bool isSuccess)
        {
            AuthFailState state;

            if (isSuccess)
            {
                state = GetCurrentState(screen);
            }
            else
            {
                state = RegisterFailure(screen);
            }

            return GetWaitTime(state.FailCount);
        }

        private AuthFailState RegisterFailure(AuthScreen authScreen)
        {
            var state = Load(authScreen);
            RefreshIfExpired(state);

            // Expiry runs before the increment, so a failure 20 minutes after the previous one
            // starts over at 1 instead of adding to the old count; each failure restamps the time,
            // so the window slides from the latest one.
            state.FailCount++;
            state.LastFailTime = DateTime.Now;

            Save(authScreen, state);
            return state;
        }

        private AuthFailState GetCurrentState(AuthScreen authScreen)
        {
            var state = Load(authScreen);
            RefreshIfExpired(state);
            return state;
        }

        private AuthFailState Load(AuthScreen authScreen)
        {
            int count = 0;
            DateTime? lastTrial = null;

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subKey))
            {
                if (key != null)
                {
                    try
                    {
                        // Value names end in the screen's enum number (Import 0, Protection 1,
                        // Startup 2), so each screen keeps its own counter and timestamp.
                        string retryRaw = KeyUtility.DecryptDpapi(key?.GetValue($"RetryState{(int)authScreen}")?.ToString());
                        if (!string.IsNullOrWhiteSpace(retryRaw))
                        {
                            count = int.Parse(retryRaw);
                        }

                        string lastSyncRaw = KeyUtility.DecryptDpapi(key?.GetValue($"LastSyncTick{(int)authScreen}")?.ToString());
                        if (!string.IsNullOrWhiteSpace(lastSyncRaw))
                        {
                            lastTrial = DateTime.Parse(lastSyncRaw);
                        }

                        return new AuthFailState
                        {
                            FailCount = count,
                            LastFailTime = lastTrial
                        };
                    }
                    catch
                    {
                        // Any decrypt or parse failure is treated as the highest count with a
                        // fresh timestamp, giving the longest wait until the window passes.
                        return new AuthFailState
                        {
                            FailCount = 7,
                            LastFailTime = DateTime.Now
                        };
                    }

                }
                else
                {
                    // No key yet means no failures have been recorded for any screen.
                    return new AuthFailState();
                }
            }

        }

        private void Save(AuthScreen authScreen, AuthFailState state)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(subKey))
            {
                key.SetValue($"RetryState{(int)authScreen}", KeyUtility.EncryptDpapi(state.FailCount.ToString()));
                // A null LastFailTime is written as an empty string, and the time text uses the
                // current culture, matching the DateTime.Parse call in Load.
                key.SetValue($"LastSyncTick{(int)authScreen}", KeyUtility.EncryptDpapi(state.LastFailTime.ToString()));
            }
        }

        private void RefreshIfExpired(AuthFailState state)
        {
            if (!state.LastFailTime.HasValue)
            {
                return;
            }

            TimeSpan? elapsed = DateTime.Now - state.LastFailTime;
            TimeSpan timeout = expireTime;

            if (elapsed >= timeout)
            {
                state.FailCount = 0;
                state.LastFailTime = null;
            }
        }

        /// <summary>
        /// Counts 0 to 2 give 0; counts 3, 4, 5 and 6 give 5_000, 10_000, 20_000 and 40_000; 7 or
        /// more gives 60_000.
        /// </summary>
        private int GetWaitTime(int failCount)
        {
            if (failCount >= 7)
            {
                return 60_000;
            }
            else if (failCount == 6)
            {
                return 40_000;
            }
            else if (failCount == 5)
            {
                return 20_000;
            }
            else if (failCount == 4)
            {
                return 10_000;
            }
            else if (failCount == 3)
            {
                return 5_000;
            }

            return 0;
        }
    }
}
