/*
 * The request body for sending one chat message: the consumer id, the target chat group id and the
 * message text.
 */
namespace Caltevia.ConsumerApi.Models
{
    using Newtonsoft.Json;

    public class PostMessage
    {
        [JsonProperty("ConsumerId")]
        public int ConsumerId { get; set; }
        [JsonProperty("ChatGroupId")]
        public int ChatGroupId { get; set; }
        [JsonProperty("MessageContent")]
        public string MessageContent { get; set; }
    }
}
