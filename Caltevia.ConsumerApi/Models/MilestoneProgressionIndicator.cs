namespace Caltevia.ConsumerApi.Models
{
    using Newtonsoft.Json;

    // This is the output object for the GET Progression Indicator

    public class MilestoneProgressionIndicator
    {
        /// <summary>
        /// Not opt-in: both members map by their JsonProperty names.
        /// </summary>
        [JsonProperty("ProjectId")]
        public int ProjectId { get; set; }
        /// <summary>
        /// SVG markup as a string.
        /// </summary>
        [JsonProperty("Svg")]
        public string Svg { set; get; }
    }
}
