/*
 * Runs view models with the connectivity flag off and checks what they show from the UserAccount
 * cache. xUnit builds a new instance for each test, so the constructor gives every test a fresh
 * data folder, initializes the app and goes offline, and Dispose turns the flag back on. Caches
 * are seeded with BlobCache.UserAccount.InsertObject under the keys the view models read, and
 * loads are started with LoadItemsCommand. Captured events are read straight after Execute, so the
 * assertions expect offline loads to finish before Execute returns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using Akavache;
using Caltevia.ConsumerApi;
using Caltevia.ConsumerApi.Models;
using Caltevia.ViewModels;
using Plugin.Connectivity;
using Xunit;

namespace Caltevia.Tests
{
    /// <summary>
    /// The view models' offline branches: with the network switch off they read the UserAccount
    /// cache and report ServiceUnavailable, whether or not anything was cached.
    /// </summary>
    public class OfflineViewModelTests : IDisposable
    {
        public OfflineViewModelTests()
        {
            // A GUID-named temp folder as the data home keeps cache entries seeded by one test out
            // of the others.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "caltevia-offline-" + Guid.NewGuid()));
            // Called after the variable is set, so anything it places under the data home goes
            // into the fresh folder.
            App.Initialize();
            // From here on the loads below take their offline branch.
            CrossConnectivity.Current.IsConnected = false;
        }

        public void Dispose()
        {
            // CrossConnectivity.Current is shared across the process, so the flag is put back for
            // whatever test runs next.
            CrossConnectivity.Current.IsConnected = true;
        }

        [Fact]
        public async System.Threading.Tasks.Task PropertyListShowsTheCachedListOnlyWhenOneWasSaved()
        {
            var viewModel = new PropertyListViewModel("token");
            var results = new List<BaseViewModel.ItemLoadCompleteEventArgs>();
            viewModel.LoadPropertyListCompleted += (s, e) => results.Add(e);

            // Nothing is cached yet, so the first event carries a count of 0 and the view model
            // does not mark its data as cached.
            viewModel.LoadItemsCommand.Execute(null);
            Assert.Equal(0, results[0].Count);
            Assert.False(viewModel.IsCachedData);

            // Seeds the key the property list reads with one property whose address has three
            // comma-separated parts.
            await BlobCache.UserAccount.InsertObject("CalteviaPropertyList", new ObservableCollection<ConsumerProperty> { new ConsumerProperty { ProjectId = 7, Address = "1 Elm St, Leeds, West Yorkshire" } });
            viewModel.LoadItemsCommand.Execute(null);

            // Even with a cache hit the event reports ServiceUnavailable, alongside a count of 1
            // and IsCachedData set.
            Assert.Equal(HttpStatusCode.ServiceUnavailable, results[1].StatusCode);
            Assert.Equal(1, results[1].Count);
            Assert.True(viewModel.IsCachedData);
            // FormattedAddress keeps the first two comma-separated parts: "1 Elm St, Leeds, West
            // Yorkshire" shows as "1 Elm St, Leeds".
            Assert.Equal("1 Elm St, Leeds", viewModel.Items.Single().FormattedAddress);
        }

        [Fact]
        public async System.Threading.Tasks.Task CachedFeedIsGroupedByDayNewestFirstAndIsTheLastPage()
        {
            var feed = new PropertyFeed
            {
                WelcomePropertyFeeds = new List<WelcomePropertyFeed> { new WelcomePropertyFeed { EntryDate = "2026-11-01T09:00:00", Title = "Welcome" } },
                ChatMessageCountPropertyFeeds = new List<ChatMessageCountPropertyFeed> { new ChatMessageCountPropertyFeed { EntryDate = "2026-11-03T08:00:00", ChatGroupId = 4 } },
                EducationPropertyFeeds = new List<EducationPropertyFeed> { new EducationPropertyFeed { EntryDate = "2026-11-03T10:00:00", EducationPageId = 2 } },
                MilestoneCompletePropertyFeeds = new List<MilestoneCompletePropertyFeed>(),
                MilestoneStageCompletePropertyFeeds = new List<MilestoneStageCompletePropertyFeed>(),
                MilestoneDuePropertyFeeds = new List<MilestoneDuePropertyFeed>(),
                MilestoneOverduePropertyFeeds = new List<MilestoneDuePropertyFeed>(),
            };
            // The key ends in the project id 9 that the view model is built with, and the feed is
            // stored wrapped in a WebServiceResponse rather than bare.
            await BlobCache.UserAccount.InsertObject("CalteviaGetPropertyFeed9", new WebServiceResponse<PropertyFeed>(HttpStatusCode.OK, feed));
            var viewModel = new PropertyFeedViewModel(9, "token");
            BaseViewModel.FeedItemLoadCompleteEventArgs result = null;
            viewModel.LoadItemsCompleted += (s, e) => result = e;

            viewModel.LoadItemsCommand.Execute(null);

            Assert.Equal(HttpStatusCode.ServiceUnavailable, result.StatusCode);
            // The cache holds a single feed, so the offline load marks itself as the last page and
            // paging stops.
            Assert.True(viewModel.IsLastPage);
            // Entries are grouped by day in dd/MM/yyyy form, newest day first: the two entries
            // from the later day form one group ahead of the welcome entry's day.
            Assert.Equal(new[] { "03/11/2026", "01/11/2026" }, viewModel.Items.Select(i => i.ItemDate));
            // Entries within a day are also newest first: the 10:00 education entry comes before
            // the 08:00 chat count.
            Assert.Equal(new[] { PropertyFeedItemType.EducationPropertyFeed, PropertyFeedItemType.ChatMessageCountPropertyFeed }, viewModel.Items[0].ItemList.Select(i => i.Type));

            // Another offline load shows the cached days once, not appended again.
            viewModel.LoadItemsCommand.Execute(null);
            Assert.Equal(new[] { "03/11/2026", "01/11/2026" }, viewModel.Items.Select(i => i.ItemDate));
        }

        [Fact]
        public void MilestoneDatesShowTheLocalDayOfTheirInstantAndNothingWhenMissing()
        {
            // 23:00 local time today, sent with a +02:00 offset: read as UTC clock time it would
            // be tomorrow.
            var lateToday = new DateTimeOffset(DateTime.Today.AddHours(23)).ToOffset(TimeSpan.FromHours(2));
            // InvariantCulture keeps the slashes literal whatever the machine's culture is.
            var today = DateTime.Today.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            var instance = new MilestoneInstance { CompletedDate = lateToday, DueDate = lateToday };

            // The instance and both feed types must show the same local day, prefixed with
            // "Completed: " or "Due: ".
            Assert.Equal(("Completed: " + today, "Due: " + today), (instance.CompletedDateDisplayString, instance.DueDateDisplayString));
            Assert.Equal("Completed: " + today, new MilestoneCompletePropertyFeed { CompletedDate = lateToday }.CompletedDateDisplayString);
            Assert.Equal("Due: " + today, new MilestoneDuePropertyFeed { DueDate = lateToday }.DueDateDisplayString);
            // With no date set, the display string is empty rather than a bare label.
            Assert.Equal("", new MilestoneCompletePropertyFeed().CompletedDateDisplayString);
            Assert.Equal("", new MilestoneDuePropertyFeed().DueDateDisplayString);
        }

        [Fact]
        public async System.Threading.Tasks.Task TaskListNeedsAllThreeCachedLists()
        {
            // Only the pending list is cached at first, under the key ending in project id 5.
            await BlobCache.UserAccount.InsertObject("CalteviaPendingTaskList5", new List<MilestoneInstance> { new MilestoneInstance { MilestoneInstanceId = 1 } });
            var viewModel = new TaskListViewModel(5, "token");
            var results = new List<BaseViewModel.ItemLoadCompleteEventArgs>();
            viewModel.LoadItemsCompleted += (s, e) => results.Add(e);

            // With one of the three lists cached, this load reports a count of 0.
            viewModel.LoadItemsCommand.Execute(null);
            await BlobCache.UserAccount.InsertObject("CalteviaCompletedTaskList5", new List<MilestoneInstance>());
            await BlobCache.UserAccount.InsertObject("CalteviaTaskList5", new ObservableCollection<Milestones> { new Milestones() });
            // Now the completed list (empty) and the task list (one item) are cached as well, and
            // this load reports a count of 1 with IsCachedData set.
            viewModel.LoadItemsCommand.Execute(null);

            Assert.Equal(new[] { 0, 1 }, results.Select(r => r.Count));
            Assert.True(viewModel.IsCachedData);
        }

        [Fact]
        public void AppMenuLoadsItsItemsAndFetchesNothingOffline()
        {
            // Makes relative paths resolve against the test output folder.
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            var viewModel = new AppMenuViewModel(3, "token");
            var raised = false;
            viewModel.LoadUpdatedPropertyCompleted += (s, e) => raised = true;

            viewModel.LoadItemsCommand.Execute(null);

            Assert.Equal(new[] { "Tasks", "Messages", "Feed", "Chain", "More" }, viewModel.Items.Select(i => i.Title));
            // The menu items load offline, but the updated-property event is never raised.
            Assert.False(raised);
        }

        [Fact]
        public void TypedCommandCastsItsParameterAndAsksCanExecute()
        {
            var seen = 0;
            // The second delegate is the CanExecute predicate, which is true only above 2.
            var command = new Command<int>(i => seen = i, i => i > 2);

            command.Execute(5);

            Assert.Equal(5, seen);
            Assert.False(command.CanExecute(1));
            // Execute casts its object parameter to int, so a string throws InvalidCastException.
            Assert.Throws<InvalidCastException>(() => command.Execute("x"));
        }
    }
}
