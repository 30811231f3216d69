/*
 * Drives each view model through its real data store against the in-process server that
 * ServerTestBase starts and signs into before every test. Each job is started through Raised,
 * which subscribes to the job's completion event, starts the job, waits up to 10 seconds for the
 * event and then polls IsBusy until it clears. A follow-up load started after Raised therefore
 * sees the state the previous job left. Tests that change data (completing, clearing, reading,
 * posting) reload and check both the changed view and the lists that summarise it. Project 999 is
 * one the signed-in user is not linked to.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Caltevia.ConsumerApi.Models;
using Caltevia.ViewModels;
using IdentityModel.OidcClient;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static Caltevia.BaseViewModel;

namespace Caltevia.Tests
{
    /// <summary>
    /// Each view model's job through the real CloudDataStore against the server stand-in. Project
    /// 1201 has 3 unread messages, 8 pending tasks and 6 unread feed entries; 1202 has 1, 2 and 3.
    /// </summary>
    public class ServerViewModelTests : ServerTestBase
    {
        /// <summary>
        /// Read on each use, after InitializeAsync has stored the login for this test.
        /// </summary>
        string Token => Login.AccessToken;

        [Fact]
        public async Task PropertyListCarriesEachProjectsCounts()
        {
            var viewModel = new PropertyListViewModel(Token);

            // The property list raises its own LoadPropertyListCompleted event, not
            // LoadItemsCompleted.
            var result = await Raised<ItemLoadCompleteEventArgs>(h => viewModel.LoadPropertyListCompleted += h, () => viewModel.LoadItemsCommand.Execute(null));

            Assert.Equal(HttpStatusCode.OK, result.StatusCode);
            // One tuple per project of id, unread messages, pending tasks and unread feed entries,
            // in the server's order.
            Assert.Equal(new[] { (1201, 3, 8, 6), (1202, 1, 2, 3) }, viewModel.Items.Select(p => (p.ProjectId, p.UnreadMessageCount, p.PendingTaskCount, p.UnreadFeedCount)));
            Assert.Equal("14 Orchard Lane, Harrogate", viewModel.Items[0].FormattedAddress);
            Assert.Contains("stroke-dasharray='35 100'", viewModel.Items[0].Svg);
        }

        [Fact]
        public async Task TaskIsCompletedOnAChosenDateThenCleared()
        {
            var viewModel = new TaskListViewModel(1201, Token);
            // Each call adds another handler to LoadItemsCompleted. Handlers left over from
            // earlier calls call TrySetResult on sources that are already complete, which does
            // nothing.
            Task Load() => Raised<ItemLoadCompleteEventArgs>(h => viewModel.LoadItemsCompleted += h, () => viewModel.LoadItemsCommand.Execute(null));
            await Load();
            Assert.Equal(8, viewModel.PendingTasks.Count);
            Assert.True(viewModel.IsShowPendingTaskFooter);
            // Midnight yesterday in local time, written with a literal 'Z' suffix, so the same
            // clock time is sent labelled as UTC.
            var chosen = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);

            // The discard drops the returned task because Raised takes an Action; completion is
            // awaited through MilestoneCompleteEvent instead.
            var completed = await Raised<MilestoneCompleteEventArgs>(h => viewModel.MilestoneCompleteEvent += h, () => _ = viewModel.CompleteMilestone(new CalteviaMilestoneCompleteUpdate { ProjectId = 1201, MilestoneInstanceId = 120205, CompletedDate = chosen }));
            // Reloads so that PendingTasks and CompletedTasks reflect the completion.
            await Load();
            Assert.Equal(HttpStatusCode.NoContent, completed.StatusCode);
            Assert.Equal(7, viewModel.PendingTasks.Count);
            // The string is parsed the same way for comparison; DateTimeOffset equality compares
            // instants, so the offset the server returns does not matter.
            Assert.Equal(DateTimeOffset.Parse(chosen, CultureInfo.InvariantCulture), viewModel.CompletedTasks.Single(t => t.MilestoneInstanceId == 120205).CompletedDate);

            // Clearing undoes the completion: after the reload the task is pending again with no
            // CompletedDate, and the count is back to 8.
            var cleared = await Raised<MilestoneClearEventArgs>(h => viewModel.MilestoneClearEvent += h, () => _ = viewModel.ClearMilestone(new CalteviaMilestoneClearUpdate { ProjectId = 1201, MilestoneInstanceId = 120205 }));
            await Load();
            Assert.Equal(HttpStatusCode.NoContent, cleared.StatusCode);
            Assert.Null(viewModel.PendingTasks.Single(t => t.MilestoneInstanceId == 120205).CompletedDate);
            Assert.Equal(8, viewModel.PendingTasks.Count);
        }

        [Fact]
        public async Task ReadingAChatMarksItReadAndASentMessageComesBack()
        {
            var groups = new ConversationListViewModel(1201, Token);
            Task LoadGroups() => Raised<ItemLoadCompleteEventArgs>(h => groups.LoadConversationListCompleted += h, () => groups.LoadItemsCommand.Execute(null));
            var chat = new GroupMessageListViewModel(1201, 3101, Token);
            await LoadGroups();
            // Unread counts per group before the chat is opened, with the first group being 3101.
            Assert.Equal(new[] { 2, 1 }, groups.Items.Select(g => g.UnreadMessages));

            // Loading group 3101's messages is what marks them read on the server.
            await Raised<ItemLoadCompleteEventArgs>(h => chat.LoadGroupMessageListCompleted += h, () => chat.LoadItemsCommand.Execute(null));
            await LoadGroups();
            Assert.Equal(9001, chat.ChatUserId);
            // The loaded messages still show two unread, while the reloaded group list below
            // reports 0 for that group.
            Assert.Equal(2, chat.Items.Count(m => !m.IsRead));
            Assert.Equal(new[] { 0, 1 }, groups.Items.Select(g => g.UnreadMessages));

            // PostMessage's task is discarded; the test waits on PostMessageCompleted instead.
            var posted = await Raised<ItemPostCompleteEventArgs>(h => chat.PostMessageCompleted += h, () => _ = chat.PostMessage("Survey booked for Friday"));
            await LoadGroups();
            Assert.Equal(HttpStatusCode.OK, posted.StatusCode);
            // The sent message comes back as the chat's last item, under the signed-in user's chat
            // id.
            Assert.Equal((9001, "Survey booked for Friday"), (chat.Items.Last().ChatUserId, chat.Items.Last().MessageContent));
            // The group list's LastMessage for 3101 picks up the post after a reload.
            Assert.Equal("Survey booked for Friday", groups.Items[0].LastMessage);
        }

        [Fact]
        public async Task FeedPagesBackToTheEarliestEntryAndMarksItselfRead()
        {
            var viewModel = new PropertyFeedViewModel(1201, Token);
            var pages = 0;
            // Each pass loads one more page until the view model reports it has reached the last
            // one.
            while (!viewModel.IsLastPage)
            {
                var result = await Raised<FeedItemLoadCompleteEventArgs>(h => viewModel.LoadItemsCompleted += h, () => viewModel.LoadItemsCommand.Execute(null));
                Assert.Equal(HttpStatusCode.OK, result.StatusCode);
                pages++;
            }

            Assert.Equal(3, pages);
            // The last day group is 61 days before today, the earliest entry in the server's data.
            Assert.Equal(DateTime.Today.AddDays(-61).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), viewModel.Items.Last().ItemDate);
            // Items across all the day groups together cover seven distinct types.
            Assert.Equal(7, viewModel.Items.SelectMany(i => i.ItemList).Select(i => i.Type).Distinct().Count());
            // Paging through the feed leaves no unread feed entries for the project.
            Assert.Equal(0, (await viewModel.DataStore.GetUnreadPropertyFeedMessageCount(1201)).Result.Count);
        }

        [Fact]
        public async Task ChainSvgAndItsInformationPage()
        {
            var chain = new PropertyChainViewModel(1201, Token);
            var guide = new EducationViewModel(1201, Token);

            var svg = await Raised<PropertyChainSvgCompleteEventArgs>(h => chain.PropertyChainSvgCompleted += h, () => _ = chain.GetPropertyChainSvg());
            // Education page 7 is the information page linked from the chain.
            var info = await Raised<EducationDetailCompleteEventArgs>(h => guide.EducationDetailCompleted += h, () => _ = guide.GetItemDetail("7"));

            Assert.StartsWith("<svg", svg.Svg);
            Assert.Contains("14 Orchard Lane", svg.Svg);
            Assert.Contains("The property chain", info.EducationPageContent.Content);
        }

        [Fact]
        public async Task GuideSectionsThenAnArticle()
        {
            var viewModel = new EducationViewModel(1201, Token);

            await Raised<ItemLoadCompleteEventArgs>(h => viewModel.LoadItemsCompleted += h, () => viewModel.LoadItemsCommand.Execute(null));
            // The article id is taken from the third section's RelatedPageId, which the next
            // assertion expects to be page 3.
            var article = await Raised<EducationDetailCompleteEventArgs>(h => viewModel.EducationDetailCompleted += h, () => _ = viewModel.GetItemDetail(viewModel.Items[2].RelatedPageId.ToString()));

            Assert.Equal(5, viewModel.Items.Count);
            Assert.Equal((HttpStatusCode.OK, 3), (article.StatusCode, article.EducationPageContent.PageId));
            Assert.StartsWith("<h1>Mortgages</h1>", article.EducationPageContent.Content);
        }

        [Fact]
        public async Task BadgeCountsAndTheUpdatedProperty()
        {
            var viewModel = new BadgeCountViewModel(1202, Token);
            var counts = new Dictionary<string, int>();
            // These three events are captured directly rather than through Raised. The test
            // expects all of them to have fired by the time the task-count event and the idle wait
            // finish.
            viewModel.LoadMessageCountCompleted += (s, e) => counts["messages"] = e.Count;
            viewModel.LoadPropertyFeedMessageCountCompleted += (s, e) => counts["feed"] = e.Count;
            viewModel.LoadUnreadNotificationCountCompleted += (s, e) => counts["notifications"] = e.Count;

            await Raised<ItemLoadCompleteEventArgs>(h => viewModel.LoadTaskCountCompleted += h, () => viewModel.LoadCountCommand.Execute(null));
            await Raised<ItemLoadCompleteEventArgs>(h => viewModel.LoadUpdatedPropertyCompleted += h, () => viewModel.LoadUpdatedPropertyCommand.Execute(null));

            // Messages, feed, notifications and pending tasks for project 1202.
            Assert.Equal((1, 3, 13, 2), (counts["messages"], counts["feed"], counts["notifications"], viewModel.UpdatedPendingTaskCount.Count));
            Assert.Equal("8 Mill Road, Otley", viewModel.UpdatedProperty.FormattedAddress);
            // The updated property's graphic carries a percentage label.
            Assert.Contains("50%", viewModel.UpdatedProperty.Svg);
        }

        [Fact]
        public async Task AppMenuLoadsItsItemsAndTheProjectsCounts()
        {
            var viewModel = new AppMenuViewModel(1202, Token);

            // Loading the menu online also fetches the project's property and raises
            // LoadUpdatedPropertyCompleted.
            await Raised<ItemLoadCompleteEventArgs>(h => viewModel.LoadUpdatedPropertyCompleted += h, () => viewModel.LoadItemsCommand.Execute(null));

            Assert.Equal(5, viewModel.Items.Count);
            Assert.Equal((1202, 1, 2), (viewModel.UpdatedProperty.ProjectId, viewModel.UpdatedProperty.UnreadMessageCount, viewModel.UpdatedProperty.PendingTaskCount));
        }

        [Fact]
        public async Task PushTokenIsRegisteredAndAfterSignOutDeregistered()
        {
            var viewModel = new RegisterPNTokenViewModel(Token);
            // The server's push-token table, keyed by device token and holding the platform name.
            var pushTokens = Server.Services.GetRequiredService<CalteviaServer.ConsumerApi>().PushTokens;

            Assert.True(await viewModel.Register("device-token-1", "Android"));
            Assert.Equal("Android", pushTokens["device-token-1"]);

            // Ends the OIDC session using the ID token before deregistering, as the app does on
            // sign-out.
            Assert.False((await Client(LoginPolicy).LogoutAsync(new LogoutRequest { IdTokenHint = Login.IdentityToken })).IsError);
            // Deregistering still succeeds after the session has ended and empties the server's
            // table.
            var deregistered = await Raised<RegisterDeviceForPNCompleteEventArgs>(h => viewModel.DeregisterDeviceForPushNotificationsCompleted += h, () => _ = viewModel.Deregister("device-token-1", "Android"));

            Assert.True(deregistered.IsSuccess);
            Assert.Empty(pushTokens);
            // After sign-out the refresh token is refused; the default policy is used, as it is
            // for refreshes.
            Assert.True((await Client(new Policy()).RefreshTokenAsync(Login.RefreshToken)).IsError);
        }

        [Fact]
        public async Task BadTokenIsUnauthorizedAndAnUnlinkedProjectForbidden()
        {
            // A string that is not a valid token makes the server answer 401.
            var list = new PropertyListViewModel("not-a-token");
            var unauthorized = await Raised<ItemLoadCompleteEventArgs>(h => list.LoadPropertyListCompleted += h, () => list.LoadItemsCommand.Execute(null));
            var tasks = new TaskListViewModel(999, Token);
            var groups = new ConversationListViewModel(999, Token);
            var feed = new PropertyFeedViewModel(999, Token);
            var chain = new PropertyChainViewModel(999, Token);

            Assert.Equal(HttpStatusCode.Unauthorized, unauthorized.StatusCode);
            // A valid token for an unlinked project gets 403 from the task, conversation, feed and
            // chain endpoints alike.
            Assert.Equal(HttpStatusCode.Forbidden, (await Raised<ItemLoadCompleteEventArgs>(h => tasks.LoadItemsCompleted += h, () => tasks.LoadItemsCommand.Execute(null))).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await Raised<ItemLoadCompleteEventArgs>(h => groups.LoadConversationListCompleted += h, () => groups.LoadItemsCommand.Execute(null))).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await Raised<FeedItemLoadCompleteEventArgs>(h => feed.LoadItemsCompleted += h, () => feed.LoadItemsCommand.Execute(null))).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await Raised<PropertyChainSvgCompleteEventArgs>(h => chain.PropertyChainSvgCompleted += h, () => _ = chain.GetPropertyChainSvg())).StatusCode);
        }
    }
}
