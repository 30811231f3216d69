using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Caltevia.Tests
{
    /// <summary>
    /// On the phone: sign in, the property list, sign out, push notifications.
    /// </summary>
    public class SignInDeviceTests : DeviceTestBase
    {
        [Fact]
        public void FirstSignInAsksForNotificationsAndEnableRegistersThePushToken()
        {
            Start();
            Assert.Equal("EnableNotificationActivity", Phone.TopActivityName);
            Assert.Empty(Api.PushTokens);

            Phone.Run("tap notificationEnable");

            Assert.Equal("PropertyActivity", Phone.TopActivityName);
            Assert.Single(Api.PushTokens);
        }

        [Fact]
        public async Task PropertyListShowsEachPropertyWithTheServersCountsAndRefreshReloadsThem()
        {
            SignedIn();

            Assert.Equal("14 Orchard Lane, Harrogate", Phone.Text("propertyAddress"));
            Assert.Equal("Sale agreed - searches in progress", Phone.Text("propertyStatus"));
            Assert.Equal(new[] { "3", "8", "6" }, new[] { Phone.Text("messageCount"), Phone.Text("taskCount"), Phone.Text("feedCount") });
            Assert.StartsWith("<svg", Phone.Image("propertyIcon"));
            Assert.Equal("8 Mill Road, Otley", Phone.Text("propertyAddress", 1));

            // A chat read elsewhere shows in the count after a pull to refresh.
            using (var http = new HttpClient())
            {
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)SettingsOf(DataDir)["access_token"]);
                (await http.GetAsync("http://127.0.0.1:5187/api/v1/ConsumerChatMessage/1201?groupId=3101&unreadOnly=false")).EnsureSuccessStatusCode();
            }
            Phone.Run("refresh");
            Assert.Equal("1", Phone.Text("messageCount"));
        }

        [Fact]
        public void OfflineRestartShowsTheCachedListWithTheErrorBar()
        {
            SignedIn().Run("offline");

            Start();

            Assert.Equal("PropertyActivity", Phone.TopActivityName);
            Assert.Equal("14 Orchard Lane, Harrogate", Phone.Text("propertyAddress"));
            Assert.True(Phone.IsShown(Phone.Find("err_message_bar")));
        }

        [Fact]
        public void SignOutEndsTheSessionDeregistersAndClearsTheDevice()
        {
            SignedIn();
            Assert.Single(Api.PushTokens);

            Phone.Run("tap toolbarRightText");

            Assert.Equal("SplashActivity", Phone.TopActivityName);
            Assert.Contains("/connect/endsession", Phone.BrowserUrl);
            Assert.Empty(Api.PushTokens);
            Assert.Equal(new[] { "push_notification_token" }, SettingsOf(DataDir).Properties().Select(p => p.Name));
            Assert.DoesNotContain(Directory.GetFiles(DataDir, "*.json", SearchOption.AllDirectories), f => !f.EndsWith("settings.json"));
            Assert.StartsWith("You have been logged out", Phone.Text("textViewMessage"));
            Assert.True(Phone.IsShown(Phone.Find("textViewContinue")));

            // A notification opened with no stored token shows the error bar instead.
            Phone.Run("push projectId=1201 groupId=3101 notificationType=message title=Hi body=There");
            Phone.Run("back");
            Phone.Run("open 0");
            Assert.Equal("SplashActivity", Phone.TopActivityName);
            Assert.True(Phone.IsShown(Phone.Find("linearLayout1")));
        }

        [Fact]
        public void PushPostsANotificationThatOpensItsChatOrTheFeed()
        {
            SignedIn();
            Assert.Equal(SettingsOf(DataDir)["push_notification_token"].ToString(), Api.PushTokens.Keys.Single());

            Phone.Run("push projectId=1201 groupId=3101 notificationType=message badge=2 title=Hi body=There");
            Assert.Equal(("Hi", "There"), Phone.Notifications.Single());

            Phone.Run("open 0");
            Assert.Equal("HomeActivity", Phone.TopActivityName);
            Assert.Equal("Orchard Lane - Sales progression", Phone.Text("toolbarTitle"));

            Phone.Run("push projectId=1201 notificationType=message title=News body=There");
            Phone.Run("open 0");
            Assert.Equal("Feed", Phone.Text("toolbarTitle"));

            // A data-only message is posted under the app's name; a group id that is not a number
            // opens the feed.
            Phone.Run("push projectId=1201 groupId=general notificationType=message");
            Assert.Equal(("Caltevia", (string)null), Phone.Notifications.Single());
            Phone.Run("open 0");
            Assert.Equal("Feed", Phone.Text("toolbarTitle"));
            Assert.Empty(Phone.Crashes);

            // A project the consumer is not linked to answers 403: back to the property list.
            Phone.Run("push projectId=999 notificationType=message title=Other body=There");
            Phone.Run("open 0");
            Assert.Equal("PropertyActivity", Phone.TopActivityName);
        }

        static JObject SettingsOf(string dataDir)
        {
            return JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "settings.json")));
        }

        /// <summary>
        /// Access tokens that live 3 seconds: the property list refreshes an expired one each time
        /// it expires, and signs out on a 401 after a refresh that was refused.
        /// </summary>
        public class ShortTokens : DeviceTestBase
        {
            protected override string[] ServerArgs => new[] { "--token-lifetime", "3" };

            [Fact]
            public async Task ExpiredTokenIsRefreshedEachTimeThenA401AfterARefusedRefreshSignsOut()
            {
                SignedIn();
                var tokens = new List<string> { (string)SettingsOf(DataDir)["access_token"] };

                for (var i = 0; i < 2; i++)
                {
                    Thread.Sleep(3100);
                    Phone.Run("refresh");
                    Assert.Equal("PropertyActivity", Phone.TopActivityName);
                    Assert.Equal("14 Orchard Lane, Harrogate", Phone.Text("propertyAddress"));
                    tokens.Add((string)SettingsOf(DataDir)["access_token"]);
                }
                Assert.Equal(3, tokens.Distinct().Count());

                // A restarted server knows no token: the refresh is refused and the retry's 401
                // signs out (settings cleared), so the splash screen signs in afresh and asks again.
                await DisposeAsync();
                await InitializeAsync();
                Phone.Run("refresh");
                Assert.Equal("EnableNotificationActivity", Phone.TopActivityName);
            }
        }
    }
}
