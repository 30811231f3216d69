/*
 * Launcher activity that decides where the user goes when the app opens. A notification tap is
 * routed straight to the home or property screens, a logout hand-off shows a login prompt, and a
 * duplicate launcher instance simply finishes. Otherwise it uses the stored access token or runs
 * an OIDC authorization code login in a browser, then opens the enable-notification screen or the
 * property list. The static IsCallbackReceived and IsLogout flags are shared across instances and
 * decide, in OnStart and OnStop, whether the login prompt or the progress bar is visible.
 */
#region

using System;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using IdentityModel.Client;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using Microsoft.AppCenter.Crashes;
using Caltevia.Droid.Helpers;
using Caltevia.DataObjects;
using Caltevia.Helpers;
using static Caltevia.Helpers.Appsettings;
using Akavache;
using Exception = System.Exception;
using Result = Android.App.Result;

#endregion

namespace Caltevia.Droid
{
    /// <summary>
    /// The listed configuration changes do not recreate the activity, so rotating during login does
    /// not rerun OnCreate; SingleTask keeps one instance in its task.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/SplashTheme", MainLauncher = true,
        LaunchMode = LaunchMode.SingleTask,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class SplashActivity : BaseActivity
    {
        /// <summary>
        /// Intent extra key; when it is true, OnCreate shows the login prompt instead of starting a
        /// login.
        /// </summary>
        public const string ArgIsNotOpenLoginPageAfterLogout = "isNotOpenLoginPageAfterLogout";

        private const string TAG = "SplashActivity";

        private TextView messageView;

        private TextView loginButtonView;

        /// <summary>
        /// Public and static, so it keeps its value across instances in the process; reset to false
        /// at the start of each login attempt and on the logout path.
        /// </summary>
        public static bool IsCallbackReceived { get; set; }

        /// <summary>
        /// Decides whether OnStop fills the prompt with the loginToday message or leaves it empty.
        /// </summary>
        private static bool IsLogout { get; set; }

        /// <summary>
        /// Base OnCreate runs first for orientation and AppCenter; ProgressBar and ErrorBar are
        /// assigned next so the inherited show and dismiss helpers act on this layout.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.SetContentView(Resource.Layout.activity_splash);
            this.ProgressBar = this.FindViewById<ProgressBar>(Resource.Id.progressBar);
            this.ErrorBar = this.FindViewById<LinearLayout>(Resource.Id.linearLayout1);
            this.messageView = this.FindViewById<TextView>(Resource.Id.textViewMessage);
            this.loginButtonView = this.FindViewById<TextView>(Resource.Id.textViewContinue);
            this.loginButtonView.Click += this.LoginButtonView_Click;

            // A notification tap takes priority: it is handled from the stored token without
            // starting a login.
            if (this.Intent.HasExtra("notificationType"))
            {
                this.OnHandleNotification(this.Intent);
                return;
            }

            if (this.Intent.HasExtra(ArgIsNotOpenLoginPageAfterLogout) &&
                this.Intent.GetBooleanExtra(ArgIsNotOpenLoginPageAfterLogout, false))
            {
                IsLogout = true;
                IsCallbackReceived = false;
                this.OpenLoginView(this.Resources.GetString(Resource.String.loginToday));
                return;
            }

            // When launched from the launcher while another activity is already the task root,
            // this instance finishes and leaves the running task as it is.
            if (!this.IsTaskRoot
                && this.Intent.HasCategory(Intent.CategoryLauncher)
                && this.Intent.Action != null
                && this.Intent.Action.Equals(Intent.ActionMain))
            {
                this.Finish();
                return;
            }

            // Reached only on a normal cold start.
            await this.DoUserLoginAsync();
        }

        protected override void OnStart()
        {
            base.OnStart();
            // When the flag is set, the login prompt is replaced by the progress bar as the
            // activity becomes visible again.
            if (IsCallbackReceived)
            {
                this.DismissLoginView();
            }
        }

        protected override void OnStop()
        {
            // Every stop restores the prompt and its button, so coming back without the flag set
            // leaves a way to retry.
            string message = IsLogout ? this.Resources.GetString(Resource.String.loginToday) : string.Empty;
            this.OpenLoginView(message);
            base.OnStop();
        }

