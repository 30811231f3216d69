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
                // A missing date gives an empty string rather than a prefixed one.
                if (!this.CompletedDate.HasValue)
                {
                    return string.Empty;
                }
                // The offset is applied, so the instant is converted from UTC to local time.
                var localDateTime = TimeZoneInfo.ConvertTimeFromUtc(this.CompletedDate.Value.UtcDateTime, TimeZoneInfo.Local);
                return "Completed: " + localDateTime.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            }
        }
    }
}
