/*
 * Describes milestone processes as received in JSON: each process lists milestone instances and
 * metadata items, and each instance carries status, dates, permissions, and milestone and stage
 * details. Instances turn their completed and due dates into local-time display strings. Metadata
 * values arrive as JSON strings and ParseStringConverter turns them into longs, writing them back
 * as strings.
 */
namespace Caltevia.ConsumerApi.Models
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    // This is the output object for the GET Milestone Activity list

    public class Milestones
    {
        [JsonProperty("MilestoneProcessInstanceId")]
        public long MilestoneProcessInstanceId { get; set; }
        [JsonProperty("MilestoneProcessId")]
        public long MilestoneProcessId { get; set; }
        [JsonProperty("ShortName")]
        public string ShortName { get; set; }
        [JsonProperty("Description")]
        public string Description { get; set; }
        /// <summary>
        /// Stays null when the JSON lacks the key; no empty list is made.
        /// </summary>
        [JsonProperty("MilestoneInstances")]
        public List<MilestoneInstance> MilestoneInstances { get; set; }
        [JsonProperty("MetadataItems")]
        public List<MetadataItem> MetadataItems { get; set; }
    }

    public class MetadataItem
    {
        [JsonProperty("MetadataTypeShortName")]
        public string MetadataTypeShortName { get; set; }
        /// <summary>
        /// The converter reads a JSON string such as "42" as 42 and writes 42 back out as "42".
        /// </summary>
        [JsonProperty("MetadataValue")]
        [JsonConverter(typeof(ParseStringConverter))]
        public long MetadataValue { get; set; }
    }

    public class MilestoneInstance
    {
        [JsonProperty("MilestoneInstanceId")]
        public long MilestoneInstanceId { get; set; }
        [JsonProperty("MilestoneStatusId")]
        public long MilestoneStatusId { get; set; }
        [JsonProperty("StatusShortName")]
        public string StatusShortName { get; set; }
        [JsonProperty("StatusDescription")]
        public string StatusDescription { get; set; }
        /// <summary>
        /// DateTimeOffset keeps the offset written in the JSON, and the display properties below
        /// apply it.
        /// </summary>
        [JsonProperty("CompletedDate")]
        public DateTimeOffset? CompletedDate { get; set; }
        [JsonProperty("DueDate")]
        public DateTimeOffset? DueDate { get; set; }
        /// <summary>
        /// Typed as object, so whatever JSON value arrives is held untyped.
        /// </summary>
        [JsonProperty("DelayReason")]
        public object DelayReason { get; set; }
        /// <summary>
        /// CanView and CanEdit are only carried; nothing in this class checks them.
        /// </summary>
        [JsonProperty("CanView")]
        public bool CanView { get; set; }
        [JsonProperty("CanEdit")]
        public bool CanEdit { get; set; }
        [JsonProperty("MilestoneId")]
        public long MilestoneId { get; set; }
        [JsonProperty("MilestoneShortName")]
        public string MilestoneShortName { get; set; }
        [JsonProperty("MilestoneSortOrder")]
        public long MilestoneSortOrder { get; set; }
        [JsonProperty("MilestoneDescription")]
        public string MilestoneDescription { get; set; }
        [JsonProperty("MileStoneHelpText")]
        public string MileStoneHelpText { get; set; }
        [JsonProperty("MilestoneProcessStageId")]
        public long MilestoneProcessStageId { get; set; }
        [JsonProperty("StageShortName")]
        public string StageShortName { get; set; }
        [JsonProperty("StageDescription")]
        public string StageDescription { get; set; }
        /// <summary>
        /// Sort orders are plain numbers here; no ordering is applied in this class.
        /// </summary>
        [JsonProperty("StageSortOrder")]
        public long StageSortOrder { get; set; }
        public string CompletedDateDisplayString
        {
            get
            {
                // A missing date gives an empty string with no prefix.
                if (!this.CompletedDate.HasValue)
                {
                    return string.Empty;
                }
                // UtcDateTime applies the offset. E.g. 10:00+02:00 is read as 08:00 UTC.
                var localDateTime = TimeZoneInfo.ConvertTimeFromUtc(this.CompletedDate.Value.UtcDateTime, TimeZoneInfo.Local);
                return "Completed: " + localDateTime.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// Works like CompletedDateDisplayString, with the prefix Due: instead.
        /// </summary>
        public string DueDateDisplayString
        {
            get
            {
                if (!this.DueDate.HasValue)
                {
                    return string.Empty;
                }
                // Conversion goes through UtcDateTime and then to the machine's local zone, so the
                // day shown depends on where the app runs.
                var localDateTime = TimeZoneInfo.ConvertTimeFromUtc(this.DueDate.Value.UtcDateTime, TimeZoneInfo.Local);
                var displayString = localDateTime.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                return !string.IsNullOrEmpty(displayString) ? "Due: " + displayString : displayString;
            }
        }
    }

    /// <summary>
    /// Converts between JSON strings and longs for members that name it in a JsonConverter
    /// attribute, which here is MetadataValue.
    /// </summary>
    internal class ParseStringConverter : JsonConverter
    {
        /// <summary>
        /// Both long and long? are accepted, so a nullable member could use the same converter.
        /// </summary>
        public override bool CanConvert(Type t) => t == typeof(long) || t == typeof(long?);

        public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
        {
            // A JSON null yields null, which only a long? target can hold.
            if (reader.TokenType == JsonToken.Null) return null;
            var value = serializer.Deserialize<string>(reader);
            long l;
            // TryParse uses integer rules for the current culture. "42" gives 42, while "4.2",
            // "abc", a null string or a value past long's range fails and reaches the throw below.
            if (long.TryParse(value, out l))
            {
                return l;
            }
            // Failure throws a plain Exception from inside deserialization.
            throw new Exception("Cannot unmarshal type long");
        }

        /// <summary>
        /// Output mirrors ReadJson, so a value read from "42" is written back as "42".
        /// </summary>
        public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
        {
            if (untypedValue == null)
            {
                // A null value goes out as a JSON null.
                serializer.Serialize(writer, null);
                return;
            }
            // This unboxing cast works only when the boxed value is a long; any other type throws
            // here.
            var value = (long)untypedValue;
            serializer.Serialize(writer, value.ToString());
            return;
        }
    }
}