        private async void LoginButtonView_Click(object sender, EventArgs e)
        {
            // The old error is hidden before a new attempt so stale text does not stay on screen.
            this.DismissErrorBar();
            await this.DoUserLoginAsync();
        }

        private async Task DoUserLoginAsync()
        {
            // Both flags are cleared and the progress bar shown before any branch, so each branch
            // starts from the same state.
            IsLogout = false;
            IsCallbackReceived = false;
            this.DismissLoginView();

            // A stored token skips network checks and any refresh, and goes straight to routing.
            if (!string.IsNullOrEmpty(Settings.AccessToken))
            {
                this.DecideUserJourney();
                return;
            }

            // Offline, the error bar shows the ServiceUnavailable message and the retry button,
            // and no login is attempted.
            if (!AppHelper.IsNetworkAvailable(this))
            {
                this.OpenLoginErrorView(HttpStatusCode.ServiceUnavailable,
                    Utility.GetErrorMessageforStatusCode(HttpStatusCode.ServiceUnavailable));
                return;
            }


            await CalteviaApplication.SendTokenOnServerAsync();
            // The token is empty at this point, so CheckAccessToken takes its interactive login
            // branch.
            await this.CheckAccessToken();
            this.DecideUserJourney();
        }

        /// <summary>
        /// Empty token: runs the browser login. Otherwise refreshes only when
        /// CheckIfRefreshTokenHasExpired reports true.
        /// </summary>
        private async Task CheckAccessToken()
        {
            if (string.IsNullOrEmpty(Settings.AccessToken))
            {
                await this.LoginUserAsync(this);
            }
            else
            {
                if (CalteviaApplication.CheckIfRefreshTokenHasExpired())
                {
                    await CalteviaApplication.RefreshAccessTokenAsync();
                }
            }
        }

        /// <summary>
        /// Routing order: no token shows the error view with the message for status 0; an unknown
        /// push notification state opens the enable-notification screen; anything else opens the
        /// property list.
        /// </summary>
        private void DecideUserJourney()
        {
            if (string.IsNullOrWhiteSpace(Settings.AccessToken))
            {
                this.OpenLoginErrorView(default(HttpStatusCode),
                    Utility.GetErrorMessageforStatusCode(default(HttpStatusCode)));
            }
            else if (Settings.PushNotificationState == (int) PushNotificationState.Unknown)
            {
                this.OpenEnableNotificationPage();
            }
            else
            {
                this.OpenPropertyListPage();
            }
        }

        private void OpenLoginErrorView(HttpStatusCode statusCode, string message)
        {
            this.ShowErrorBar(statusCode, message);
            // Invisible rather than Gone keeps the message's layout space so the button does not
            // move.
            this.messageView.Visibility = ViewStates.Invisible;
            this.loginButtonView.Visibility = ViewStates.Visible;
            this.DismissProgressDialog();
        }

        private void OpenLoginView(string messageText)
        {
            this.messageView.Text = messageText;
            this.messageView.Visibility = ViewStates.Visible;
            this.loginButtonView.Visibility = ViewStates.Visible;
            this.DismissProgressDialog();
        }

        private void DismissLoginView()
        {
            this.messageView.Text = string.Empty;
            this.messageView.Visibility = ViewStates.Invisible;
            this.loginButtonView.Visibility = ViewStates.Invisible;
            // The message argument is empty; only the progress bar's visibility matters here.
            this.ShowProgressDialog(string.Empty);
        }

        private void OpenEnableNotificationPage()
        {
            var intent = new Intent(this, typeof(Activities.EnableNotificationActivity));
            this.RedirectUser(intent);
        }

        private void OpenPropertyListPage()
        {
            var intent = new Intent(this, typeof(PropertyActivity));
            this.RedirectUser(intent);
        }

        private void OpenHomePage(int index)
        {
            var intent = new Intent(this, typeof(Activities.HomeActivity));
            // The extra navigation_index carries the HomeActivity tab to open.
            intent.PutExtra("navigation_index", index);
            this.RedirectUser(intent);
        }

        private void RedirectUser(Intent intent)
        {
            // ClearTop plus Finish keeps the splash screen out of the back stack after routing.
            intent.AddFlags(ActivityFlags.ClearTop);
            this.StartActivity(intent);
            this.Finish();
        }

