/*
 * Pairs a project id with its unread message count; only tagged properties map to JSON.
 */
using Newtonsoft.Json;

namespace Caltevia.ConsumerApi.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class UnreadMessageCount
    {
        [JsonProperty("ProjectId")]
        public int ProjectId { get; set; }

        [JsonProperty("Count")]
        public int Count { get; set; }
    }
}
