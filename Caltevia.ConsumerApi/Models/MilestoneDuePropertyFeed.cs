/*
 * A feed entry for a milestone with a due date, on top of the shared feed fields. The due date is
 * read as a DateTimeOffset and shown through DueDateDisplayString in local time.
 */
namespace Caltevia.ConsumerApi.Models
{
    using Newtonsoft.Json;
    using System;
    using System.Globalization;
    public class MilestoneDuePropertyFeed : CommonFeed
    {
        [JsonProperty("Description")]
        public string Description { set; get; }
        [JsonProperty("HelpText")]
        public string HelpText { get; set; }
        [JsonProperty("DueDate")]
        public DateTimeOffset? DueDate { set; get; }
        /// <summary>
        /// The JSON key StatusDescription binds to a property named TitleStatusDescription, so a
        /// rename on either side changes what gets read.
        /// </summary>
        [JsonProperty("StatusDescription")]
        public string TitleStatusDescription { get; set; }
        [JsonProperty("ClientTypeDescription")]
        public string ClientTypeDescription { set; get; }
        public string DueDateDisplayString {
            get {
                // The same conversion as the completed feed: the offset is applied, and a missing
                // date gives an empty string.
                if (!this.DueDate.HasValue)
                {
                    return string.Empty;
                }
                // For example, 23:30+00:00 on the first of a month, seen in a UTC+2 zone, becomes
                // 01:30 on the second. The shown day can differ from the day in the JSON.
                var localDateTime = TimeZoneInfo.ConvertTimeFromUtc(this.DueDate.Value.UtcDateTime, TimeZoneInfo.Local);
                var displayString = localDateTime.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                // The result is Due: followed by day/month/year with literal slashes, from the
                // invariant culture.
                return !string.IsNullOrEmpty(displayString) ? "Due: " + displayString : displayString;
            }
        }
    }
}
