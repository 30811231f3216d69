/*
 * One education section: title, description, icon string, an Order number and the id of a related
 * page. Order is only carried; nothing here sorts by it.
 */
namespace Caltevia.ConsumerApi.Models
{
    using Newtonsoft.Json;

    [JsonObject(MemberSerialization.OptIn)]
    public class EducationSection
    {
        [JsonProperty("Title")]
        public string Title { get; set; }
        [JsonProperty("Description")]
        public string Description { set; get; }
        [JsonProperty("Icon")]
        public string Icon { set; get; }
        [JsonProperty("Order")]
        public int Order { set; get; }
        [JsonProperty("RelatedPageId")]
        public int RelatedPageId { set; get; }
    }
}
