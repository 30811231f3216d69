namespace Caltevia.ConsumerApi.Models
{
    using Newtonsoft.Json;
    using System;
    using System.Globalization;
    public class MilestoneCompletePropertyFeed : CommonFeed
    {
        [JsonProperty("Description")]
        public string Description { set; get; }
        [JsonProperty("HelpText")]
        public string HelpText { get; set; }
        /// <summary>
        /// Nullable: the key may be missing or null.
        /// </summary>
        [JsonProperty("CompletedDate")]
        public DateTimeOffset? CompletedDate { set; get; }
        [JsonProperty("ClientTypeDescription")]
        public string ClientTypeDescription { set; get; }
        public string CompletedDateDisplayString {
            get {
                // The offset is dropped and the clock time is treated as UTC before converting to
                // local time. A null date is not checked here and goes through as
                // DateTime.MinValue.
                var localDateTime = TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(this.CompletedDate.HasValue ? this.CompletedDate.Value.DateTime : default(DateTime?)), TimeZoneInfo.Local);
                // The "Completed: " prefix is added even when the date came from a null value.
                return "Completed: " + localDateTime.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            }
        }
    }
}
