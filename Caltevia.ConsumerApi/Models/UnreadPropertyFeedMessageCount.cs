/*
 * Pairs a project id with its unread property feed message count for JSON exchange.
 */
using Newtonsoft.Json;

namespace Caltevia.ConsumerApi.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class UnreadPropertyFeedMessageCount
    {
        [JsonProperty("ProjectId")]
        public int ProjectId { get; set; }

        [JsonProperty("Count")]
        public int Count { get; set; }
    }
}
