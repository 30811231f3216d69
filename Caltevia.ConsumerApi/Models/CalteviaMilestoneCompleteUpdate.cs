/*
 * Carries a project id, a milestone instance id and a completion date for one milestone. The date
 * is sent as an unparsed string, not as a typed date.
 */
namespace Caltevia.ConsumerApi.Models
{
    using Newtonsoft.Json;

    public class CalteviaMilestoneCompleteUpdate
    {
        [JsonProperty("ProjectId")]
        public int ProjectId { set; get; }

        [JsonProperty("MilestoneInstanceId")]
        public long MilestoneInstanceId { set; get; }

        [JsonProperty("CompletedDate")]
        public string CompletedDate { get; set; }
    }
}
