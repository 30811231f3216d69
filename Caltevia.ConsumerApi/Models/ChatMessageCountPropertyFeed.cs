/*
 * A feed entry counting a user's total and unread messages in one chat group, on top of the shared
 * feed fields.
 */
namespace Caltevia.ConsumerApi.Models
{
    using Newtonsoft.Json;
    using System;
    public class ChatMessageCountPropertyFeed : CommonFeed
    {
        [JsonProperty("ChatUserId")]
        public int ChatUserId { get; set; }
        [JsonProperty("ChatGroupId")]
        public int ChatGroupId { get; set; }
        [JsonProperty("TotalMessagesCount")]
        public int TotalMessagesCount { get; set; }
        [JsonProperty("UnreadMessagesCount")]
        public int UnreadMessagesCount { get; set; }
        /// <summary>
        /// Users is one plain string, not a list.
        /// </summary>
        [JsonProperty("Users")]
        public string Users { get; set; }
        public string EntryDateString
        {
            get
            {
                // The inherited EntryDate is parsed on each read with the current culture, so a
                // null or unreadable value throws. No culture is passed to ToString, so the
                // slashes become the current culture's date separator.
                return DateTime.Parse(EntryDate).ToString("dd/MM/yyyy");
            }
        }
    }
}
