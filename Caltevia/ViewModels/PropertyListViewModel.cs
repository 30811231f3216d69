/*
 * Loads the list of consumer properties for display, from a local cache when the device is offline
 * or from the API when it is online. An online load first fetches four per-project lookups in turn
 * (unread message counts, pending task counts, unread feed counts and milestone SVGs), then
 * fetches the properties and copies each lookup value onto the property with the same ProjectId
 * before adding it to Items. The merged list is saved to the user-account cache under the key that
 * the offline path reads. Each load that runs reports its result through LoadPropertyListCompleted
 * as an item count plus an HTTP status code.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using Akavache;
using Caltevia.ConsumerApi;
using Caltevia.ConsumerApi.Models;
using Caltevia.Helpers;
using Plugin.Connectivity;
using System.Net;
using System.Reactive.Linq;

namespace Caltevia.ViewModels
{
    public class PropertyListViewModel : BaseViewModel
    {
        /// <summary>
        /// These lookup lists persist between loads and are refilled only when their response is OK
        /// with a non-null result, so a failed lookup leaves the previous load's values in place to
        /// be merged again.
        /// </summary>
        List<UnreadMessageCount> unreadMessageCounts;
        List<PendingTaskCount> pendingTaskCounts;
        List<UnreadPropertyFeedMessageCount> unreadFeedCounts;
        List<MilestoneProgressionIndicator> milestoneProgressionIndicators;

        /// <summary>
        /// Set at the start of each online load and read by LogLoadApiEvent to measure elapsed
        /// time.
        /// </summary>
        DateTime apiLoadStartDateTime;

        /// <summary>
        /// Offline results are reported with ServiceUnavailable even when cached items were found,
        /// so a handler has to check IsCachedData to tell the two offline outcomes apart.
        /// </summary>
        public event EventHandler<ItemLoadCompleteEventArgs> LoadPropertyListCompleted;

        public PropertyListViewModel(string accessToken)
        {
            Title = CalteviaContent.PageTitle.PropertyList;
            Items = new ObservableCollection<ConsumerProperty>();
            unreadMessageCounts = new List<UnreadMessageCount>();
            pendingTaskCounts = new List<PendingTaskCount>();
            unreadFeedCounts = new List<UnreadPropertyFeedMessageCount>();
            milestoneProgressionIndicators = new List<MilestoneProgressionIndicator>();

            // The token has to be on DataStore before LoadItemsCommand runs, because every online
            // request goes through DataStore.
            DataStore.SetAccessToken(accessToken);

            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        public ObservableCollection<ConsumerProperty> Items { get; set; }
        public Command LoadItemsCommand { get; set; }
        /// <summary>
        /// Reset to false at the start of every load and set to true only after a cache read
        /// succeeds.
        /// </summary>
        public bool IsCachedData { get; set; }

        public void UpdateAccessToken(string accessToken)
        {
            DataStore.SetAccessToken(accessToken);
        }

        void LogLoadApiEvent()
        {
            string EVENT_KEY = "Property List API Response";
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            // Items.Count is read at logging time, so on a failed load it is the count left after
            // any clearing or partial adds.
            dictionary.Add("Time Taken", string.Format("{0} for {1} items", Utility.TimeTaken(apiLoadStartDateTime), Items.Count));

            Analytics.TrackEvent(EVENT_KEY, dictionary);
        }

        async Task ExecuteLoadItemsCommand()
        {
            IsCachedData = false;

            // The offline branch does not check or set IsBusy, so a cache read can overlap a
            // running online load.
            if (!CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    var items = await BlobCache.UserAccount.GetObject<ObservableCollection<ConsumerProperty>>("CalteviaPropertyList");
                    // This swaps in the cached collection instance rather than refilling the
                    // existing one.
                    Items = items;
                    IsCachedData = true;
                    LoadPropertyListCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(Items.Count, HttpStatusCode.ServiceUnavailable));
                }
                catch (KeyNotFoundException)
                {
                    // A missing cache entry, such as on first launch while offline, is reported as
                    // zero items.
                    LoadPropertyListCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(0, HttpStatusCode.ServiceUnavailable));
                }
            }
            else if (!IsBusy)
            {
                apiLoadStartDateTime = DateTime.Now;
                // IsBusy blocks overlapping online loads, and the finally block clears it on every
                // path out of the try.
                IsBusy = true;

                try
                {
                    var unreadMessageCountResponse = await DataStore.GetUnreadMessageCount();
                    // A null response, a null result or any non-OK status skips the refresh and
                    // keeps the old counts.
                    if (unreadMessageCountResponse?.Result != null && unreadMessageCountResponse.StatusCode == HttpStatusCode.OK)
                    {
                        unreadMessageCounts.Clear();
                        foreach (var messageCount in unreadMessageCountResponse.Result)
                        {
                            unreadMessageCounts.Add(messageCount);
                        }
                    }

                    var pendingTaskCountResponse = await DataStore.GetPendingTaskCount();
                    if (pendingTaskCountResponse?.Result != null && pendingTaskCountResponse.StatusCode == HttpStatusCode.OK)
                    {
                        pendingTaskCounts.Clear();
                        foreach (var taskCount in pendingTaskCountResponse.Result)
                        {
                            pendingTaskCounts.Add(taskCount);
                        }
                    }

                    var feedMessageCountResponse = await DataStore.GetUnreadPropertyFeedMessageCount();
                    if (feedMessageCountResponse?.Result != null && feedMessageCountResponse.StatusCode == HttpStatusCode.OK)
                    {
                        unreadFeedCounts.Clear();
                        foreach (var feedCount in feedMessageCountResponse.Result)
                        {
                            unreadFeedCounts.Add(feedCount);
                        }
                    }

                    var svgResponse = await DataStore.GetMilestoneProgressionIndicator();
                    if(svgResponse?.Result != null && svgResponse.StatusCode == HttpStatusCode.OK)
                    {
                        milestoneProgressionIndicators.Clear();
                        foreach(var svg in svgResponse.Result)
                        {
                            milestoneProgressionIndicators.Add(svg);
                        }
                    }

                    // The properties are fetched last so that all four lookups are ready for the
                    // merge.
                    WebServiceResponse<List<ConsumerProperty>> response = await DataStore.GetConsumerProperties();
                    if (response?.Result != null && response.StatusCode == HttpStatusCode.OK)
                    {
                        // Items is cleared only after an OK response, so a failed fetch leaves the
                        // previous list on screen.
                        Items.Clear();
                        foreach (var property in response.Result)
                        {
                            // The first count with a matching ProjectId wins. For example, a
                            // property with ProjectId 7 and counts [(3, 2), (7, 5)] gets 5. A
                            // property with no match keeps its deserialized value.
                            foreach (var unreadCount in unreadMessageCounts)
                            {
                                if (property.ProjectId == unreadCount.ProjectId)
                                {
                                    property.UnreadMessageCount = unreadCount.Count;
                                    break;
                                }
                            }

                            foreach (var pendingTaskCount in pendingTaskCounts)
                            {
                                if (property.ProjectId == pendingTaskCount.ProjectId)
                                {
                                    property.PendingTaskCount = pendingTaskCount.Count;
                                    break;
                                }
                            }

                            foreach (var feedCount in unreadFeedCounts)
                            {
                                if (property.ProjectId == feedCount.ProjectId)
                                {
                                    property.UnreadFeedCount = feedCount.Count;
                                    break;
                                }
                            }

                            foreach (var svg in milestoneProgressionIndicators)
                            {
                                if (property.ProjectId == svg.ProjectId)
                                {
                                    property.Svg = svg.Svg;
                                    break;
                                }
                            }

                            Items.Add(property);
                        }

                        // Saving after the merge means offline loads also show the counts and
                        // SVGs.
                        await BlobCache.UserAccount.InsertObject("CalteviaPropertyList", Items);
                        // The reported count is response.Result.Count, which equals the number of
                        // items just added.
                        LoadPropertyListCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(response.Result.Count, response.StatusCode));
                    }
                    else
                    {
                        // A null response becomes InternalServerError, and any other failure
                        // passes on the server's own status.
                        LoadPropertyListCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(0, response != null ? response.StatusCode : HttpStatusCode.InternalServerError));
                    }
                }
                catch (NullReferenceException)
                {
                    // A NullReferenceException raised anywhere in the load is reported as
                    // BadRequest.
                    LoadPropertyListCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(0, HttpStatusCode.BadRequest));
                }
                catch (System.Net.Http.HttpRequestException)
                {
                    // Network-level request failures are reported as ServiceUnavailable, the same
                    // status used for the offline path.
                    LoadPropertyListCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(0, HttpStatusCode.ServiceUnavailable));
                }
                catch(Exception)
                {
                    LoadPropertyListCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(0, HttpStatusCode.InternalServerError));
                }
                finally
                {
                    // Timing is logged on success and on failure alike.
                    LogLoadApiEvent();
                    IsBusy = false;
                }

            }
        }
    }
}
