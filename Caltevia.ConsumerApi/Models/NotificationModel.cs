/*
 * Mirrors a push notification payload. It has an aps object in Apple's push layout, holding alert
 * title, subtitle and body, a badge count and a sound name, with a project id and a group id
 * beside it at the top level.
 */
namespace Caltevia.ConsumerApi.Models
{
	public class NotificationModel
	{
		[Newtonsoft.Json.JsonProperty("aps")]
		public ApsModel Aps { get; set; }
		[Newtonsoft.Json.JsonProperty("projectId")]
		public long ProjectId { get; set; }
        /// <summary>
        /// GroupId is a string, while ProjectId is a long.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("groupId")]
        public string GroupId { get; set; }
	}

	public class ApsModel
	{
		[Newtonsoft.Json.JsonProperty("alert")]
		public AlertModel Alert { get; set; }
		[Newtonsoft.Json.JsonProperty("badge")]
		public long Badge { get; set; }
		[Newtonsoft.Json.JsonProperty("sound")]
		public string Sound { get; set; }
	}

	public class AlertModel
	{
		[Newtonsoft.Json.JsonProperty("title")]
		public string Title { get; set; }
		[Newtonsoft.Json.JsonProperty("subtitle")]
		public string Subtitle { get; set; }
		[Newtonsoft.Json.JsonProperty("body")]
		public string Body { get; set; }
	}
}
