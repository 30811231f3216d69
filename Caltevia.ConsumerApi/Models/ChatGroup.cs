/*
 * Describes one chat group: its id, name, unread count, members, and a summary of the last message
 * with its sender. The last-message time stays a raw string. With OptIn serialization, only
 * members marked JsonProperty are read or written.
 */
namespace Caltevia.ConsumerApi.Models
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    // This is the output object for the GET chat group list
    [JsonObject(MemberSerialization.OptIn)]
    public class ChatGroup
    {
        [JsonProperty("ChatGroupId")]
        public int ChatGroupId { get; set; }
        [JsonProperty("GroupName")]
        public string GroupName { get; set; }
        [JsonProperty("UnreadMessages")]
        public int UnreadMessages { get; set; }
        [JsonProperty("LastMessage")]
        public string LastMessage { get; set; }
        [JsonProperty("LastMessageSentBy")]
        public string LastMessageSentBy { get; set; }
        /// <summary>
        /// No date parsing happens here, so the string comes through exactly as it arrived.
        /// </summary>
        [JsonProperty("LastMessageUpdated")]
        public string LastMessageUpdated { get; set; }
        [JsonProperty("ChatUsers")]
        public List<ChatUser> ChatUsers { get; set; }
    }
}
