/*
 * Checks how service replies are parsed. The version and settings parsers pick the record with the
 * latest timestamp, or fall back when the list is empty. Content records map to a url and a
 * decoded image, in order. It also checks that an unreachable service leaves the add-in's defaults
 * in place, and that the installed version is read from the Windows uninstall entries by display
 * name.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Win32;
using Xunit;

namespace RotatePart.Tests
{
    /// <summary>The maker's service replies, and what the add-in does when it can't be reached.</summary>
    public class ServiceTests
    {
        /// <summary>
        /// Only the body is set; the status stays at HttpResponseMessage's default of OK.
        /// </summary>
        private static HttpResponseMessage Reply(string json) =>
            new HttpResponseMessage { Content = new StringContent(json) };

        [Fact]
        public void VersionReplyGivesTheNewestRecordOrEmpty()
        {
            // The newest record is chosen by timestamp, not by position, so the middle of the
            // three records wins.
            Assert.Equal("v1.3.0", CheckVersion.ParseVersionResponse(Reply(
                "{\"database\":[{\"version\":\"v1.2.0\",\"timestamp\":\"2025-01-05T10:00:00\"}," +
                "{\"version\":\"v1.3.0\",\"timestamp\":\"2025-03-01T10:00:00\"}," +
                "{\"version\":\"v1.1.0\",\"timestamp\":\"2024-12-01T10:00:00\"}]}")));
            // An empty database list gives an empty string, not null.
            Assert.Equal("", CheckVersion.ParseVersionResponse(Reply("{\"database\":[]}")));
        }

        [Fact]
        public void SettingsReplyGivesTheNewestRecordOrTheDefaults()
        {
            var defaults = new AdContentSettings { mainAdInitDelay = 20, mainAdFrequency = 5, linkButtonInitDelay = 10, flipLimit = 30 };
            // The first record has the later timestamp, so its four values replace every default.
            var newest = ContentDelivery.ParseSettingsResponse(Reply(
                "{\"database\":[{\"mainAdInitDelay\":1,\"mainAdFrequency\":2,\"linkButtonInitDelay\":3,\"flipLimit\":4,\"timestamp\":\"2025-06-01T00:00:00\"}," +
                "{\"mainAdInitDelay\":5,\"mainAdFrequency\":6,\"linkButtonInitDelay\":7,\"flipLimit\":8,\"timestamp\":\"2025-01-01T00:00:00\"}]}"),
                defaults);
            Assert.Equal(new AdContentSettings { mainAdInitDelay = 1, mainAdFrequency = 2, linkButtonInitDelay = 3, flipLimit = 4 }, newest);
            // An empty list returns the defaults that were passed in.
            Assert.Equal(defaults, ContentDelivery.ParseSettingsResponse(Reply("{\"database\":[]}"), defaults));
        }

        [Fact]
        public void ContentReplyMapsUrlAndImageInOrder()
        {
            // Each image field is base64 text that must decode to the bytes asserted below, with
            // records kept in reply order.
            var content = ContentDelivery.ParseContentResponse(Reply(
                "{\"database\":[{\"url\":\"https://a.example/\",\"image\":\"AQID\"},{\"url\":\"https://b.example/\",\"image\":\"BAU=\"}]}"));
            Assert.Equal(new[] { "https://a.example/", "https://b.example/" }, content.ConvertAll(ad => ad.url));
            Assert.Equal(new byte[] { 1, 2, 3 }, content[0].imageBytes);
            Assert.Equal(new byte[] { 4, 5 }, content[1].imageBytes);
        }

        [Fact]
        public async Task UnreachableServiceLeavesTheDefaults()
        {
            // latestVersion is preset so the test can show that a failed check leaves it
            // unchanged.
            var addin = new SwAddin { latestVersion = "v1.0.0" };

            // Without a reply, RetrieveContent must return the defaults 20, 5, 10 and 30, store
            // them on the add-in and leave adContent null.
            var settings = await ContentDelivery.RetrieveContent(addin);
            await CheckVersion.GetLatestVersion(addin);

            var defaults = new AdContentSettings { mainAdInitDelay = 20, mainAdFrequency = 5, linkButtonInitDelay = 10, flipLimit = 30 };
            Assert.Equal(defaults, settings);
            Assert.Equal(defaults, addin.adContentSettings);
            Assert.Null(addin.adContent);
            Assert.Equal("v1.0.0", addin.latestVersion);
        }

        [Fact]
        public void InstalledVersionIsFoundByDisplayNameAndAnOlderReleaseIsNotAnnounced()
        {
            const string uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            // A temporary uninstall entry is written under LocalMachine, which needs rights to
            // write there. The finally block deletes it even if an assertion fails.
            using (RegistryKey entry = Registry.LocalMachine.CreateSubKey(uninstall + @"\RotatePartTests"))
            {
                entry.SetValue("DisplayName", "Flip It! Tests");
                entry.SetValue("DisplayVersion", "2.3.7");
            }
            try
            {
                // The display-name match ignores case, so the upper-case search name finds the
                // mixed-case entry.
                Assert.Equal("2.3.7", CheckVersion.FindInstalledVersion("FLIP IT! tests"));
                // A name with no uninstall entry gives null.
                Assert.Null(CheckVersion.FindInstalledVersion("Not Installed"));
                // A notice would need WPF here and throw, so none is shown for 1.10.0 < 2.3.7.
                Assert.Null(Record.Exception(() => CheckVersion.NotifyIfNewVersion("Flip It! Tests", "1.10.0")));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(uninstall + @"\RotatePartTests");
            }
        }
    }
}
