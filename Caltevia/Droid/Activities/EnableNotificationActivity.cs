using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Caltevia.DataObjects;
using Caltevia.Droid.Helpers;
using Caltevia.Helpers;

namespace Caltevia.Droid.Activities
{
    /// <summary>
    /// The notification opt-in page shown after the first sign-in. Either answer is stored and
    /// leads to the property list; Enable also registers the push token.
    /// </summary>
    [Activity(Label = "",
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class EnableNotificationActivity : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_enable_notification);

            ProgressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            FindViewById<TextView>(Resource.Id.notificationTitle).Text = CalteviaContent.PushNotification.HeaderTitle;
            FindViewById<TextView>(Resource.Id.notificationMessage).Text = CalteviaContent.PushNotification.Message;

            TextView enableView = FindViewById<TextView>(Resource.Id.notificationEnable);
            enableView.Text = CalteviaContent.PushNotification.Enable;
            enableView.Click += EnableView_Click;

            TextView notNowView = FindViewById<TextView>(Resource.Id.notificationNotNow);
            notNowView.Text = CalteviaContent.PushNotification.NotNow;
            notNowView.Click += NotNowView_Click;
        }

        /// <summary>
        /// async void because it is a click handler. The choice is stored before the token is sent,
        /// so it stands whatever the send does.
        /// </summary>
        private async void EnableView_Click(object sender, EventArgs e)
        {
            Settings.PushNotificationState = (int)PushNotificationState.Enabled;
            ShowProgressDialog(string.Empty);
            await CalteviaApplication.SendTokenOnServerAsync();
            DismissProgressDialog();
            OpenPropertyListPage();
        }

        /// <summary>
        /// Declining stores the choice too, and no token is sent.
        /// </summary>
        private void NotNowView_Click(object sender, EventArgs e)
        {
            Settings.PushNotificationState = (int)PushNotificationState.Disabled;
            OpenPropertyListPage();
        }

        private void OpenPropertyListPage()
        {
            var intent = new Intent(this, typeof(PropertyActivity));
            // ClearTop closes any activities above an existing PropertyActivity, and Finish
            // removes this page, so Back does not return to the opt-in.
            intent.AddFlags(ActivityFlags.ClearTop);
            StartActivity(intent);
            Finish();
        }
    }
}
