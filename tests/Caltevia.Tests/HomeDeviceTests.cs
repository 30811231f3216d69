using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Caltevia.Tests
{
    /// <summary>
    /// The home screen on the phone: its tabs and badges, tasks, messages, feed, chain,
    /// guide and the More sheet, with a 403 and offline on a tab.
    /// </summary>
    public class HomeDeviceTests : DeviceTestBase
    {
        /// <summary>
        /// The tab that opens depends on the part of the property row used: the message count opens
        /// Messages and a plain row opens Feed. The starting badges are 8 tasks, 3 messages and 6
        /// feed items.
        /// </summary>
        [Fact]
        public async Task APropertyOpensOnTheTabItsRowPartAskedForAndBadgesFollowBroadcasts()
        {
            SignedIn();
            Assert.Contains("Tasks | [Messages] | Feed", Phone.Run("tap messageCount"));
            Assert.Equal(new[] { "8", "3", "6" }, Badges());
            Assert.Contains("[Tasks] | Messages", Phone.Run("nav tasks"));
            Phone.Run("nav more");
            Phone.Run("row 1");
            Assert.Equal("PropertyActivity", Phone.TopActivityName);
            Assert.Contains("Tasks | Messages | [Feed]", Phone.Run("row 1"));

            // A chat read elsewhere shows on the badge once a push arrives.
            using (var http = new HttpClient())
            {
                // Reads group 3101's chat straight from the server with the app's own token, so
                // those messages become read without the app acting; the badge keeps 3 until a
                // push arrives, then shows 1.
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Caltevia.Droid.Helpers.Settings.AccessToken);
                (await http.GetAsync("http://127.0.0.1:5187/api/v1/ConsumerChatMessage/1201?groupId=3101&unreadOnly=false")).EnsureSuccessStatusCode();
            }
            Assert.Equal("3", Phone.Text("messageBadge"));
            Phone.Run("push title=Agent body=Hello");
            Assert.Equal("1", Phone.Text("messageBadge"));
        }

        [Fact]
        public void TasksShowAllPastFourAndMarkCompleteOnAPastDayThenIncomplete()
        {
            SignedIn();
            Phone.Run("tap taskCount");
            // The first group shows four tasks and the rest of the list adds three headlines;
            // child 0 4, the fifth row of group 0, is Show all, after which the first group shows
            // eight, so 4+3 becomes 8+3.
            Assert.Equal(4 + 3, Texts("taskHeadline").Count);
            Assert.Equal("SHOW ALL", Phone.Text("taskShowAll"));
            Phone.Run("child 0 4");
            Assert.Equal(8 + 3, Texts("taskHeadline").Count);
            Assert.Equal("SHOW LESS", Phone.Text("taskShowAll"));

            Phone.Run("tap taskInfoIcon 1");
            Assert.Equal("Forward the offer to your solicitor.", Phone.Text("task_description"));
            Phone.Run("back");

            var day = DateTime.Today.AddDays(-4);
            Phone.Run("child 0 1");
            // A date after today is refused by the calendar, so only today or earlier can be
            // chosen; four days back is then used as the completion day.
            Assert.StartsWith("? the calendar refuses", Phone.Run("date " + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd")));
            Phone.Run("date " + day.ToString("yyyy-MM-dd"));
            Assert.Contains("PATCH /api/v1/CompleteMilestone 204", RunLogged("tap mark_complete"));
            Assert.Equal("Receive mortgage offer has been marked as complete.", Phone.Snackbar);
            // Completing one of the eight open tasks drops the badge to 7, and the subheadline
            // shows the chosen day as dd/MM/yyyy.
            Assert.Equal("7", Phone.Text("taskBadge"));
            Assert.Contains("Completed: " + day.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), Texts("taskSubHeadline"));

            // child 1 0 opens the completed task from the second group; marking it incomplete puts
            // the badge back to 8.
            Phone.Run("child 1 0");
            Assert.Equal("Receive mortgage offer", Phone.Text("task_name"));
            Assert.Contains("PATCH /api/v1/ClearMilestone 204", RunLogged("tap btn_mark_incomplete"));
            Assert.Equal("Receive mortgage offer has been marked as incomplete.", Phone.Snackbar);
            Assert.Equal("8", Phone.Text("taskBadge"));
        }

        [Fact]
        public void MessagesAreReadAndSentButNotBlankAndAnUnsentDraftIsKeptPerGroup()
        {
            SignedIn();
            Phone.Run("tap messageCount");
            Assert.Equal(new[] { "2", "1" }, Texts("groupCount"));
            Phone.Run("row 1");
            Assert.Equal("Orchard Lane - Sales progression", Phone.Text("toolbarTitle"));
            Assert.Equal(5, Texts("messageText").Count);
            // Typing into messageEdit sends the text, seen as a POST with status 200 in the
            // captured log; text made only of spaces sends nothing.
            Assert.Contains("POST /api/v1/ConsumerChatMessage 200", RunLogged("type messageEdit Hello from the phone"));
            Assert.Equal("Hello from the phone", Texts("messageText").Last());
            Assert.DoesNotContain("POST /api/v1/ConsumerChatMessage", RunLogged("type messageEdit  "));

            Phone.Run("tap toolbarRightIcon");
            Assert.Equal(new[] { "Alex Morgan", "Priya Shah", "Tom Reilly" }, Texts("groupUserName"));
            Phone.Run("back");

            // A draft typed while offline stays unsent and belongs to its own group: the second
            // group's box is empty, and the group list still shows the last sent message.
            Phone.Run("offline");
            Phone.Run("type messageEdit my draft");
            Phone.Run("back");
            Phone.Run("online");
            Phone.Run("row 2");
            Assert.Equal("", Phone.Text("messageEdit"));
            Phone.Run("back");
            Assert.Equal("Hello from the phone", Phone.Text("groupLastMessage"));
            // The message badge is hidden once the group has been read, while tasks and feed keep
            // 8 and 6.
            Assert.Equal(new[] { "8", "", "6" }, Badges());
            Phone.Run("row 1");
            Assert.Equal("my draft", Phone.Text("messageEdit"));
        }

        [Fact]
        public async Task FeedPagesBackToItsFirstEntryAndItsCardsOpenTheirPages()
        {
            SignedIn();
            Phone.Run("tap taskCount");
            // Opening Feed clears its badge of 6, and its first page has four dated sections.
            Assert.Equal("6", Phone.Text("feedBadge"));
            Phone.Run("nav feed");
            Assert.Equal("", Badges()[2]);
            Assert.Equal(4, Texts("feedSectionDate").Count);
            // Two more pages load; the dates must run newest first and end at the welcome entry,
            // after which a further scroll makes no feed request.
            Phone.Run("scroll");
            Phone.Run("scroll");
            var days = Texts("feedSectionDate").Select(d => DateTime.ParseExact(d, "dd/MM/yyyy", CultureInfo.InvariantCulture)).ToList();
            Assert.Equal(days.OrderByDescending(d => d), days);
            Assert.Equal("Welcome to your home move", Texts("feedTitle").Last());
            Assert.DoesNotContain("GET /api/v1/PropertyFeed", RunLogged("scroll"));

            Phone.Run("tap feedMilestoneInfo");
            Assert.Equal("Book a survey", Phone.Text("task_title"));
            Phone.Run("back");
            Phone.Run("tap feedReadMore");
            Assert.Contains("<h1>The property chain</h1>", Phone.Html("webView"));
            Phone.Run("nav feed");
            Phone.Run("row 1");
            Assert.Equal("Orchard Lane - Sales progression", Phone.Text("toolbarTitle"));
            Assert.Equal(5, Texts("messageText").Count);

            // A next page that fails with nothing cached takes its load-more footer away again.
            Phone.Run("back");
            Phone.Run("nav feed");
            // With the server stopped and no next page cached, the scroll shows the error text, a
            // further scroll shows no load-more footer, and nothing crashed.
            await Server.StopAsync();
            Phone.Run("scroll");
            Assert.True(Phone.IsShown(Phone.Find("errorText")));
            Assert.DoesNotContain("(footer)", Phone.Run("scroll"));
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void ChainShowsTheServersSvgAndItsInformationPage()
        {
            SignedIn();
            Phone.Run("tap taskCount");
            Phone.Run("nav chain");
            var html = Phone.Html("pageChainWebView");
            // The chain page's HTML must hold the server's SVG stylesheet and script, the call
            // that adds the SVG attributes, and the chain label.
            Assert.All(new[] { "PropertyChainSvg.css", "PropertyChainSvg.js", "addSvgAttributes()", "First-time buyer (no chain)" }, part => Assert.Contains(part, html));
            Phone.Run("tap toolbarRightIcon");
            Assert.Equal("Property Chain Information", Phone.Text("toolbarTitle"));
            Assert.Contains("<h1>The property chain</h1>", Phone.Html("webView"));
            Phone.Run("back");
            Assert.Equal("Chain", Phone.Text("toolbarTitle"));
        }

        [Fact]
        public void GuideListsItsSectionsAndOpensAnArticle()
        {
            SignedIn();
            Phone.Run("tap taskCount");
            Phone.Run("nav more");
            Phone.Run("row 2");
            // Guide is row 2 of More; rows count from 1, so row 3 opens the third section,
            // Mortgages.
            Assert.Equal(new[] { "Buying a home", "Selling a home", "Mortgages", "Searches and surveys", "The property chain" }, Texts("educationTitle"));
            Phone.Run("row 3");
            Assert.Contains("<h1>Mortgages</h1>", Phone.Html("webView"));
        }

        [Fact]
        public void MoreShowsThePropertyAndReachesItsPagesAndSignOut()
        {
            SignedIn();
            // Row 2 picks the second property, whose address and status More then shows. Row 3
            // shows a password-changed dialog, row 1 returns to the property list, and row 5 signs
            // out to the splash screen.
            Phone.Run("row 2");
            Phone.Run("nav more");
            Assert.Equal(new[] { "8 Mill Road, Otley", "Status: Sale agreed" }, new[] { Phone.Text("propertyAddress"), Phone.Text("propertyStatus") });
            var screen = Phone.Run("row 3");
            Assert.Contains("message: \"Your password has been changed successfully!\"\n  buttons: [positive] OK\n", screen);
            Assert.DoesNotContain("AlertDialog", Phone.Run("button OK"));
            Phone.Run("row 1");
            Assert.Equal("PropertyActivity", Phone.TopActivityName);
            Phone.Run("row 1");
            Phone.Run("nav more");
            Assert.Equal("14 Orchard Lane, Harrogate", Phone.Text("propertyAddress"));
            Phone.Run("row 5");
            Assert.Equal("SplashActivity", Phone.TopActivityName);
        }

        [Fact]
        public void OfflineATabShowsItsCacheAndA403ReturnsToThePropertyList()
        {
            SignedIn();
            Phone.Run("tap taskCount");
            Phone.Run("offline");
            Phone.Run("nav feed");
            Phone.Run("nav tasks");
            // While offline, the tasks tab shows the error text yet still lists the 4+3 headlines
            // it loaded before.
            Assert.True(Phone.IsShown(Phone.Find("errorText")));
            Assert.Equal(4 + 3, Texts("taskHeadline").Count);

            Phone.Run("online");
            // Back online, a push for project 999 is opened; its feed request gets 403, and the
            // app returns to the property list.
            Phone.Run("push projectId=999 notificationType=propertyfeed_update title=News body=Update");
            Assert.Contains("GET /api/v1/PropertyFeed/999 403", RunLogged("open 0"));
            Assert.Equal("PropertyActivity", Phone.TopActivityName);
        }

        /// <summary>
        /// The text of every view with this id on the top screen, in screen order.
        /// </summary>
        List<string> Texts(string id)
        {
            // Asks for index 0, 1, 2 and onward until Phone.Text gives null; the list's own count
            // serves as the next index.
            var texts = new List<string>();
            for (string text; (text = Phone.Text(id, texts.Count)) != null;)
            {
                texts.Add(text);
            }
            return texts;
        }

        /// <summary>
        /// The task, message and feed badges as shown ("" when hidden).
        /// </summary>
        string[] Badges()
        {
            // A hidden badge reads as an empty string, so a hidden badge stays apart from one that
            // shows a number.
            return new[] { "taskBadge", "messageBadge", "feedBadge" }.Select(id => Phone.IsShown(Phone.Find(id)) ? Phone.Text(id) : "").ToArray();
        }

        /// <summary>
        /// The screen after a command, then what the server and app logged meanwhile.
        /// </summary>
        string RunLogged(string command)
        {
            // Console output goes to a StringWriter while the command runs, so the log lines can
            // be returned after the screen; finally puts the old writer back even when Run throws.
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                return Phone.Run(command) + "\n" + log;
            }
            finally
            {
                Console.SetOut(console);
            }
        }
    }

    /// <summary>
    /// The More sheet's failing browser round trip: an expired token gives is_success=false.
    /// </summary>
    public class HomeExpiredTokenDeviceTests : DeviceTestBase
    {
        /// <summary>
        /// The server is started with a token lifetime of 2, so the 2500 ms waits below let the
        /// app's token expire.
        /// </summary>
        protected override string[] ServerArgs => new[] { "--token-lifetime", "2" };

        [Fact]
        public void ChangeEmailWithAnExpiredTokenOffersTryAgainAndCancel()
        {
            SignedIn();
            Phone.Run("tap taskCount");
            Thread.Sleep(2500);
            Phone.Run("nav more");
            // Change email is row 4; with the expired token its dialog offers Try again, which
            // fails again and shows the same dialog, while Cancel closes it.
            Assert.Contains("buttons: [positive] Try again  [negative] Cancel", Phone.Run("row 4"));
            Assert.Contains("[positive] Try again", Phone.Run("button Try again"));
            Assert.DoesNotContain("AlertDialog", Phone.Run("button Cancel"));
        }

        [Fact]
        public void ChainRefreshesTheTokenEachTimeItExpires()
        {
            SignedIn();
            Phone.Run("tap taskCount");
            Phone.Run("nav chain");
            // Runs twice, so a refresh must also get past a second expiry and stay on the Chain
            // page each time.
            for (var i = 0; i < 2; i++)
            {
                Thread.Sleep(2500);
                Phone.Run("refresh");
                Assert.Equal(("HomeActivity", "Chain"), (Phone.TopActivityName, Phone.Text("toolbarTitle")));
            }
            Assert.Contains("First-time buyer (no chain)", Phone.Html("pageChainWebView"));
        }
    }
}