        private void OnHandleNotification(Intent intent)
        {
            // Without a token the notification cannot be opened, so the error view with its retry
            // button is shown.
            if (string.IsNullOrWhiteSpace(Settings.AccessToken))
            {
                this.OpenLoginErrorView(default(HttpStatusCode),
                    Utility.GetErrorMessageforStatusCode(default(HttpStatusCode)));
                return;
            }

            int? projectId = null;
            int? groupId = null;
            int? badge = null;
            var notificationType = string.Empty;
            if (intent.HasExtra("projectId"))
            {
                // projectId and groupId arrive as string extras. One that is empty or not a
                // number is taken as absent.
                projectId = int.TryParse(intent.GetStringExtra("projectId"), out var project) ? project : (int?)null;
            }

            if (intent.HasExtra("groupId"))
            {
                groupId = int.TryParse(intent.GetStringExtra("groupId"), out var group) ? group : (int?)null;
            }

            if (intent.HasExtra("badge"))
            {
                badge = intent.GetIntExtra("badge", 0);
            }

            if (intent.HasExtra("notificationType"))
            {
                notificationType = intent.GetStringExtra("notificationType");
            }

            // An absent projectId is stored as 0, and the property list opens; for example
            // projectId "12" with groupId "5" stores 12 and MessageGroupId 5, then opens the
            // message tab.
            Settings.ProjectId = projectId ?? 0;

            if (projectId == null)
            {
                this.OpenPropertyListPage();
            }
            else
            {
                // The feed tab is used for property feed updates and whenever no group is given;
                // the message tab is used when a message group is known, whose id is stored first
                // for that screen to read.
                if (notificationType == "propertyfeed_update" || groupId == null)
                {
                    this.OpenHomePage((int)Activities.HomeActivity.TabEnum.HomeTab);
                }
                else
                {
                    Settings.MessageGroupId = (int) groupId;
                    this.OpenHomePage((int)Activities.HomeActivity.TabEnum.MessageTab);
                }
            }
        }

        /// <summary>
        /// The context is cast to an Activity for the browser, so callers must pass an activity.
        /// </summary>
        private async Task LoginUserAsync(Context context)
        {
            var options = new OidcClientOptions()
            {
                Authority = Configuration.Authority,
                ClientId = Configuration.AndroidClientId, // The OIDC client ID
                ClientSecret = Configuration.AndroidClientSecret, // The OIDC client secret
                Scope = Configuration.Scope,
                RedirectUri = Configuration.AndroidRedirectUri, // The URI to redirect to after login
                ResponseMode = OidcClientOptions.AuthorizeResponseMode.Redirect,
                Flow = OidcClientOptions.AuthenticationFlow.AuthorizationCode,
                PostLogoutRedirectUri = Configuration.AndroidPostLogoutRedirectUri, // The URI to redirect after log out
                Browser = new ChromeCalteviaWebView((Android.App.Activity) context),
                Policy = new Policy()
                {
                    RequireAccessTokenHash = false,
                    Discovery = new DiscoveryPolicy()
                    {
                        RequireHttps = true,
                    },
                },
            };

            try
            {
                var client = new OidcClient(options);
                var result = await client.LoginAsync(new LoginRequest());

                // An error result returns quietly and leaves the token empty, so DecideUserJourney
                // then shows the error view.
                if (result.IsError)
                {
                    return;
                }

                Settings.AccessToken = result.AccessToken;
                Settings.RefreshToken = result.RefreshToken;
                Settings.IdentityToken = result.IdentityToken;
                // Invariant culture keeps the stored expiration format independent of the device
                // locale.
                Settings.AccessTokenExpiration = result.AccessTokenExpiration.ToString(CultureInfo.InvariantCulture);
                await CalteviaApplication.SendTokenOnServerAsync();
            }
            catch (UnauthorizedAccessException uae)
            {
                Console.WriteLine($"Unauthorized access: {uae}");
            }
            catch (UriFormatException mue)
            {
                Console.WriteLine($"URI is not well formatted: {mue}");
            }
            catch (ArgumentException ae)
            {
                Console.WriteLine($"Passing arguments are not valid: {ae}");
            }
            catch (Exception exception)
            {
                Console.WriteLine($"{exception.Message}");
            }
        }
    }
}
