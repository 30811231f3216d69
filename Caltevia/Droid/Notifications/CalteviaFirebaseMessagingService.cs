using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Firebase.Messaging;
using Caltevia.Droid.Helpers;

namespace Caltevia.Droid.Notifications
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class CalteviaFirebaseMessagingService : FirebaseMessagingService
    {
        // Not read anywhere in this class.
        const string TAG = "CalteviaFirebaseMessagingService";
        private static readonly Random RandomInstance = new Random();

        public override void OnNewToken(String token)
        {
            base.OnNewToken(token);
            Settings.PushNotificationToken = token;
        }

        // The badge broadcast is sent before the notification is built, so the badge refreshes
        // even if posting the notification fails.
        public override void OnMessageReceived(RemoteMessage message)
        {
            // Sending broadcast to update the message notification badge count in MainView if we are displaying another ViewFragment
            Intent intent = new Intent("badge-update-receiver");
            LocalBroadcastManager.GetInstance(this).SendBroadcast(intent);

            // GetNotification() is null for data-only messages; SendNotification then uses the app
            // name as the title and no text.
            SendNotification(message.GetNotification(), message.Data);
        }

        void SendNotification(RemoteMessage.Notification notification, IDictionary<string, string> data)
        {
            var intent = new Intent(this, typeof(SplashActivity));
            // Every data pair is copied onto the SplashActivity intent, so the app can route the
            // tap from those values.
            foreach (var key in data.Keys)
            {
                intent.PutExtra(key, data[key]);
            }

            // A random request code gives each notification its own PendingIntent; with one shared
            // code, later notifications would replace the extras of earlier ones.
            var pendingIntent = PendingIntent.GetActivity(this, RandomInstance.Next(), intent, PendingIntentFlags.OneShot);
            var defaultSoundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
            // This channel id must match the one created below on Android O and later, or the
            // notification is not shown there.
            var notificationBuilder = new NotificationCompat.Builder(this, "caltevia_notification_channel")
                .SetSmallIcon(Resource.Drawable.icon)
                .SetContentTitle(string.IsNullOrWhiteSpace(notification?.Title) ? GetString(Resource.String.app_name) : notification.Title)
                .SetContentText(notification?.Body)
                .SetColor(ContextCompat.GetColor(this, Resource.Color.lanrenor_blue))
                .SetStyle(new NotificationCompat.BigTextStyle().BigText(notification?.Body))
                .SetAutoCancel(true)
                .SetSound(defaultSoundUri)
                .SetPriority((int)NotificationPriority.Max)
                .SetNumber(int.TryParse(intent.GetStringExtra("badge"), out var badge) ? badge : 0) // can only use this to add a consecutive numbered badge in the top right corner of the icon in the app drawer, a custom badge count could not be applied.
                .SetContentIntent(pendingIntent);

            var notificationManager = NotificationManager.FromContext(this);
            if (notificationManager == null)
            {
                return;
            }
            // create default notification channel
            if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                NotificationChannel channel = new NotificationChannel("caltevia_notification_channel",
                                                      "Alerts",
                                                      NotificationImportance.Max)
                {
                    Description = "caltevia_notification_messages"
                };

                // fcm default notification supports only the first declared notification channel, so we create a placeholder channel
                NotificationChannel defaultChannel = new NotificationChannel("fcm_fallback_notification_channel",
                                                                  "Miscellaneous",
                                                                  NotificationImportance.Max)
                {
                    Description = "fcm_fallback_notification_messages"
                };

                notificationManager?.CreateNotificationChannel(channel);
                notificationManager?.CreateNotificationChannel(defaultChannel);
            }

            notificationManager?.Notify(GenerateRandomId(), notificationBuilder.Build());
        }

        int GenerateRandomId()
        {
            // The cast binds before the division, so Ticks is cut to 32 bits first. The result can
            // be negative, and the modulo by int.MaxValue leaves it unchanged.
            return (int)DateTime.Now.Ticks / 1000 % Int32.MaxValue;
        }
    }
}
