/*
 * Gathers a project's feed into one list per entry kind, each read from its own JSON key, together
 * with the earliest entry date. Due and overdue entries share the MilestoneDuePropertyFeed type.
 * PropertyFeedItems pairs a date string with a mixed list, where each PropertyFeedItem tags an
 * entry with a PropertyFeedItemType and holds it as an object.
 */
namespace Caltevia.ConsumerApi.Models
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    [JsonObject(MemberSerialization.OptIn)]
    public class PropertyFeed
    {
        [JsonProperty("WelcomePropertyFeed")]
        public List<WelcomePropertyFeed> WelcomePropertyFeeds { get; set; }
        [JsonProperty("ChatMessageCountPropertyFeed")]
        public List<ChatMessageCountPropertyFeed> ChatMessageCountPropertyFeeds { get; set; }
        [JsonProperty("EducationPropertyFeed")]
        public List<EducationPropertyFeed> EducationPropertyFeeds { get; set; }
        [JsonProperty("MilestoneCompletePropertyFeed")]
        public List<MilestoneCompletePropertyFeed> MilestoneCompletePropertyFeeds { set; get; }
        [JsonProperty("MilestoneStageCompletePropertyFeed")]
        public List<MilestoneStageCompletePropertyFeed> MilestoneStageCompletePropertyFeeds { set; get; }
        [JsonProperty("MilestoneDuePropertyFeed")]
        public List<MilestoneDuePropertyFeed> MilestoneDuePropertyFeeds { set; get; }
        /// <summary>
        /// Overdue entries reuse the due-entry class, so only the list an entry sits in tells the
        /// two apart.
        /// </summary>
        [JsonProperty("MilestoneOverduePropertyFeed")]
        public List<MilestoneDuePropertyFeed> MilestoneOverduePropertyFeeds { set; get; }

        // This items is used to mark the date Project is created.
        // This should not be a feed item but very useful in the feed with framework.

        [JsonProperty("EarliestEntryDate")]
        public DateTimeOffset EarliestEntryDate { set; get; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class PropertyFeedItems
    {
        [JsonProperty("WelcomePropertyFeed")]
        public string ItemDate { set; get; }
        [JsonProperty("ChatMessageCountPropertyFeed")]
        public List<PropertyFeedItem> ItemList { set; get; }
    }

    /// <summary>
    /// With no JsonObject attribute, both public properties are serialized by default.
    /// </summary>
    public class PropertyFeedItem
    {
        public PropertyFeedItemType Type { set; get; }
        /// <summary>
        /// Held as object. Type is the only tag kept with it to tell which class it holds.
        /// </summary>
        public object FeedItem { set; get; }
    }
}
