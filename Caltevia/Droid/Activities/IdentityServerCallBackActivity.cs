/*
 * Receives browser redirects to the app's custom scheme with host callback or logout. It closes
 * itself at once and passes the full redirect URI string to the application's mediator, so the
 * sign-in or sign-out flow waiting on it can continue.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using IdentityModel.OidcClient;

namespace Caltevia.Droid.Activities
{
    [Activity(Label = "IdentityServerCallBackActivity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    [IntentFilter(new[] { Intent.ActionView },
    Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
             DataScheme = "uk.co.alriria.mioconsumer.android", DataHost = "callback")]

    [IntentFilter(new[] { Intent.ActionView },
    Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
    DataScheme = "uk.co.alriria.mioconsumer.android", DataHost = "logout")]
    public class IdentityServerCallBackActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Finish only schedules the close and OnCreate keeps running, so the Send below still
            // runs with this activity's Intent.
            Finish();

            CalteviaApplication.Mediator.Send(Intent.DataString);
        }
    }
}
