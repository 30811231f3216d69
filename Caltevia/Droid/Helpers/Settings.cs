using Caltevia.ConsumerApi.Models;
using Newtonsoft.Json;
using Plugin.Settings;

namespace Caltevia.Droid.Helpers
{
    /// <summary>
    /// The app's stored settings: tokens, the chosen property and chat group, push state and the
    /// unsent chat drafts, kept through CrossSettings so they survive a restart.
    /// </summary>
    public static class Settings
    {
        private const string AccessTokenKey = "access_token";
        private const string RefreshTokenKey = "refresh_token";
        private const string IdentityTokenKey = "identity_token";
        private const string AccessTokenExpirationKey = "access_token_expiration";
        private const string ProjectIdKey = "project_id";
        private const string MessageGroupIdKey = "message_group_id";
        private const string CurrentPropertyKey = "current_property";
        private const string PushNotificationTokenKey = "push_notification_token";
        private const string PushNotificationStateKey = "push_notification_state";
        private const string IsPushNotificationTokenUpdatedOnServerKey = "is_push_notification_token_updated_on_server";
        private const string KeepMoreNavItemSelectedKey = "keep_more_nav_item_selected";
        private const string TypedMessageKeyPrefix = "typed_message_";

        private static ISettings AppSettings => CrossSettings.Current;

        public static string AccessToken
        {
            get => AppSettings.GetValueOrDefault(AccessTokenKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(AccessTokenKey, value);
        }

        public static string RefreshToken
        {
            get => AppSettings.GetValueOrDefault(RefreshTokenKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(RefreshTokenKey, value);
        }

        public static string IdentityToken
        {
            get => AppSettings.GetValueOrDefault(IdentityTokenKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(IdentityTokenKey, value);
        }

        public static string AccessTokenExpiration
        {
            get => AppSettings.GetValueOrDefault(AccessTokenExpirationKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(AccessTokenExpirationKey, value);
        }

        public static int ProjectId
        {
            get => AppSettings.GetValueOrDefault(ProjectIdKey, 0);
            set => AppSettings.AddOrUpdateValue(ProjectIdKey, value);
        }

        /// <summary>
        /// A chat group waiting to be opened by the Messages tab; 0 when none is waiting.
        /// </summary>
        public static int MessageGroupId
        {
            get => AppSettings.GetValueOrDefault(MessageGroupIdKey, 0);
            set => AppSettings.AddOrUpdateValue(MessageGroupIdKey, value);
        }

        public static string PushNotificationToken
        {
            get => AppSettings.GetValueOrDefault(PushNotificationTokenKey, string.Empty);
            set => AppSettings.AddOrUpdateValue(PushNotificationTokenKey, value);
        }

        public static int PushNotificationState
        {
            get => AppSettings.GetValueOrDefault(PushNotificationStateKey, (int)DataObjects.PushNotificationState.Unknown);
            set => AppSettings.AddOrUpdateValue(PushNotificationStateKey, value);
        }

        public static bool IsPushNotificationTokenUpdatedOnServer
        {
            get => AppSettings.GetValueOrDefault(IsPushNotificationTokenUpdatedOnServerKey, false);
            set => AppSettings.AddOrUpdateValue(IsPushNotificationTokenUpdatedOnServerKey, value);
        }

        /// <summary>
        /// Set before More is selected in code, so the home screen keeps More highlighted instead
        /// of opening the More menu.
        /// </summary>
        public static bool KeepMoreNavItemSelected
        {
            get => AppSettings.GetValueOrDefault(KeepMoreNavItemSelectedKey, false);
            set => AppSettings.AddOrUpdateValue(KeepMoreNavItemSelectedKey, value);
        }

        /// <summary>
        /// Stores the chosen property as JSON, as PropertyActivity serialises it.
        /// </summary>
        public static void SetCurrentProperty(string json)
        {
            AppSettings.AddOrUpdateValue(CurrentPropertyKey, json);
        }

        public static ConsumerProperty GetCurrentProperty()
        {
            return JsonConvert.DeserializeObject<ConsumerProperty>(AppSettings.GetValueOrDefault(CurrentPropertyKey, string.Empty));
        }

        public static string GetTypedMessage(int groupId)
        {
            return AppSettings.GetValueOrDefault(TypedMessageKeyPrefix + groupId, string.Empty);
        }

        public static void SetTypedMessage(int groupId, string text)
        {
            AppSettings.AddOrUpdateValue(TypedMessageKeyPrefix + groupId, text);
        }

        /// <summary>
        /// Clears everything on sign-out except the push token, which belongs to the device and is
        /// issued only once; it is registered again after the next sign-in.
        /// </summary>
        public static void ClearAllSettings()
        {
            string pushNotificationToken = PushNotificationToken;
            AppSettings.Clear();
            PushNotificationToken = pushNotificationToken;
        }
    }
}
