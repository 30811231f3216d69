using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using IdentityModel.OidcClient.Browser;

namespace Caltevia.Droid.Helpers
{
    /// <summary>
    /// The OidcClient browser: opens the URL in the device's browser and completes when the
    /// redirect comes back through CalteviaApplication.Mediator, or when the options' timeout
    /// passes or the token is cancelled.
    /// </summary>
    public class ChromeCalteviaWebView : IBrowser
    {
        private readonly Activity activity;

        public ChromeCalteviaWebView(Activity activity)
        {
            this.activity = activity;
        }

        public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
        {
            var redirect = new TaskCompletionSource<string>();
            Action<string> callback = response =>
            {
                // Tells the splash screen, which restarts once the callback activity closes, that
                // the sign-in is going on rather than cancelled.
                if (activity is SplashActivity)
                {
                    SplashActivity.IsCallbackReceived = true;
                }

                redirect.TrySetResult(response);
            };
            CalteviaApplication.Mediator.ActivityMessageReceived += callback;

            try
            {
                activity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(options.StartUrl)));

                Task finished = await Task.WhenAny(redirect.Task, Task.Delay(options.Timeout, cancellationToken));
                if (finished != redirect.Task)
                {
                    // The response is empty rather than null, so callers that search it find nothing.
                    var resultType = cancellationToken.IsCancellationRequested ? BrowserResultType.UserCancel : BrowserResultType.Timeout;
                    return new BrowserResult { ResultType = resultType, Response = string.Empty };
                }

                return new BrowserResult { ResultType = BrowserResultType.Success, Response = redirect.Task.Result };
            }
            finally
            {
                CalteviaApplication.Mediator.ActivityMessageReceived -= callback;
            }
        }
    }
}
