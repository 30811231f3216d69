namespace Caltevia.ConsumerApi.Models
{
    // This is the input object for the POST to register device for push notifiations
    public class RegisterForPushNotificationModel
    {
        /// <summary>
        /// No JsonProperty attributes, so the JSON names are the property names as declared.
        /// </summary>
        public string RegistrationToken { get; set; }
        public string DeviceType { get; set; }
    }
}
