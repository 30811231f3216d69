/*
 * Pairs a project id with a count of pending tasks, read with OptIn serialization.
 */
namespace Caltevia.ConsumerApi.Models
{
    using Newtonsoft.Json;

    [JsonObject(MemberSerialization.OptIn)]
    public class PendingTaskCount
    {
        [JsonProperty("ProjectId")]
        public int ProjectId { get; set; }
        [JsonProperty("Count")]
        public int Count { get; set; }
    }
}
