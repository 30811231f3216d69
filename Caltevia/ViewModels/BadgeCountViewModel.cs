/*
 * Supplies one project's badge counts and a refreshed property record to listeners through events.
 * Counts load in two passes. First, the last values cached in the Akavache UserAccount store are
 * raised. Then, if the device is online, each count is fetched from the data store, raised again
 * and written back under the same key, so the next run starts from it. Handlers can therefore fire
 * twice per count, once with the cached value and once with the fresh one. The project id and
 * access token given at construction can be replaced later, and each load reads the id current at
 * that moment.
 */
using Akavache;
using Caltevia.ConsumerApi;
using Caltevia.ConsumerApi.Models;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;
using System.Reactive.Linq;

namespace Caltevia.ViewModels
{
    public class BadgeCountViewModel : BaseViewModel
    {
        private int projectId;
        /// <summary>
        /// Set on entry to ExecuteLoadUpdatedPropertyCommand and cleared in its finally, so a
        /// second execution started while one is still awaiting returns at once instead of fetching
        /// twice. The count command only sets the inherited IsBusy and does not check this flag.
        /// </summary>
        private bool isUpdatePropertyBusy = false;
        public event EventHandler<ItemLoadCompleteEventArgs> LoadMessageCountCompleted;
        public event EventHandler<ItemLoadCompleteEventArgs> LoadTaskCountCompleted;
        public event EventHandler<ItemLoadCompleteEventArgs> LoadUpdatedPropertyCompleted;
        public event EventHandler<ItemLoadCompleteEventArgs> LoadPropertyFeedMessageCountCompleted;
        public event EventHandler<ItemLoadCompleteEventArgs> LoadUnreadNotificationCountCompleted;
        public ConsumerProperty UpdatedProperty { get; set; }
        public UnreadMessageCount UpdatedUnreadMessage { get; private set; }
        public PendingTaskCount UpdatedPendingTaskCount { get; private set; }
        public UnreadPropertyFeedMessageCount UpdatedUnreadPropertyFeedMessageCount { get; private set; }
        public UnreadNotificationCount UpdatedUnreadNotificationCount { get; private set; }
        public Command LoadCountCommand { get; set; }
        public Command LoadUpdatedPropertyCommand { get; set; }
        /// <summary>
        /// The token is handed to the data store before any command can run, so the first requests
        /// carry it. The commands do not await the async lambdas, so callers learn of results only
        /// through the Load...Completed events.
        /// </summary>
        public BadgeCountViewModel(int projectId,string accessToken)
        {
            this.projectId = projectId;
            this.DataStore.SetAccessToken(accessToken);
            LoadCountCommand = new Command(async () => await ExecuteLoadCountCommand());
            LoadUpdatedPropertyCommand = new Command(async () => await ExecuteLoadUpdatedPropertyCommand());
        }

        /// <summary>
        /// Only the data store's token changes; UpdatedProperty and the Updated... counts keep
        /// their earlier values.
        /// </summary>
        public void UpdateAccessToken(string accessToken)
        {
            this.DataStore.SetAccessToken(accessToken);
        }

        /// <summary>
        /// Nothing already loaded is cleared; the next load uses the new id in both cache keys and
        /// requests.
        /// </summary>
        public void UpdateProjectID(int projectId)
        {
            this.projectId = projectId;
        }


        async Task ExecuteLoadUpdatedPropertyCommand()
        {
            // Offline it returns before the busy flag is set, so nothing needs resetting and no
            // event is raised.
            if (!CrossConnectivity.Current.IsConnected) { return; }

            if (isUpdatePropertyBusy)
                return;

            isUpdatePropertyBusy=true;

            try
            {
                var propertySVG = string.Empty;
                // The indicator graphic is fetched first so it can be copied onto the property
                // record below. If this request gives no result or a non-OK status, propertySVG
                // stays empty and the property still loads.
                var MileStoneProgressionIndicatorResult = await DataStore.GetMilestoneProgressionIndicator();
                if (MileStoneProgressionIndicatorResult?.Result != null && MileStoneProgressionIndicatorResult.StatusCode == HttpStatusCode.OK)
                {
                    // Find returns null when no indicator matches projectId; the graphic then
                    // stays empty.
                    var indicator = MileStoneProgressionIndicatorResult.Result.Find(p => p.ProjectId.Equals(projectId));
                    propertySVG = indicator?.Svg ?? string.Empty;
                }

                var webResult = await DataStore.GetConsumerProperties();

                if (webResult?.Result != null && webResult.StatusCode == HttpStatusCode.OK)
                {
                    // Find takes the first record whose ProjectId equals the current id. For
                    // example, with properties for ids 3 and 7 and projectId 7, the second record
                    // becomes UpdatedProperty.
                    var property = webResult.Result.Find(p => p.ProjectId.Equals(projectId));
                    this.UpdatedProperty = property;
                    // Replaces whatever Svg the property list returned with the indicator graphic
                    // chosen above.
                    this.UpdatedProperty.Svg = propertySVG;
                    // The event args carry 1 here rather than a count, together with the OK
                    // status.
                    LoadUpdatedPropertyCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(1, webResult.StatusCode));
                }
            }
            catch (Exception ex)
            {
                
            }
            finally
            {
                // Cleared in finally so an exception from either request does not leave later
                // executions returning early.
                isUpdatePropertyBusy=false;
            }
        }

