/*
 * Android application class that tracks the current activity and holds static helpers for account
 * and session work. The change-password and change-email flows open a page in a browser, then
 * inspect the returned response for an action marker and a success flag to choose which dialog to
 * show. Logout, token refresh and push-token registration all read and write the shared Settings
 * store. RefreshAccessTokenAsync writes the expiration string that CheckIfRefreshTokenHasExpired
 * later parses. SendTokenOnServerAsync does nothing until both an access token and a push token
 * are stored.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Globalization;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.OS;
using Android.Runtime;
using Akavache;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using IdentityModel.OidcClient.Results;
using Caltevia.Droid.Helpers;
using Caltevia.Helpers;
using Appsettings = Caltevia.Helpers.Appsettings;
using Caltevia.ViewModels;
using Settings = Caltevia.Droid.Helpers.Settings;
using IdentityModel.Client;

namespace Caltevia.Droid
{
    [Application]
    public class CalteviaApplication : Application, Application.IActivityLifecycleCallbacks
    {
        #region Variables
        /// <summary>
        /// Created once, the first time the class is used, and shared by every caller; the property
        /// has no setter.
        /// </summary>
        public static ActivityMediator Mediator { get; } = new ActivityMediator();
        #endregion

        #region Constructors
        /// <summary>
        /// Xamarin.Android needs this handle constructor to create the managed object for the
        /// Java-side application instance.
        /// </summary>
        public CalteviaApplication(IntPtr handle, JniHandleOwnership transer) : base(handle, transer)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sends the URL-encoded access token and return URL as query values, so a token such as
        /// "a+b" goes out as "a%2Bb". The context must be an Activity, or the cast throws. On
        /// failure the "try again" button calls this method again, and each failed attempt offers
        /// another retry.
        /// </summary>
        public static async Task ChangePasswordAsync(Context context)
        {
            string accessToken = WebUtility.UrlEncode(Settings.AccessToken);
            string redirectUri = WebUtility.UrlEncode(Appsettings.Configuration.AndroidRedirectUri);
            string url = $"{Appsettings.Configuration.ChangePasswordUrl}?access_token={accessToken}&return_url={redirectUri}";
            ChromeCalteviaWebView browser = new ChromeCalteviaWebView((Activity)context);

            BrowserResult browserResult = await browser.InvokeAsync(new BrowserOptions(url, url));
            string result = browserResult.Response;

            // The check is a plain substring match on the browser response. Any response without
            // this marker ends the method with no dialog.
            if (result.Contains("user_action=changepassword"))
            {
                bool isSuccess = result.Contains("is_success=true");
                string message = isSuccess ? CalteviaContent.ChangePassword.ChangePasswordSuccess : CalteviaContent.SomethingWentWrong;

                if (isSuccess)
                {
                    // OK is wired to DialogNegativeHandler, so it only dismisses the dialog. No
                    // handler is passed for the second button.
                    AppHelper.ShowConfirmDialog(context, CalteviaContent.ChangePassword.Title, message, Droid.Resource.String.ok, Droid.Resource.String.cancel, DialogNegativeHandler, null);
                }
                else
                {
                    AppHelper.ShowConfirmDialog(
                        context,
                        CalteviaContent.ChangePassword.Title,
                        message,
                        Droid.Resource.String.try_again,
                        Droid.Resource.String.cancel,
                        async (s, args) => { await ChangePasswordAsync(context); },
                        DialogNegativeHandler);
                }
            }
        }

        /// <summary>
        /// Same flow as ChangePasswordAsync, but it uses ChangeEmailUrl and the
        /// "user_action=changeemail" marker. Its retry button calls this method again.
        /// </summary>
        public static async Task ChangeEmailAddressAsync(Context context)
        {
            string accessToken = WebUtility.UrlEncode(Settings.AccessToken);
            string redirectUri = WebUtility.UrlEncode(Appsettings.Configuration.AndroidRedirectUri);
            string url = $"{Appsettings.Configuration.ChangeEmailUrl}?access_token={accessToken}&return_url={redirectUri}";
            ChromeCalteviaWebView browser = new ChromeCalteviaWebView((Activity)context);

            BrowserResult browserResult = await browser.InvokeAsync(new BrowserOptions(url, url));
            string result = browserResult.Response;

            if (result.Contains("user_action=changeemail"))
            {
                bool isSuccess = result.Contains("is_success=true");
                string message = isSuccess ? CalteviaContent.ChangeEmail.ChangeEmailSuccess : CalteviaContent.SomethingWentWrong;

                if (isSuccess)
                {
                    AppHelper.ShowConfirmDialog(context, CalteviaContent.ChangeEmail.Title, message, Droid.Resource.String.ok, Droid.Resource.String.cancel, DialogNegativeHandler, null);
                }
                else
                {
                    AppHelper.ShowConfirmDialog(
                        context,
                        CalteviaContent.ChangeEmail.Title,
                        message,
                        Droid.Resource.String.try_again,
                        Droid.Resource.String.cancel,
                        async (s, args) => { await ChangeEmailAddressAsync(context); },
                        DialogNegativeHandler);
                }
            }
        }

        /// <summary>
        /// Used as the click handler that closes a dialog. A sender that isn't a Dialog is ignored.
        /// </summary>
        public static void DialogNegativeHandler(object sender, DialogClickEventArgs e)
        {
            if (sender is Dialog dialog)
            {
                dialog.Dismiss();
            }
        }

        /// <summary>
        /// Logs out through the OIDC end-session flow in the browser, sending the stored identity
        /// token as the hint. Discovery allows non-HTTPS authorities. Every exception is written to
        /// the console and swallowed, so callers can't tell a failed logout from a successful one.
        /// </summary>
        public static async Task LogoutUserAsync(Context context)
        {
            OidcClientOptions options = new OidcClientOptions
            {
                Authority = Appsettings.Configuration.Authority,
                ClientId = Appsettings.Configuration.AndroidClientId,
                ClientSecret = Appsettings.Configuration.AndroidClientSecret,
                Scope = Appsettings.Configuration.Scope,
                RedirectUri = Appsettings.Configuration.AndroidRedirectUri,
                ResponseMode = OidcClientOptions.AuthorizeResponseMode.Redirect,
                Flow = OidcClientOptions.AuthenticationFlow.AuthorizationCode,
                PostLogoutRedirectUri = Appsettings.Configuration.AndroidPostLogoutRedirectUri,
                Browser = new ChromeCalteviaWebView((Activity)context),
                Policy = new Policy
                {
                    RequireAccessTokenHash = false,
                    Discovery = new DiscoveryPolicy { RequireHttps = false }
                }
            };
            try
            {
                OidcClient client = new OidcClient(options);
                LogoutRequest request = new LogoutRequest { IdTokenHint = Settings.IdentityToken };
                LogoutResult result = await client.LogoutAsync(request);

                // On a logout error, the stored tokens and settings stay unchanged.
                if (result.IsError)
                {
                    return;
                }

                // The token arguments are read before ClearAllSettings runs, so deregistration
                // still gets them. The call is not awaited, so it can still be running when the
                // settings are cleared.
                DeRegisterDeviceTokenOnServer(Settings.PushNotificationToken, Settings.AccessToken);

                Settings.ClearAllSettings();
            }
            catch (UnauthorizedAccessException uaex)
            {
                Console.WriteLine($"Unauthorized access: {uaex}");
            }
            catch (UriFormatException ufex)
            {
                Console.WriteLine($"URI is not well formatted: {ufex}");
            }
            catch (ArgumentException aex)
            {
                Console.WriteLine($"Passing arguments are not valid: {aex}");
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
            }
        }

        /// <summary>
        /// Swaps the stored refresh token for new tokens. Exceptions are logged and swallowed,
        /// which leaves Settings unchanged.
        /// </summary>
        public static async Task RefreshAccessTokenAsync()
        {
            try
            {
                OidcClientOptions options = new OidcClientOptions
                {
                    Authority = Appsettings.Configuration.Authority,
                    ClientId = Appsettings.Configuration.AndroidClientId,
                    ClientSecret = Appsettings.Configuration.AndroidClientSecret,
                    Scope = Appsettings.Configuration.Scope,
                    RedirectUri = Appsettings.Configuration.AndroidRedirectUri,
                    PostLogoutRedirectUri = Appsettings.Configuration.AndroidPostLogoutRedirectUri,
                    RefreshTokenInnerHttpHandler = new HttpClientHandler()
                };

                OidcClient client = new OidcClient(options);

                RefreshTokenResult result = await client.RefreshTokenAsync(Settings.RefreshToken);

                if (result.IsError)
                {
                    // Only the access token is blanked; the refresh token is kept. A blank access
                    // token makes SendTokenOnServerAsync return early.
                    Settings.AccessToken = string.Empty;
                    return;
                }

                Settings.AccessToken = result.AccessToken;
                Settings.RefreshToken = result.RefreshToken;
                Settings.IdentityToken = result.IdentityToken;

                int expiresIn = result.ExpiresIn;
                // Stores local time. For example, ExpiresIn 3600 received at 10:00 stores 11:00.
                // CheckIfRefreshTokenHasExpired compares this against local DateTime.Now.
                DateTime tokenExpiration = DateTime.Now.AddSeconds(expiresIn);
                // The invariant culture here must match the culture used by the parse in
                // CheckIfRefreshTokenHasExpired, or the value can be misread.
                Settings.AccessTokenExpiration = tokenExpiration.ToString(CultureInfo.InvariantCulture);
            }
            catch (UnauthorizedAccessException uaex)
            {
                Console.WriteLine($"Unauthorized access: {uaex}");
            }
            catch (UriFormatException ufex)
            {
                Console.WriteLine($"URI is not well formatted: {ufex}");
            }
            catch (ArgumentException aex)
            {
                Console.WriteLine($"Passing arguments are not valid: {aex}");
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
            }
        }

        /// <summary>
        /// Registers the push token with the server at most once per success.
        /// </summary>
        public static async Task SendTokenOnServerAsync()
        {
            if (string.IsNullOrWhiteSpace(Settings.AccessToken) || string.IsNullOrWhiteSpace(Settings.PushNotificationToken))
            {
                return;
            }

            // Registers only when the state is Enabled and no earlier call has succeeded. A failed
            // call leaves the flag false, so the next call tries again.
            if (Settings.PushNotificationState == (int)DataObjects.PushNotificationState.Enabled && !Settings.IsPushNotificationTokenUpdatedOnServer)
            {
                RegisterPNTokenViewModel registerPNToken = new RegisterPNTokenViewModel(Settings.AccessToken);

                // "Android" is sent as the platform value for this registration.
                bool isUpdateSuccess = await registerPNToken.Register(Settings.PushNotificationToken, "Android");

                // A false result leaves the flag false, so the next call tries again.
                Settings.IsPushNotificationTokenUpdatedOnServer = isUpdateSuccess;
            }
        }

        /// <summary>
        /// Compares now with the stored access-token expiration. The moment of expiry itself counts
        /// as expired: equal times give a Compare result of 0, which returns true. DateTime.Parse
        /// throws if the stored string is null, empty or not a date, and this method does not catch
        /// it.
        /// </summary>
        public static bool CheckIfRefreshTokenHasExpired()
        {
            string tokenExpiration = Settings.AccessTokenExpiration;
            DateTime dateNow = DateTime.Now;
            DateTime dateExpiration = DateTime.Parse(tokenExpiration, CultureInfo.InvariantCulture);

            return DateTime.Compare(dateNow, dateExpiration) >= 0;
        }

        /// <summary>
        /// Starts SplashActivity with the flag as an extra, then finishes the calling activity. The
        /// context must be an Activity.
        /// </summary>
        public static void OpenLogoutPage(Context context, bool isNotOpenLoginPageAfterLogout = true)
        {
            Intent login = new Intent(context, typeof(SplashActivity));
            login.PutExtra("isNotOpenLoginPageAfterLogout", isNotOpenLoginPageAfterLogout);
            context.StartActivity(login);
            ((Activity)context).Finish();
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // Registered first, so every activity created after this point updates the
            // current-activity tracker.
            RegisterActivityLifecycleCallbacks(this);

            #region Initialize Caltevia
            Caltevia.App.Initialize();
            #endregion

            #region Register Akavache instance
            // Sets the Akavache application name, which must happen before any cache is used.
            Registrations.Start("CalteviaAppCaching");
            #endregion
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
            // Removes the callback that OnCreate registered.
            UnregisterActivityLifecycleCallbacks(this);
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            // Created, started and resumed each record the activity. The other callbacks never
            // clear it, so the tracker can still point to an activity that has paused or stopped.
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityDestroyed(Activity activity)
        {
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityResumed(Activity activity)
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityStopped(Activity activity)
        {
        }

        /// <summary>
        /// Any result other than Success gives false, for example services that are missing,
        /// disabled or need an update.
        /// </summary>
        public bool IsPlayServicesAvailable(Context context)
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(context);

            return resultCode == ConnectionResult.Success;
        }

        /// <summary>
        /// Because this is async void, callers can't await it, and the deregistration keeps running
        /// after they return.
        /// </summary>
        static async void DeRegisterDeviceTokenOnServer(string token, string accessToken)
        {
            RegisterPNTokenViewModel unregisterPNTokenViewModel = new RegisterPNTokenViewModel(accessToken);
            await unregisterPNTokenViewModel.Deregister(token, "Android");
        }

        public static void OpenPropertyListPage(Android.Support.V4.App.Fragment fragment)
        {
            // Resets the selected project to 0 before showing the property list.
            Settings.ProjectId = 0;

            Intent propertyListView = new Intent(fragment.Context, typeof(PropertyActivity));
            fragment.StartActivity(propertyListView);
            // Finishes the host activity when there is one. If the fragment is detached, Activity
            // is null and this step is skipped.
            fragment.Activity?.Finish();
        }
        #endregion
    }
}
