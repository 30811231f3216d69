/*
 * Loads a project's property feed from the data store in 30-day windows that step backward in
 * time, groups the entries by calendar day into Items, and raises LoadItemsCompleted with counts
 * and a status code. The raw responses from every page are merged and kept in the Akavache
 * UserAccount cache under a key built from the project id. When the device is offline, that cache
 * is read back and shown in place of a fetch. Paging state lives in dateForPageing and isLastPage,
 * and ResetDataForRealoading must run before a load that should start again from the newest
 * window.
 */
using Caltevia.ConsumerApi;
using Caltevia.ConsumerApi.Models;
using Caltevia.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using Plugin.Connectivity;
using Microsoft.AppCenter.Analytics;
using System.Collections.ObjectModel;

namespace Caltevia.ViewModels
{
    public class PropertyFeedViewModel : BaseViewModel
    {
        #region Events
        /// <summary>
        /// Raised at the end of a load with the number of day groups now held, the number added by
        /// that load, and a status code; on failures both counts are zero and the code stands for
        /// the kind of failure.
        /// </summary>
        public event EventHandler<FeedItemLoadCompleteEventArgs> LoadItemsCompleted;
        #endregion

        #region Properties

        public ObservableCollection<PropertyFeedItems> Items { get; set; }
        public Command LoadItemsCommand { get; set; }

        /// <summary>
        /// Set to true only after the offline path has run, and cleared at the start of every load.
        /// </summary>
        public bool IsCachedData { get; set; }

