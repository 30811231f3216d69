/*
 * Adds title and content text to whatever the CommonFeed base type carries.
 */
using Newtonsoft.Json;

namespace Caltevia.ConsumerApi.Models
{
    public class WelcomePropertyFeed : CommonFeed
    {
        [JsonProperty("Content")]
        public string Content { get; set; }

        [JsonProperty("Title")]
        public string Title { get; set; }
    }
}
