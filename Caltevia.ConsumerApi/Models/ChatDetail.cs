/*
 * Pairs one chat user id with a list of chat messages. With OptIn, only the two members marked
 * JsonProperty are read or written.
 */
namespace Caltevia.ConsumerApi.Models
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    [JsonObject(MemberSerialization.OptIn)]
    public class ChatDetail
    {
        [JsonProperty("ChatUserId")]
        public int ChatUserId { get; set; }
        [JsonProperty("Messages")]
        public List<ChatMessages> Messages { get; set; }
    }
}