        public bool IsLastPage { get { return this.isLastPage; } }
        #endregion
        /// <summary>
        /// The token goes to DataStore before the command exists, so the first load already carries
        /// it.
        /// </summary>
        public PropertyFeedViewModel(int projectId, string accessToken)
        {
            this.projectId = projectId;
            Title = CalteviaContent.PageTitle.PropertyFeed;
            Items = new ObservableCollection<PropertyFeedItems>();
            DataStore.SetAccessToken(accessToken);
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        #region Methods

        /// <summary>
        /// Clearing dateForPageing makes the next online load request the newest window again and
        /// overwrite the cache, not merge into it.
        /// </summary>
        public void ResetDataForRealoading()
        {
            Items.Clear();
            dateForPageing = null;
            isLastPage = false;
        }

        public void UpdateAccessToken(string accessToken)
        {
            DataStore.SetAccessToken(accessToken);
        }

        #region Logg Events
        /// <summary>
        /// totalItemCount counts day groups rather than single entries, and it is zero when the
        /// load failed before any data was handled.
        /// </summary>
        void LogLoadApiEvent()
        {
            string loadAPIEvent = "Property Feed API Response";
            Dictionary<string, string> attributes = new Dictionary<string, string>
                    {
                        { "Time Taken", string.Format("{0} for {1} items", Utility.TimeTaken(apiLoadStartDateTime),totalItemCount) }
                    };
            Analytics.TrackEvent(loadAPIEvent, attributes);
        }
        #endregion
        #region Paging
        /// <summary>
        /// Takes the date part of every entry in all seven feed lists, so two entries at 9:00 and
        /// 14:00 on the same day give one date; the result, newest day first, fixes the order of
        /// the groups.
        /// </summary>
        private List<DateTime> GetItemDatesFrom(WebServiceResponse<PropertyFeed> webServiceResponse)
        {
            var _dates = new List<DateTime>();
            _dates.AddRange(webServiceResponse.Result.ChatMessageCountPropertyFeeds.Select(s => Convert.ToDateTime(s.EntryDate).Date));
            _dates.AddRange(webServiceResponse.Result.EducationPropertyFeeds.Select(s => Convert.ToDateTime(s.EntryDate).Date));
            _dates.AddRange(webServiceResponse.Result.WelcomePropertyFeeds.Select(s => Convert.ToDateTime(s.EntryDate).Date));
            _dates.AddRange(webServiceResponse.Result.MilestoneCompletePropertyFeeds.Select(s => Convert.ToDateTime(s.EntryDate).Date));
            _dates.AddRange(webServiceResponse.Result.MilestoneStageCompletePropertyFeeds.Select(s => Convert.ToDateTime(s.EntryDate).Date));
            _dates.AddRange(webServiceResponse.Result.MilestoneDuePropertyFeeds.Select(s => Convert.ToDateTime(s.EntryDate).Date));
            _dates.AddRange(webServiceResponse.Result.MilestoneOverduePropertyFeeds.Select(s => Convert.ToDateTime(s.EntryDate).Date));

            _dates = _dates.OrderByDescending(o => o).Distinct().ToList();

            return _dates;

        }
        /// <summary>
        /// Builds the group for one day, labelled as dd/MM/yyyy with the invariant culture (for
        /// example "05/03/2024"), from the entries in each list whose date part equals that day,
        /// each tagged with its feed type.
        /// </summary>
        private PropertyFeedItems GetItemToAddinItemDateFrom(WebServiceResponse<PropertyFeed> webServiceResponse, DateTime item)
        {
            var _item = new PropertyFeedItems();
            _item.ItemDate = item.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            _item.ItemList = new List<PropertyFeedItem>();

            _item.ItemList.AddRange(webServiceResponse.Result.ChatMessageCountPropertyFeeds.Where(x => Convert.ToDateTime(x.EntryDate).Date == item).Select(s => new PropertyFeedItem { FeedItem = s, Type = PropertyFeedItemType.ChatMessageCountPropertyFeed }));

            _item.ItemList.AddRange(webServiceResponse.Result.MilestoneOverduePropertyFeeds.Where(x => Convert.ToDateTime(x.EntryDate).Date == item).Select(s => new PropertyFeedItem { FeedItem = s, Type = PropertyFeedItemType.MilestoneOverduePropertyFeed }));

            _item.ItemList.AddRange(webServiceResponse.Result.MilestoneDuePropertyFeeds.Where(x => Convert.ToDateTime(x.EntryDate).Date == item).Select(s => new PropertyFeedItem { FeedItem = s, Type = PropertyFeedItemType.MilestoneDuePropertyFeed }));

            _item.ItemList.AddRange(webServiceResponse.Result.MilestoneCompletePropertyFeeds.Where(x => Convert.ToDateTime(x.EntryDate).Date == item).Select(s => new PropertyFeedItem { FeedItem = s, Type = PropertyFeedItemType.MilestoneCompletePropertyFeed }));

            _item.ItemList.AddRange(webServiceResponse.Result.MilestoneStageCompletePropertyFeeds.Where(x => Convert.ToDateTime(x.EntryDate).Date == item).Select(s => new PropertyFeedItem { FeedItem = s, Type = PropertyFeedItemType.MilestoneStageCompletePropertyFeed }));

            _item.ItemList.AddRange(webServiceResponse.Result.EducationPropertyFeeds.Where(x => Convert.ToDateTime(x.EntryDate).Date == item).Select(s => new PropertyFeedItem { FeedItem = s, Type = PropertyFeedItemType.EducationPropertyFeed }));

            _item.ItemList.AddRange(webServiceResponse.Result.WelcomePropertyFeeds.Where(x => Convert.ToDateTime(x.EntryDate).Date == item).Select(s => new PropertyFeedItem { FeedItem = s, Type = PropertyFeedItemType.WelcomePropertyFeed }));

            // Every FeedItem is cast to CommonFeed to read its full timestamp, so each feed entry
            // type must derive from it; the sort is stable, so entries with equal timestamps keep
            // the order in which the lists were added above.
            _item.ItemList = _item.ItemList.OrderByDescending(x => Convert.ToDateTime(((CommonFeed)x.FeedItem).EntryDate)).ToList();
            return _item;
        }
        /// <summary>
        /// Adds each list of the new page to the matching list of the saved response, changing
        /// savedResponse in place and returning that same object.
        /// </summary>
        private WebServiceResponse<PropertyFeed> AppendResponseInSavedRssponse(WebServiceResponse<PropertyFeed> savedResponse, WebServiceResponse<PropertyFeed> webServiceResponse)
        {
            foreach (var item in webServiceResponse.Result.WelcomePropertyFeeds)
            {
                savedResponse.Result.WelcomePropertyFeeds.Add(item);
            }
            foreach (var item in webServiceResponse.Result.ChatMessageCountPropertyFeeds)
            {
                savedResponse.Result.ChatMessageCountPropertyFeeds.Add(item);
            }
            foreach (var item in webServiceResponse.Result.EducationPropertyFeeds)
            {
                savedResponse.Result.EducationPropertyFeeds.Add(item);
            }
            foreach (var item in webServiceResponse.Result.MilestoneCompletePropertyFeeds)
            {
                savedResponse.Result.MilestoneCompletePropertyFeeds.Add(item);
            }
            foreach (var item in webServiceResponse.Result.MilestoneStageCompletePropertyFeeds)
            {
                savedResponse.Result.MilestoneStageCompletePropertyFeeds.Add(item);
            }
            foreach (var item in webServiceResponse.Result.MilestoneDuePropertyFeeds)
            {
                savedResponse.Result.MilestoneDuePropertyFeeds.Add(item);
            }
            foreach (var item in webServiceResponse.Result.MilestoneOverduePropertyFeeds)
            {
                savedResponse.Result.MilestoneOverduePropertyFeeds.Add(item);
            }
            return savedResponse;
        }
        #endregion


        #endregion
        #region Variables

        private int projectId;
        /// <summary>
        /// Only ResetDataForRealoading sets this back to false; both load paths can only set it to
        /// true.
        /// </summary>
        private bool isLastPage = false;
        /// <summary>
        /// Null means the next online request ends at tomorrow; otherwise it holds the start of the
        /// last window fetched, which becomes the end of the next one.
        /// </summary>
        private DateTime? dateForPageing;
        private DateTime apiLoadStartDateTime;
        private int totalItemCount = 0;
        #endregion

        #region Asynchronous Methods

        /// <summary>
        /// Online, fetches one window, updates the cache and appends day groups; offline, replaces
        /// the list with everything cached.
        /// </summary>
        async Task ExecuteLoadItemsCommand()
        {
            IsCachedData = false;
            if (CrossConnectivity.Current.IsConnected)
            {

                // This guard returns before the try block, so in that case no event is raised and
                // nothing is logged.
                if (IsBusy)  //To protect from runing again by button click or refresh
                    return;
                IsBusy = true;
                apiLoadStartDateTime = System.DateTime.Now;
                totalItemCount = 0;
                try
                {
                    // Example: a first load on 10 March asks for 9 February to 11 March; the next
                    // page asks for 10 January to 9 February. Only the yyyy-MM-dd part of each
                    // bound is sent.
                    DateTime? endDateForRequest = dateForPageing ?? DateTime.Now.AddDays(+1); // for date range
                    DateTime? startDateForRequest = endDateForRequest?.AddDays(-30);//30 days before

                    var response = await DataStore.GetPropertyFeed(projectId, startDateForRequest?.ToString("yyyy-MM-dd"), endDateForRequest?.ToString("yyyy-MM-dd"));
                    if (response?.Result != null && response.StatusCode == HttpStatusCode.OK)
                    {
                        var dates = GetItemDatesFrom(response);
                        // If the window already reaches back to or before the earliest entry the
                        // server reports, nothing older is left to fetch.
                        if (DateTime.Compare(startDateForRequest.Value,
                            response.Result.EarliestEntryDate.DateTime) <= 0)
                        {
                            isLastPage = true;
                        }
                        totalItemCount = dates.Count;

                        // The same key is read on the offline path, so both must be built the same
                        // way; project 42 gives "CalteviaGetPropertyFeed42".
                        string accountKey = string.Concat("CalteviaGetPropertyFeed", projectId.ToString());

                        // A first page replaces both the list and the cached response; later pages
                        // are merged into what the cache already holds.
                        if (dateForPageing == null)
                        {
                            Items.Clear();
                            await BlobCache.UserAccount.InsertObject(accountKey, response);
                        }
                        else
                        {
                            // A failed read, such as a missing key, becomes null through Catch,
                            // and the new page is then stored on its own.
                            var savedResponse = await BlobCache.UserAccount.GetObject<WebServiceResponse<PropertyFeed>>(accountKey).Catch(Observable.Return<WebServiceResponse<PropertyFeed>>(null));
                            if (savedResponse != null)
                            {
                                AppendResponseInSavedRssponse(savedResponse, response);
                                await BlobCache.UserAccount.InsertObject(accountKey, savedResponse);
                            }
                            else
                            {
                                await BlobCache.UserAccount.InsertObject(accountKey, response);
                            }

                        }

                        //For Item In paging
                        int totalItem = 0;
                        // Pages arrive newer to older, so appending their groups keeps the whole
                        // list newest first.
                        foreach (var item in dates)
                        {
                            var itemToAdd = GetItemToAddinItemDateFrom(response, item);
                            Items.Add(itemToAdd);
                            totalItem = totalItem + 1;
                        }
                        // On the last page the window is not advanced, so a further load fetches
                        // the same window again.
                        if (!isLastPage)
                        {
                            dateForPageing = startDateForRequest;
                        }
                        // Cleared before the event is raised, so a handler that starts another
                        // load is not turned away by the busy guard.
                        IsBusy = false;
                        LoadItemsCompleted?.Invoke(this, new FeedItemLoadCompleteEventArgs(Items.Count, totalItem, response.StatusCode));
                        dates = null;
                        accountKey = null;
                    }
                    else
                    {
                        // Paging state is left as it was, so retrying requests the same window; a
                        // null response is reported as InternalServerError.
                        LoadItemsCompleted?.Invoke(this, new FeedItemLoadCompleteEventArgs(0, 0, response?.StatusCode ?? HttpStatusCode.InternalServerError));
                    }
                    startDateForRequest = null;
                    response = null;
                }
                catch (NullReferenceException ex)
                {
                    // Each exception type maps to a fixed status code so handlers can tell the
                    // failure kinds apart without seeing the exception.
                    LoadItemsCompleted?.Invoke(this, new FeedItemLoadCompleteEventArgs(0, 0, HttpStatusCode.BadRequest));
                }
                catch (HttpRequestException ex)
                {
                    LoadItemsCompleted?.Invoke(this, new FeedItemLoadCompleteEventArgs(0, 0, HttpStatusCode.ServiceUnavailable));
                }
                catch (Exception ex)
                {
                    LoadItemsCompleted?.Invoke(this, new FeedItemLoadCompleteEventArgs(0, 0, HttpStatusCode.InternalServerError));
                }
                finally
                {
                    // Runs after every attempt that got past the busy guard, whether it succeeded
                    // or failed.
                    LogLoadApiEvent();
                    IsBusy = false;
                }
            }
            else
            {
                try
                {
                    // Offline, the whole cached feed for this project is shown at once, in place
                    // of what the list held. It is marked as the last page so no further paging is
                    // tried.
                    var response = await BlobCache.UserAccount.GetObject<WebServiceResponse<PropertyFeed>>(string.Concat("CalteviaGetPropertyFeed", projectId.ToString()));
                    // With a null cached value, the list keeps whatever it held before.
                    if (response != null)
                    {
                        Items.Clear();
                        var dates = GetItemDatesFrom(response);
                        totalItemCount = dates.Count;
                        foreach (var item in dates)
                        {
                            var itemToAdd = GetItemToAddinItemDateFrom(response, item);
                            Items.Add(itemToAdd);
                        }
                    }
                    // Set even when nothing was found, so a caller that checks IsLastPage stops
                    // paging while offline.
                    isLastPage = true;
                    IsCachedData = true;
                    // ServiceUnavailable is reported even when cached items were shown;
                    // IsCachedData is what separates that case from a plain failure.
                    LoadItemsCompleted?.Invoke(this, new FeedItemLoadCompleteEventArgs(Items.Count, Items.Count, HttpStatusCode.ServiceUnavailable));
                }
                catch (KeyNotFoundException ex)
                {
                    LoadItemsCompleted?.Invoke(this, new FeedItemLoadCompleteEventArgs(0, 0, HttpStatusCode.ServiceUnavailable));
                }
            }

        }
        #endregion
    }
}
