/*
 * Newtonsoft.Json model for a settings payload whose "database" array holds entries carrying the
 * four AdContentSettings integers plus a timestamp; an int key absent from the JSON stays 0.
 */
using Newtonsoft.Json;

namespace RotatePart.AdContentSettingsJSON
{
    public class ContentSettingsJSON
    {
        [JsonProperty("database")]
        public database[] Database { get; set; }
    }

    public class database
    {
        [JsonProperty("mainAdInitDelay")]
        public int mainAdInitDelay { get; set; }

        [JsonProperty("mainAdFrequency")]
        public int mainAdFrequency { get; set; }

        [JsonProperty("linkButtonInitDelay")]
        public int linkButtonInitDelay { get; set; }

        [JsonProperty("flipLimit")]
        public int flipLimit { get; set; }

        /// <summary>
        /// Kept as a plain string, and the only field with no counterpart in AdContentSettings.
        /// </summary>
        [JsonProperty("timestamp")]
        public string TimeStamp { get; set; }
    }
}
