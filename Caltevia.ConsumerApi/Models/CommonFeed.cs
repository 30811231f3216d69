/*
 * Holds the fields that the feed entry classes deriving from it share. EntryDate is kept as a raw
 * string for subclasses to parse.
 */
namespace Caltevia.ConsumerApi.Models
{
    using Newtonsoft.Json;

    [JsonObject(MemberSerialization.OptIn)]
    public class CommonFeed
    {
        [JsonProperty("NodeId")]
        public int NodeId { set; get; }
        [JsonProperty("ProjectId")]
        public int ProjectId { set; get; }
        [JsonProperty("ProjectTypeId")]
        public int ProjectTypeId { set; get; }
        [JsonProperty("ProjectTypeDescription")]
        public string ProjectTypeDescription { set; get; }
        /// <summary>
        /// Kept as a string, so no date check happens when the JSON is read.
        /// </summary>
        [JsonProperty("EntryDate")]
        public string EntryDate { set; get; }
        /// <summary>
        /// Height and WebviewHeight have no JsonProperty, so OptIn leaves them out of JSON. Both
        /// are null until set.
        /// </summary>
        public float? Height { set; get; }
        // Height of the WebView
        public float? WebviewHeight { set; get; }
    }
}
