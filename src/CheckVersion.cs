/*
 * Reads the newest published version of the add-in from a web collection, compares it with the
 * version recorded in the Windows uninstall registry, and shows a clickable toast when the
 * published one is higher. GetLatestVersion fetches with a Basic authorization header and picks
 * the newest entry through ParseVersionResponse. It writes that version to swAddin.latestVersion
 * rather than returning it, and that string is what NotifyIfNewVersion expects. VersionJSON and
 * database describe the JSON shape the response is deserialized into.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json;
using Notifications.Wpf;

namespace RotatePart
{
    public class CheckVersion
    {
        #region Routines

        /// <summary>
        /// The collection name is appended to this base, giving a URL ending in
        /// "?collection=flip_version" for the version lookup.
        /// </summary>
        private const string DB_DOWNLOAD_URL = "https://cloud.vendor.example/read?collection=";

        /// <summary>
        /// Completes with null on every path; callers read the result from swAddin.latestVersion,
        /// which is only written after a successful response.
        /// </summary>
        public static async Task<string> GetLatestVersion(SwAddin swAddin)
        {
            var httpClient = new HttpClient();
            httpClient.BaseAddress = new Uri(DB_DOWNLOAD_URL + "flip_version");
            var authCode = Encoding.ASCII.GetBytes("<username>:<password>");
            httpClient.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Basic", Convert.ToBase64String(authCode));

            HttpResponseMessage response = null;

            // A request failure leaves response null; either that or an error status leaves
            // latestVersion unchanged.
            try
            {
                // BaseAddress already holds the full URL including the query, so its string is
                // passed as the request address.
                response = await httpClient.GetAsync(httpClient.BaseAddress.ToString());
            }
            catch (Exception)
            {
            }

            if (response == null || !response.IsSuccessStatusCode)
            {
                return null;
            }

            var versionResult = ParseVersionResponse(response);

            // An empty Database array stores an empty string here, which NotifyIfNewVersion treats
            // as having nothing to compare.
            swAddin.latestVersion = versionResult;
            return null;
        }

        public static void NotifyIfNewVersion(string appName, string latestVersion)
        {
            // Null or empty means no version was fetched, so no comparison or toast happens.
            if (string.IsNullOrEmpty(latestVersion)) return;
            // Get the installed version
            var installedVersion = FindInstalledVersion(appName);
            // Null means no uninstall entry matched appName, so nothing is shown.
            if (installedVersion == null) return;
            // Both versions are packed into single integers by GetVersionNumber before
            // comparing.
            if (GetVersionNumber(installedVersion) < GetVersionNumber(latestVersion))
            {
                // Clicking the toast hands the download page address to Process.Start.
                Action onClickAction = () => { Process.Start("https://vendor.example/download"); };
                HelperMethods.ShowToast(appName + " Update Available",
                    "A new version of " + appName + " is available! Click here to download.",
                    NotificationType.Information, onClickAction);
            }
        }

        /// <summary>
        /// Scans the subkeys of the 64-bit HKLM uninstall key for a DisplayName equal to appName
        /// ignoring case, and returns that entry's DisplayVersion as a string, or null when no
        /// subkey matches.
        /// </summary>
        public static string FindInstalledVersion(string appName)
        {
            string installedVersion = null;
            try
            {
                var uninstallKey = RegistryKey
                    .OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                    .OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
                var subKeys = uninstallKey.GetSubKeyNames();
                foreach (var appKeyStr in subKeys)
                {
                    // A fresh base key and subkey are opened for each name and disposed by the
                    // using blocks at the end of every iteration.
                    using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                        RegistryView.Registry64))
                    using (var appKey = baseKey.OpenSubKey(
                        $@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{appKeyStr}"))
                    {
                        var appDisplayNameVal = appKey.GetValue("DisplayName");

                        // Subkeys without a DisplayName value are skipped; both sides are
                        // lowercased, so "MyApp" matches "myapp".
                        if (appDisplayNameVal != null &&
                            appDisplayNameVal.ToString().ToLower() == appName.ToLower())
                        {
                            installedVersion = appKey.GetValue("DisplayVersion").ToString();
                            // The first matching subkey wins; later duplicates are not examined.
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from the registry reads reaches the caller unchanged.
                throw;
            }

            return installedVersion;
        }

        /// <summary>
        /// Joins major, a two-digit minor and a two-digit patch into one number. "v2.3.7" gives
        /// 20307 and "2.3.15" gives 20315. A patch of three or more digits becomes 99. The input
        /// needs at least three dot-separated parts, or indexing throws.
        /// </summary>
        private static int GetVersionNumber(string version)
        {
            var splitVersion = version.Split(new[] { "." }, StringSplitOptions.None);
            var major = splitVersion[0].Replace("v", "");
            var minor = splitVersion[1].PadLeft(2, '0');
            var patch = splitVersion[2].PadLeft(2, '0');
            if (patch.Length > 2)
            {
                patch = "99";
            }

            // Major is not padded, so its digits lead the number: "10.0.0" gives 100000, which is
            // above the 99999 from "9.99.99".
            return Convert.ToInt32(major + minor + patch);
        }

        /// <summary>
        /// Reads the body synchronously and returns the version of the entry with the latest
        /// timestamp, or an empty string if the array has no entries.
        /// </summary>
        public static string ParseVersionResponse(HttpResponseMessage response)
        {
            var jsonString = response.Content.ReadAsStringAsync().Result;
            var versionJsonResult = JsonConvert.DeserializeObject<VersionJSON>(jsonString);
            // new DateTime() is DateTime.MinValue, so the first entry with any later timestamp
            // replaces it; on equal timestamps the earlier entry is kept.
            DateTime newestDateTime = new DateTime();
            string versionString = "";
            foreach (var dbItem in versionJsonResult.Database)
            {
                // Convert.ToDateTime parses the timestamp string with the current culture's rules.
                var dbDateTime = Convert.ToDateTime(dbItem.TimeStamp);
                if (dbDateTime > newestDateTime)
                {
                    newestDateTime = dbDateTime;
                    versionString = dbItem.version;
                }
            }

            return versionString;
        }

        #endregion
    }

    /// <summary>
    /// Maps the top-level "database" array of the response.
    /// </summary>
    public class VersionJSON
    {
        [JsonProperty("database")]
        public database[] Database { get; set; }
    }

    /// <summary>
    /// One entry of that array: a version string and its timestamp string.
    /// </summary>
    public class database
    {
        [JsonProperty("version")]
        public string version { get; set; }

        [JsonProperty("timestamp")]
        public string TimeStamp { get; set; }
    }
}
