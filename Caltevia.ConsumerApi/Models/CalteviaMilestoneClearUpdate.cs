/*
 * Carries the project id and milestone instance id that together name one milestone to clear,
 * under matching JSON names.
 */
namespace Caltevia.ConsumerApi.Models
{
    using Newtonsoft.Json;

    public class CalteviaMilestoneClearUpdate
    {
        [JsonProperty("ProjectId")]
        public int ProjectId { set; get; }

        [JsonProperty("MilestoneInstanceId")]
        public long MilestoneInstanceId { set; get; }
    }
}
