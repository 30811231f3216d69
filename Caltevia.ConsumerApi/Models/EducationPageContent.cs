/*
 * One education page as JSON: its id, its content string, and a numeric content type id whose
 * values are not defined here.
 */
namespace Caltevia.ConsumerApi.Models
{
    using Newtonsoft.Json;

    [JsonObject(MemberSerialization.OptIn)]
    public class EducationPageContent
    {
        [JsonProperty("PageId")]
        public int PageId { get; set; }
        [JsonProperty("Content")]
        public string Content { get; set; }
        [JsonProperty("ContentTypeId")]
        public int ContentTypeId { get; set; }
    }
}
