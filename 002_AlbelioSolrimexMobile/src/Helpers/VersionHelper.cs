/*
 * Keeps download and sync state in device Preferences. ShouldDownload compares a stored per-key
 * date with a new one to choose a skip, partial or full download, and UpdateDownload stores the
 * date afterwards. ShouldFullSync and UpdateLastDownload share the "lastsync" key with a 12-hour
 * threshold.
 */
using System;
using Microsoft.Maui.Storage;

namespace Albelio.Solrimex.Mobile.Helpers
{
    public class VersionHelper
    {
        public static VersionToDownload ShouldDownload(string key, DateTime date)
        {
            key = key.ToLower().Trim().Replace(" ", "").Replace(":", "");

            if (Preferences.ContainsKey(key))
            {
                var oldDate = Preferences.Get(key, new DateTime(2020, 1, 1));

                if (oldDate == date)
                {
                    return new VersionToDownload
                    {
                        DownloadType = DownloadType.Skip,
                        LastModified = oldDate
                    };
                }
                else
                {
                    // Partial returns the stored date so the caller can fetch changes since then.
                    return new VersionToDownload
                    {
                        DownloadType = DownloadType.Partial,
                        LastModified = oldDate
                    };
                }
            }

            // With no stored date, LastModified stays default(DateTime).
            return new VersionToDownload
            {
                DownloadType = DownloadType.Full
            };
        }

        public static void UpdateDownload(string key, DateTime date)
        {
            key = key.ToLower().Trim().Replace(" ", "").Replace(":", "");

            Preferences.Set(key, date);
        }

        public static bool ShouldFullSync()
        {
            // With no stored value, the default of 24 hours ago makes the first call return true.
            var lastSync = Preferences.Get("lastsync", DateTime.Now.AddHours(-24));

            return (DateTime.Now - lastSync).TotalHours > 12;
        }

        public static void UpdateLastDownload()
        {
            Preferences.Set("lastsync", DateTime.Now);
        }

        public static bool ReIndexAfterUpdateVersion(int reIndexAfterUpdateVersion)
        {
            if (Preferences.ContainsKey("ReIndexAfterUpdateVersion"))
            {
                var version = Preferences.Get("ReIndexAfterUpdateVersion", reIndexAfterUpdateVersion);

                if (version == 0)
                {
                    Preferences.Set("ReIndexAfterUpdateVersion", reIndexAfterUpdateVersion);
                    return true;
                }

                // Stored 3, passed 4: stores 4 and returns true. Passed 3 or 2: returns false and
                // keeps 3.
                if (version < reIndexAfterUpdateVersion)
                {
                    Preferences.Set("ReIndexAfterUpdateVersion", reIndexAfterUpdateVersion);
                    return true;
                }

                return false;
            }

            Preferences.Set("ReIndexAfterUpdateVersion", reIndexAfterUpdateVersion);

            return true;
        }
    }
}
