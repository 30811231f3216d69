/*
 * Describes one of a consumer's properties: its project, address, status, brand, branch and type,
 * with counts of unread messages, pending tasks and unread feed items, and an SVG string.
 * FormattedAddress is the only computed member. Under OptIn it has no JsonProperty, so it is never
 * serialized.
 */
namespace Caltevia.ConsumerApi.Models
{
    using Newtonsoft.Json;

    // This is the output object for the GET consumer properties list
    [JsonObject(MemberSerialization.OptIn)]
    public class ConsumerProperty
    {
        [JsonProperty("NodeId")]
        public int NodeId { get; set; }
        [JsonProperty("ProjectId")]
        public int ProjectId { get; set; }        
        [JsonProperty("Address")]
        public string Address { get; set; }

        public string FormattedAddress
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Address))
                {
                    // The search for the second comma starts just past the first. With no comma at
                    // all, IndexOf gives -1, so the second search starts at 0 and also finds
                    // nothing. For example, "A, B, C" cuts to "A, B".
                    int indexCommaSecond = Address.IndexOf(',', Address.IndexOf(',') + 1);
                    // One comma or none: "A, B" has no second comma and comes back whole.
                    if (indexCommaSecond < 0)
                    {
                        return Address;
                    }
                    // The second comma itself is left off.
                    return Address.Substring(0, indexCommaSecond);
                }
                else
                {
                    // A null, empty or whitespace-only Address gives an empty string, never null.
                    return string.Empty;
                }
            }
        }
        [JsonProperty("ProjectStatusId")]
        public int ProjectStatusId { get; set; }
        [JsonProperty("ProjectStatusDescription")]
        public string ProjectStatusDescription { get; set; }
        [JsonProperty("BrandName")]
        public string BrandName { get; set; }
        [JsonProperty("BranchName")]
        public string BranchName { get; set; }
        [JsonProperty("ProjectTypeId")]
        public int ProjectTypeId { get; set; }
        [JsonProperty("ProjectTypeDescription")]
        public string ProjectTypeDescription { get; set; }
        [JsonProperty("UnreadMessageCount")]
        public int UnreadMessageCount { get; set; }
        [JsonProperty("PendingTaskCount")]
        public int PendingTaskCount { get; set; }
        [JsonProperty("UnreadFeedCount")]
        public int UnreadFeedCount { get; set; }
        /// <summary>
        /// The raw SVG text is carried as is.
        /// </summary>
        [JsonProperty("Svg")]
        public string Svg { get; set; }
    }
}
