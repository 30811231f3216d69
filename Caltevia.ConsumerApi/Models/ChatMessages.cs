/*
 * One chat message as carried in JSON. Its creation time is a string, and two read-only properties
 * reparse it on every read to give display parts.
 */
namespace Caltevia.ConsumerApi.Models
{
    using Newtonsoft.Json;
    using System;
    using System.Globalization;

    [JsonObject(MemberSerialization.OptIn)]
    public class ChatMessages
    {
        [JsonProperty("ChatMessageId")]
        public int ChatMessageId { get; set; }
        [JsonProperty("ChatUserId")]
        public int ChatUserId { get; set; }
        [JsonProperty("ChatUserDisplayName")]
        public string ChatUserDisplayName { get; set; }
        [JsonProperty("MessageContent")]
        public string MessageContent { get; set; }
        [JsonProperty("DateCreated")]
        public string DateCreated { get; set; }
        [JsonProperty("IsRead")]
        public bool IsRead { get; set; }
        public string DateString
        {
            get
            {
                // Parsing uses the current culture, while formatting uses the invariant one, so
                // the slashes stay literal. A null or unreadable DateCreated throws.
                return DateTime.Parse(DateCreated).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            }
        }

        public string TimeString
        {
            get
            {
                // HH is a 24-hour clock, so a message sent at 2:05 pm shows as 14:05.
                return DateTime.Parse(DateCreated).ToString("HH:mm", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Without JsonProperty, OptIn keeps this out of JSON. It stays null until code sets it.
        /// </summary>
        public bool? IsShowDateString { get; set; }
    }
}
