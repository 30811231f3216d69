namespace Caltevia.ConsumerApi.Models
{
    using Newtonsoft.Json;
    /// <summary>
    /// A feed entry for a completed stage of a milestone process. It holds total and completed
    /// stage counts, the completed and next stage descriptions, and a progression indicator kept as
    /// a plain string.
    /// </summary>
    public class MilestoneStageCompletePropertyFeed : CommonFeed
    {
        [JsonProperty("TotalStagesCount")]
        public int TotalStagesCount { set; get; }
        [JsonProperty("MilestoneProgressionIndicator")]
        public string MilestoneProgressionIndicator { set; get; }
        [JsonProperty("CompletedStagesCount")]
        public int CompletedStagesCount { set; get; }
        [JsonProperty("CompletedStageDescription")]
        public string CompletedStageDescription { set; get; }
        [JsonProperty("NextStageDescription")]
        public string NextStageDescription { set; get; }
    }
}
