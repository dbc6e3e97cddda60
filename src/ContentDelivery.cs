/*
 * Downloads ad settings and ad items from two collections of one web service and stores both on
 * the SwAddin instance. RetrieveContent drives the sequence: settings first, with fallback
 * defaults, then content. The two Parse methods read the body synchronously and deserialize it
 * with Json.NET. For settings only the entry with the latest timestamp counts, while every content
 * entry becomes an AdContent holding its URL and image data.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RotatePart.AdContentJSON;
using RotatePart.AdContentSettingsJSON;

namespace RotatePart
{
    public static class ContentDelivery
    {
        #region Routines

        private const string DB_DOWNLOAD_URL = "https://cloud.vendor.example/read?collection=";

        /// <summary>
        /// Settings are fetched first, then content, and both are stored on swAddin. If the
        /// settings request fails or replies with an error status, the defaults are stored and
        /// returned, and no content is fetched.
        /// </summary>
        public static async Task<AdContentSettings> RetrieveContent(SwAddin swAddin)
        {
            /*
             * Settings
             */
            var httpClient = new HttpClient();
            // The settings collection name is appended to the shared base URL.
            httpClient.BaseAddress = new Uri(DB_DOWNLOAD_URL + "flip_content_settings");
            var authCode = Encoding.ASCII.GetBytes("<username>:<password>");
            httpClient.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Basic", Convert.ToBase64String(authCode));

            // Defaults in case something goes wrong
            var defaultAdContentSettings = new AdContentSettings();
            // These values are used when the service cannot be reached, replies with an error
            // status or returns no settings entries.
            defaultAdContentSettings.mainAdInitDelay = 20;
            defaultAdContentSettings.mainAdFrequency = 5;
            defaultAdContentSettings.linkButtonInitDelay = 10;
            defaultAdContentSettings.flipLimit = 30;

            HttpResponseMessage response = null;

            try
            {
                response = await httpClient.GetAsync(httpClient.BaseAddress.ToString());
            }
            catch (Exception)
            {
            }

            if (response == null || !response.IsSuccessStatusCode)
            {
                // The defaults are stored on the add-in as well as returned, so
                // swAddin.adContentSettings is set on every path.
                swAddin.adContentSettings = defaultAdContentSettings;
                return defaultAdContentSettings;
            }

            // The defaults are passed in so they come back unchanged when the response holds no
            // entries.
            var settingsResult = ParseSettingsResponse(response, defaultAdContentSettings);

            // Settings are stored before the content request, so they remain set even if that
            // request fails.
            swAddin.adContentSettings = settingsResult;

            /*
             * Content
             */
            var httpClient2 = new HttpClient();
            httpClient2.BaseAddress = new Uri(DB_DOWNLOAD_URL + "flip_content");

            // This request is sent through the first client, so it carries the same Basic
            // authorization header; httpClient2 only supplies the address. Unlike the settings
            // request it is not wrapped in try/catch and its status is not checked before parsing.
            response = await httpClient.GetAsync(httpClient2.BaseAddress.ToString());

            var contentResult = ParseContentResponse(response);

            swAddin.adContent = contentResult;

            // The caller receives the settings; the content is reachable only through
            // swAddin.adContent.
            return settingsResult;
        }

        /// <summary>
        /// Keeps the entry with the latest timestamp, starting from DateTime.MinValue; each newer
        /// entry replaces the result with a new AdContentSettings object rather than changing the
        /// one passed in.
        /// </summary>
        public static AdContentSettings ParseSettingsResponse(HttpResponseMessage response,
            AdContentSettings adContentSettings)
        {
            var jsonString = response.Content.ReadAsStringAsync().Result;
            var contentJsonResult = JsonConvert.DeserializeObject<ContentSettingsJSON>(jsonString);
            DateTime newestDateTime = new DateTime();
            foreach (var dbItem in contentJsonResult.Database)
            {
                var dbDateTime = Convert.ToDateTime(dbItem.TimeStamp);
                if (dbDateTime > newestDateTime)
                {
                    newestDateTime = dbDateTime;
                    adContentSettings = new AdContentSettings()
                    {
                        mainAdInitDelay = dbItem.mainAdInitDelay,
                        mainAdFrequency = dbItem.mainAdFrequency,
                        linkButtonInitDelay = dbItem.linkButtonInitDelay,
                        flipLimit = dbItem.flipLimit
                    };
                }
            }

            return adContentSettings;
        }

        /// <summary>
        /// Every entry becomes one AdContent, in response order, copying its url and image fields;
        /// an empty array yields an empty list.
        /// </summary>
        public static List<AdContent> ParseContentResponse(HttpResponseMessage response)
        {
            var jsonString = response.Content.ReadAsStringAsync().Result;
            var contentJsonResult = JsonConvert.DeserializeObject<ContentJSON>(jsonString);

            var adContentList = new List<AdContent>();
            foreach (var dbItem in contentJsonResult.Database)
            {
                var adContent = new AdContent()
                {
                    url = dbItem.url,
                    imageBytes = dbItem.image
                };
                adContentList.Add(adContent);
            }

            return adContentList;
        }

        #endregion
    }
}
