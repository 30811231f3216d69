using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Caltevia.Helpers;
using CalteviaServer;
using IdentityModel.Client;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using Microsoft.AspNetCore.Builder;
using Plugin.Connectivity;
using Xunit;

namespace Caltevia.Tests
{
    /// <summary>
    /// Each test gets the server stand-in started in-process on the Appsettings address with fresh
    /// data, a fresh device data folder, and the consumer signed in through the real OIDC flow.
    /// </summary>
    public abstract class ServerTestBase : IAsyncLifetime
    {
        protected WebApplication Server { get; private set; }

        protected LoginResult Login { get; private set; }

        protected virtual string[] ServerArgs => new string[0];

        public async Task InitializeAsync()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "caltevia-server-" + Guid.NewGuid()));
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            CrossConnectivity.Current.IsConnected = true;
            App.Initialize();
            Server = CalteviaServerHost.Build(ServerArgs);
            await Server.StartAsync();
            Login = await Client(LoginPolicy).LoginAsync(new LoginRequest());
            Assert.False(Login.IsError, Login.Error);
        }

        public async Task DisposeAsync()
        {
            await Server.StopAsync();
            await Server.DisposeAsync();
        }

        /// <summary>
        /// The policy of the app's sign-in and sign-out; refresh uses the default policy.
        /// </summary>
        protected static Policy LoginPolicy => new Policy { RequireAccessTokenHash = false, Discovery = new DiscoveryPolicy { RequireHttps = true } };

        /// <summary>
        /// An OidcClient set up as the app sets up its own.
        /// </summary>
        protected static OidcClient Client(Policy policy) => new OidcClient(new OidcClientOptions
        {
            Authority = Appsettings.Configuration.Authority,
            ClientId = Appsettings.Configuration.AndroidClientId,
            ClientSecret = Appsettings.Configuration.AndroidClientSecret,
            Scope = Appsettings.Configuration.Scope,
            RedirectUri = Appsettings.Configuration.AndroidRedirectUri,
            PostLogoutRedirectUri = Appsettings.Configuration.AndroidPostLogoutRedirectUri,
            ResponseMode = OidcClientOptions.AuthorizeResponseMode.Redirect,
            Flow = OidcClientOptions.AuthenticationFlow.AuthorizationCode,
            Browser = new RedirectBrowser(),
            Policy = policy,
            RefreshTokenInnerHttpHandler = new HttpClientHandler(),
        });

        /// <summary>
        /// Starts a view model's job and waits for the event it raises, then for the view model to
        /// be idle again (most raise their event before they cache and clear IsBusy).
        /// </summary>
        protected static async Task<T> Raised<T>(Action<EventHandler<T>> subscribe, Action start)
        {
            var raised = new TaskCompletionSource<(object Sender, T Args)>(TaskCreationOptions.RunContinuationsAsynchronously);
            subscribe((s, e) => raised.TrySetResult((s, e)));
            start();
            var (sender, args) = await raised.Task.WaitAsync(TimeSpan.FromSeconds(10));
            for (var i = 0; i < 500 && ((BaseViewModel)sender).IsBusy; i++)
            {
                await Task.Delay(20);
            }
            return args;
        }

        /// <summary>
        /// A browser that follows redirects until one leaves http(s), and hands that URI back.
        /// </summary>
        protected class RedirectBrowser : IBrowser
        {
            public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
            {
                using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
                var url = new Uri(options.StartUrl);
                while (url.Scheme == Uri.UriSchemeHttp || url.Scheme == Uri.UriSchemeHttps)
                {
                    var response = await http.GetAsync(url, cancellationToken);
                    if (response.Headers.Location == null)
                    {
                        return new BrowserResult { ResultType = BrowserResultType.HttpError, Response = ((int)response.StatusCode).ToString() };
                    }
                    url = new Uri(url, response.Headers.Location);
                }
                return new BrowserResult { ResultType = BrowserResultType.Success, Response = url.OriginalString };
            }
        }
    }
}
