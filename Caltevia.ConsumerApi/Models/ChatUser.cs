namespace Caltevia.ConsumerApi.Models
{
    using Newtonsoft.Json;

    // This is the output object for the GET chat user list

    [JsonObject(MemberSerialization.OptIn)]
    public class ChatUser
    {
        [JsonProperty("ChatUserId")]
        public int ChatUserId { get; set; }
        [JsonProperty("UserDisplayName")]
        public string UserDisplayName { get; set; }
    }
}
