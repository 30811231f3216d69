/*
 * Keeps the task list for one project. A load splits the milestone instances a user can both view
 * and edit into sorted pending and completed lists. Results and status codes are sent through
 * events instead of being returned. An online load replaces Items, PendingTasks and CompletedTasks
 * and then caches all three under per-project keys. An offline load reads them back under the same
 * keys and sets IsCachedData. Clearing or completing a milestone sends one update through
 * DataStore and reports its status code by event. LoadItemsCommand starts the load, and IsBusy
 * stops online loads from overlapping.
 */
using Akavache;
using Caltevia.ConsumerApi;
using Caltevia.ConsumerApi.Models;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace Caltevia.ViewModels
{
    public class TaskListViewModel : BaseViewModel
    {
        /// <summary>
        /// Load handlers get an item count and an HttpStatusCode; ServiceUnavailable is used both
        /// for offline results and for HTTP request failures.
        /// </summary>
        public event EventHandler<ItemLoadCompleteEventArgs> LoadItemsCompleted;
        public event EventHandler<MilestoneClearEventArgs> MilestoneClearEvent;
        public event EventHandler<MilestoneCompleteEventArgs> MilestoneCompleteEvent;

        private int projectId;

        public TaskListViewModel(int projectId, string accessToken)
        {
            this.projectId = projectId;
            Title = Helpers.CalteviaContent.PageTitle.Tasks;
            // The collections start empty so the Clear and Add calls during a load never meet
            // null.
            Items = new ObservableCollection<Milestones>();
            PendingTasks = new List<MilestoneInstance>();
            CompletedTasks = new List<MilestoneInstance>();
            DataStore.SetAccessToken(accessToken);

            // The command is the entry point for loading; the load method itself is private.
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        public List<MilestoneInstance> PendingTasks { get; set; }

        public List<MilestoneInstance> CompletedTasks { get; set; }

        /// <summary>
        /// True only when more than four tasks are pending: 5 gives true, 4 gives false. Both load
        /// paths apply the same rule.
        /// </summary>
        public bool IsShowPendingTaskFooter { get; set; }

        /// <summary>
        /// After an online load this holds exactly one element, the whole milestones response.
        /// </summary>
        public ObservableCollection<Milestones> Items { get; set; }

        public Command LoadItemsCommand { get; set; }

        public bool IsCachedData { get; set; }

        public void UpdateAccessToken(string accessToken)
        {
            DataStore.SetAccessToken(accessToken);
        }

        /// <summary>
        /// Offline, DataStore is not called and the event carries ServiceUnavailable. A null
        /// response raises no event. A NullReferenceException becomes BadRequest, and any other
        /// exception reaches the awaiting caller.
        /// </summary>
        public async Task ClearMilestone(CalteviaMilestoneClearUpdate calteviaMilestoneClearUpdate)
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                MilestoneClearEvent?.Invoke(this, new MilestoneClearEventArgs(HttpStatusCode.ServiceUnavailable));
            }
            else
            {
                try
                {
                    var response = await DataStore.ClearMilestone(calteviaMilestoneClearUpdate);
                    if (response != null)
                        MilestoneClearEvent?.Invoke(this, new MilestoneClearEventArgs(response.StatusCode));
                }
                catch (NullReferenceException)
                {
                    MilestoneClearEvent?.Invoke(this, new MilestoneClearEventArgs(HttpStatusCode.BadRequest));
                }
            }
        }

        /// <summary>
        /// Works the same way as ClearMilestone, but with the completion update and its own event.
        /// </summary>
        public async Task CompleteMilestone(CalteviaMilestoneCompleteUpdate calteviaMilestoneCompleteUpdate)
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                MilestoneCompleteEvent?.Invoke(this, new MilestoneCompleteEventArgs(HttpStatusCode.ServiceUnavailable));
            }
            else
            {
                try
                {
                    var response = await DataStore.CompleteMilestone(calteviaMilestoneCompleteUpdate);
                    if (response != null)
                        MilestoneCompleteEvent?.Invoke(this, new MilestoneCompleteEventArgs(response.StatusCode));
                }
                catch (NullReferenceException)
                {
                    MilestoneCompleteEvent?.Invoke(this, new MilestoneCompleteEventArgs(HttpStatusCode.BadRequest));
                }
            }
        }

        private async Task ExecuteLoadItemsCommand()
        {
            IsCachedData = false;
            if (!CrossConnectivity.Current.IsConnected)
            {
                // These keys must match the ones written after a successful load, or the offline
                // read finds nothing. For example, project 12 uses "CalteviaTaskList12".
                var cacheCollectionKey = "CalteviaTaskList" + projectId.ToString();
                var cachePendingCollectionKey = "CalteviaPendingTaskList" + projectId.ToString();
                var cacheCompletedCollectionKey = "CalteviaCompletedTaskList" + projectId.ToString();
                List<MilestoneInstance> pendingTasks;
                List<MilestoneInstance> completedTasks;
                ObservableCollection<Milestones> observableCollection;

                try
                {
                    // The cached lists are read in order: pending, completed, then items. A
                    // missing key at any step throws KeyNotFoundException. Each property is
                    // assigned right after its own read, so a miss on a later key leaves earlier
                    // ones already replaced from cache.
                    pendingTasks = await BlobCache.UserAccount.GetObject<List<MilestoneInstance>>(cachePendingCollectionKey);
                    PendingTasks = pendingTasks;

                    completedTasks = await BlobCache.UserAccount.GetObject<List<MilestoneInstance>>(cacheCompletedCollectionKey);
                    CompletedTasks = completedTasks;
                    IsShowPendingTaskFooter = PendingTasks.Count > 4;

                    observableCollection = await BlobCache.UserAccount.GetObject<ObservableCollection<Milestones>>(cacheCollectionKey);

                    IsCachedData = true;
                    // The old Items instance is emptied, then the property is pointed at the
                    // cached collection.
                    Items.Clear();
                    Items = observableCollection;

                    // The offline count adds pending and completed tasks, so it covers only
                    // filtered tasks. The online count at the success branch covers every instance
                    // returned.
                    LoadItemsCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(PendingTasks.Count + CompletedTasks.Count, HttpStatusCode.ServiceUnavailable));
                }
                catch (KeyNotFoundException)
                {
                    LoadItemsCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(0, HttpStatusCode.ServiceUnavailable));
                }
                return;
            };

            // A load started while busy returns at once with no event.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                var response = await DataStore.GetMilestones(projectId);

                // Success needs both a non-null Result and OK. A null response, a null Result or
                // any other status goes to the else branch.
                if (response?.Result != null && response.StatusCode == HttpStatusCode.OK)
                {
                    Items.Clear();
                    PendingTasks.Clear();
                    CompletedTasks.Clear();

                    foreach (var task in response.Result.MilestoneInstances)
                    {
                        // Tasks that cannot be both viewed and edited are dropped, and so are
                        // those whose status is neither Pending nor Completed.
                        if (task.CanView && task.CanEdit)
                        {
                            if (task.MilestoneStatusId == (int)MilestoneStatusId.Pending)
                            {
                                PendingTasks.Add(task);
                            }
                            else if (task.MilestoneStatusId == (int)MilestoneStatusId.Completed)
                            {
                                CompletedTasks.Add(task);
                            }
                        }
                    }

                    // After loop any task mode specific sorting / updates etc
                    PendingTasks = PendingTasks.OrderBy(o => o.StageSortOrder).ThenBy(t => t.MilestoneSortOrder).ToList();
                    // Undated tasks get key 0 and sort first, then dated tasks go newest first.
                    // With no date, day 5 and day 1, the order is no date, day 5, day 1.
                    CompletedTasks = CompletedTasks.OrderBy(o => o.CompletedDate.HasValue ? 1 : 0).ThenByDescending(o => o.CompletedDate).ToList();

                    // Reset first so a shorter list after a reload hides the footer again.
                    IsShowPendingTaskFooter = false;
                    if (PendingTasks.Count > 4)
                    {
                        IsShowPendingTaskFooter = true;
                    }

                    Items.Add(response.Result);
                    // The count is all instances in the response, including ones filtered out
                    // above. Ten instances with three unviewable give 10.
                    LoadItemsCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(response.Result.MilestoneInstances.Count, response.StatusCode));
                    var cacheCollectionKey = "CalteviaTaskList" + projectId.ToString();
                    var cachePendingCollectionKey = "CalteviaPendingTaskList" + projectId.ToString();
                    var cacheCompletedCollectionKey = "CalteviaCompletedTaskList" + projectId.ToString();
                    // Written after the event, under the same keys the offline branch reads, so a
                    // later offline load sees this result.
                    await BlobCache.UserAccount.InsertObject(cacheCollectionKey, Items);
                    await BlobCache.UserAccount.InsertObject(cachePendingCollectionKey, PendingTasks);
                    await BlobCache.UserAccount.InsertObject(cacheCompletedCollectionKey, CompletedTasks);
                }
                else
                {
                    // A null response is reported as InternalServerError. An OK response with a
                    // null Result arrives here too and is reported as OK with a count of 0.
                    LoadItemsCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(0, response == null ? System.Net.HttpStatusCode.InternalServerError : response.StatusCode));
                }
            }
            catch (NullReferenceException)
            {
                // Exceptions become status codes with a count of 0: NullReferenceException to
                // BadRequest, HttpRequestException to ServiceUnavailable, and anything else to
                // InternalServerError.
                LoadItemsCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(0, HttpStatusCode.BadRequest));
            }
            catch (HttpRequestException)
            {
                LoadItemsCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(0, HttpStatusCode.ServiceUnavailable));
            }
            catch (Exception)
            {
                LoadItemsCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(0, HttpStatusCode.InternalServerError));
            }
            finally
            {
                // Always cleared, so a failed load does not block the next one.
                IsBusy = false;
            }
        }
    }
}
