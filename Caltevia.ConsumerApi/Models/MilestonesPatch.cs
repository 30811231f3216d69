/*
 * Describes an update to one milestone instance within a project, and turns it to and from JSON.
 * FromJson and the ToJson extension both use Converter.Settings, so reading and writing treat
 * metadata keys and dates the same way.
 */
namespace Caltevia.ConsumerApi.Models
{
    using System;
    using System.Globalization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public class MilestonesPatch
    {
        [JsonProperty("ProjectId")]
        public long ProjectId { get; set; }
        [JsonProperty("ConsumerId")]
        public long ConsumerId { get; set; }
        [JsonProperty("MilestoneProcessInstanceId")]
        public long MilestoneProcessInstanceId { get; set; }
        [JsonProperty("MilestoneInstanceId")]
        public long MilestoneInstanceId { get; set; }
        [JsonProperty("Status")]
        public string Status { get; set; }
        /// <summary>
        /// Not nullable, so if the JSON lacks this key it stays at the default value, not null.
        /// </summary>
        [JsonProperty("CompletedDate")]
        public DateTimeOffset CompletedDate { get; set; }

        /// <summary>
        /// Takes the settings below, not the serializer defaults.
        /// </summary>
        public static MilestonesPatch FromJson(string json) => JsonConvert.DeserializeObject<MilestonesPatch>(json, Caltevia.ConsumerApi.Models.Converter.Settings);
    }

    public static class Serialize
    {
        /// <summary>
        /// An extension method, so callers write patch.ToJson().
        /// </summary>
        public static string ToJson(this MilestonesPatch self) => JsonConvert.SerializeObject(self, Caltevia.ConsumerApi.Models.Converter.Settings);
    }

    internal static class Converter
    {
        /// <summary>
        /// MetadataPropertyHandling.Ignore treats $-prefixed keys such as $type as ordinary
        /// properties. DateParseHandling.None keeps date-like strings as strings until a typed
        /// member reads them. The ISO converter with AssumeUniversal reads a date with no offset as
        /// UTC.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters = { new IsoDateTimeConverter { DateTimeStyles = DateTimeStyles.AssumeUniversal } },
        };
    }
}
