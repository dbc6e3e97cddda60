/*
 * Newtonsoft.Json model for a payload whose "database" array lists entries, each with a url and
 * image bytes.
 */
using Newtonsoft.Json;

namespace RotatePart.AdContentJSON
{
    public class ContentJSON
    {
        [JsonProperty("database")]
        public database[] Database { get; set; }
    }

    public class database
    {
        [JsonProperty("url")]
        public string url { get; set; }

        /// <summary>
        /// Json.NET reads a byte array from a base64-encoded JSON string.
        /// </summary>
        [JsonProperty("image")]
        public byte[] image { get; set; }


    }
}
