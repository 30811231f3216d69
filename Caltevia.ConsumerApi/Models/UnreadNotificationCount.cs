/*
 * Carries a single unread notification count, with no project id attached.
 */
using Newtonsoft.Json;

namespace Caltevia.ConsumerApi.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class UnreadNotificationCount
    {
        [JsonProperty("Count")]
        public int Count { get; set; }
    }
}
