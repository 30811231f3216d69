/*
 * Holds client settings read from JSON: sign-in values such as client id, authority, scope and
 * redirect addresses, account-management links, an end-session link, a base address with an API
 * version, and a separate set of values for Android. It only carries the values. Nothing here
 * checks, defaults or combines them.
 */
namespace Caltevia.ConsumerApi.Models
{
    public class ConfigurationModel
    {
        /// <summary>
        /// The attribute is written fully qualified instead of through a using directive. Each JSON
        /// name matches its property name.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("ClientId")]
        public string ClientId { get; set; }
        [Newtonsoft.Json.JsonProperty("Authority")]
        public string Authority { get; set; }
        [Newtonsoft.Json.JsonProperty("RedirectUri")]
        public string RedirectUri { get; set; }
        [Newtonsoft.Json.JsonProperty("Scope")]
        public string Scope { get; set; }
        /// <summary>
        /// ClientSecret, like ClientId, RedirectUri, PostLogoutRedirectUri and AppCenterSecretKey,
        /// has an Android counterpart below. Nothing in this class picks between the two sets.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("ClientSecret")]
        public string ClientSecret { get; set; }
        [Newtonsoft.Json.JsonProperty("PostLogoutRedirectUri")]
        public string PostLogoutRedirectUri { get; set; }
        [Newtonsoft.Json.JsonProperty("Address")]
        public string Address { get; set; }
        [Newtonsoft.Json.JsonProperty("ChangePasswordUrl")]
        public string ChangePasswordUrl { get; set; }
        [Newtonsoft.Json.JsonProperty("ChangeEmailUrl")]
        public string ChangeEmailUrl { get; set; }
        [Newtonsoft.Json.JsonProperty("EndSessionUrl")]
        public string EndSessionUrl { get; set; }
        [Newtonsoft.Json.JsonProperty("AppCenterSecretKey")]
        public string AppCenterSecretKey { get; set; }
        /// <summary>
        /// BaseUrl and ConsumerApiVersion are separate strings. No code here joins them into an
        /// address.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("BaseUrl")]
        public string BaseUrl { get; set; }
        [Newtonsoft.Json.JsonProperty("ConsumerApiVersion")]
        public string ConsumerApiVersion { get; set; }
        /// <summary>
        /// From here on, the Android properties mirror the general ones above under their own JSON
        /// names, so both sets can sit in one document.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("AndroidClientId")]
        public string AndroidClientId { get; set; }
        [Newtonsoft.Json.JsonProperty("AndroidClientSecret")]
        public string AndroidClientSecret { get; set; }
        [Newtonsoft.Json.JsonProperty("AndroidRedirectUri")]
        public string AndroidRedirectUri { get; set; }
        [Newtonsoft.Json.JsonProperty("AndroidPostLogoutRedirectUri")]
        public string AndroidPostLogoutRedirectUri { get; set; }
        [Newtonsoft.Json.JsonProperty("AndroidAppCenterSecretKey")]
        public string AndroidAppCenterSecretKey { get; set; }
    }
}