        /// <summary>
        /// The four cached reads each have their own try, so a missing key for one count skips only
        /// that event. The online refresh then runs messages, property feed, notifications and
        /// pending tasks in order, each guarded separately, so one failure does not stop the rest.
        /// </summary>
        async Task ExecuteLoadCountCommand()
        {
            try
            {
                // The prefix plus the project id forms the key; projectId 42 gives
                // "CalteviaUnreadMessageCount42". It must match the key written after the fresh
                // fetch.
                var key = "CalteviaUnreadMessageCount" + this.projectId.ToString();
                // When the key was never stored, for example on the first run for this project,
                // Akavache's GetObject throws KeyNotFoundException, which the catch below logs.
                int count = await BlobCache.UserAccount.GetObject<int>(key);

                this.LoadMessageCountCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(count, HttpStatusCode.OK));
            }
            catch(KeyNotFoundException knfex) { Debug.WriteLine(knfex); }

            try
            {
                var key = "CalteviaUnreadPropertyFeedMessageCount" + this.projectId.ToString();
                int count = await BlobCache.UserAccount.GetObject<int>(key);

                this.LoadPropertyFeedMessageCountCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(count, HttpStatusCode.OK));
            }
            catch (KeyNotFoundException knfex) { Debug.WriteLine(knfex); }

            try
            {
                // The notification count is not per project, so its key has no id and every
                // project shares one cached value.
                var key = "CalteviaUnreadNotificationCount";
                int count = await BlobCache.UserAccount.GetObject<int>(key);

                this.LoadUnreadNotificationCountCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(count, HttpStatusCode.OK));
            }
            catch (KeyNotFoundException knfex) { Debug.WriteLine(knfex); }

            try
            {
                var key = "CalteviaPendindTaskCount" + this.projectId.ToString();
                int count = await BlobCache.UserAccount.GetObject<int>(key);

                this.LoadTaskCountCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(count, HttpStatusCode.OK));
            }
            catch (KeyNotFoundException knfex) { Debug.WriteLine(knfex); }

            // An offline run ends here, with only cached values raised and IsBusy never set.
            if (!CrossConnectivity.Current.IsConnected) { return; }

            // IsBusy stays true for the whole network refresh and is reset in the finally even if
            // a request throws.
            this.IsBusy = true;
            try
            {
                try
                {
                    var webResult = await this.DataStore.GetUnreadMessageCount(this.projectId);

                    if (webResult?.Result != null && webResult.StatusCode == HttpStatusCode.OK)
                    {
                        this.UpdatedUnreadMessage = webResult.Result;
                        this.LoadMessageCountCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(UpdatedUnreadMessage.Count, webResult.StatusCode));
                        var key = "CalteviaUnreadMessageCount" + this.projectId.ToString();
                        // The cache is written after the event, so listeners get the fresh value
                        // first and the next cached pass starts from it.
                        await BlobCache.UserAccount.InsertObject<int>(key, UpdatedUnreadMessage.Count);
                    }
                }
                catch (Exception ex)
                {

                }

                try
                {
                    var webResult = await this.DataStore.GetUnreadPropertyFeedMessageCount(this.projectId);

                    if (webResult?.Result != null && webResult.StatusCode == HttpStatusCode.OK)
                    {
                        this.UpdatedUnreadPropertyFeedMessageCount = webResult.Result;
                        this.LoadPropertyFeedMessageCountCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(UpdatedUnreadPropertyFeedMessageCount.Count, webResult.StatusCode));
                        var key = "CalteviaUnreadPropertyFeedMessageCount" + this.projectId.ToString();
                        await BlobCache.UserAccount.InsertObject<int>(key, UpdatedUnreadPropertyFeedMessageCount.Count);
                    }
                }
                catch (Exception ex)
                {

                }

                try
                {
                    var webResult = await this.DataStore.GetUnreadNotificationCount();

                    if (webResult?.Result != null && webResult.StatusCode == HttpStatusCode.OK)
                    {
                        this.UpdatedUnreadNotificationCount = webResult.Result;
                        this.LoadUnreadNotificationCountCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(UpdatedUnreadNotificationCount.Count, webResult.StatusCode));
                        var key = "CalteviaUnreadNotificationCount";
                        await BlobCache.UserAccount.InsertObject<int>(key, UpdatedUnreadNotificationCount.Count);
                    }
                }
                catch (Exception ex)
                {

                }

                try
                {
                    var webResult = await this.DataStore.GetPendingTaskCount(this.projectId);

                    if (webResult?.Result != null && webResult.StatusCode == HttpStatusCode.OK)
                    {
                        this.UpdatedPendingTaskCount = webResult.Result;
                        this.LoadTaskCountCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(UpdatedPendingTaskCount.Count,webResult.StatusCode));
                        var key = "CalteviaPendindTaskCount" + this.projectId.ToString();
                        await BlobCache.UserAccount.InsertObject<int>(key, UpdatedPendingTaskCount.Count);
                    }
                    else
                    {
                        // When the pending-task request gives no result or a non-OK status, the
                        // count is set to zero, raised with the response's status and cached, so
                        // the badge clears instead of keeping the old value. If the request
                        // throws, this branch is skipped and the cached value stays.
                        this.UpdatedPendingTaskCount = new PendingTaskCount
                            {
                                ProjectId = this.projectId,Count = 0
                            };
                        this.LoadTaskCountCompleted?.Invoke(this,
                            new ItemLoadCompleteEventArgs(UpdatedPendingTaskCount.Count,webResult.StatusCode));
                        var key = "CalteviaPendindTaskCount" + this.projectId.ToString();
                        await BlobCache.UserAccount.InsertObject<int>(key, UpdatedPendingTaskCount.Count);
                    }
                }
                catch (Exception ex)
                {

                }

            }
            finally
            {
                this.IsBusy = false;
            }
        }

    }
}
