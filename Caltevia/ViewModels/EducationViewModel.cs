/*
 * Loads the list of education sections and the content of single education pages through
 * DataStore, and reports each outcome by raising an event instead of returning a value. When the
 * device is offline, both loads read the last copy saved in the Akavache UserAccount cache and set
 * IsCachedData. After a successful online fetch, the event is raised first and the result is then
 * written to that cache. The access token is handed to DataStore in the constructor and can be
 * replaced later with UpdateAccessToken. Awaiting the cache's observables depends on
 * System.Reactive.Linq.
 */
using Caltevia.ConsumerApi.Models;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Reactive.Linq;
using System.Threading.Tasks;

using Akavache;

namespace Caltevia.ViewModels
{
    public class EducationViewModel : BaseViewModel
    {
        /// <summary>
        /// When offline this is replaced by the cached collection instance, but when online it is
        /// cleared and refilled in place.
        /// </summary>
        public ObservableCollection<EducationSection> Items { get; set; }
        public Command LoadItemsCommand { get; set; }
        public Command LoadItemDetailCommand { get; set; }
        /// <summary>
        /// Reset to false at the start of each load and set to true only on an offline cache hit,
        /// so handlers can tell stale data from fresh data.
        /// </summary>
        public bool IsCachedData { get; set; }

        int projectId;

        public EducationViewModel(int projectId, string accessToken)
        {
            this.projectId = projectId;
            Items = new ObservableCollection<EducationSection>();
            DataStore.SetAccessToken(accessToken);
            // The async lambda needs no error handling of its own, because ExecuteLoadItemsCommand
            // catches every exception and reports it through LoadItemsCompleted.
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        public void UpdateAccessToken(string accessToken)
        {
            DataStore.SetAccessToken(accessToken);
        }

        public event EventHandler<ItemLoadCompleteEventArgs> LoadItemsCompleted;
        public event EventHandler<EducationDetailCompleteEventArgs> EducationDetailCompleted;

        /// <summary>
        /// The page content arrives only through EducationDetailCompleted, and every path through
        /// this method raises that event once, except a failed cache write.
        /// </summary>
        public async Task GetItemDetail(string pageId)
        {
            IsCachedData = false;
            if (!CrossConnectivity.Current.IsConnected)
            {
                // return last cached data
                var cacheKey = $"CalteviaGetEducationPageContent{pageId}";
                try
                {
                    var data = await BlobCache.UserAccount.GetObject<EducationPageContent>(cacheKey);
                    IsCachedData = true;
                    // The status is ServiceUnavailable even on a cache hit, so handlers must check
                    // IsCachedData or the content to see that data was found.
                    EducationDetailCompleted?.Invoke(this, new EducationDetailCompleteEventArgs(HttpStatusCode.ServiceUnavailable, data));
                    return;
                }
                catch (KeyNotFoundException)
                {
                    EducationDetailCompleted?.Invoke(this, new EducationDetailCompleteEventArgs(HttpStatusCode.ServiceUnavailable, null));
                    return;
                }
            }

            try
            {
                var itemDetailResponse = await DataStore.GetEducationPageContent(pageId);
                // Content is accepted only when it is non-null and the status is OK. Any other
                // response is passed on with its own status.
                if (itemDetailResponse?.Result != null && itemDetailResponse.StatusCode == HttpStatusCode.OK)
                {
                    // The event is raised before the cache write. If InsertObject throws, the
                    // general catch raises the event a second time with InternalServerError.
                    EducationDetailCompleted?.Invoke(this, new EducationDetailCompleteEventArgs(itemDetailResponse.StatusCode, itemDetailResponse.Result));
                    var cacheKey = $"CalteviaGetEducationPageContent{pageId}";
                    await BlobCache.UserAccount.InsertObject(cacheKey, itemDetailResponse.Result);
                }
                else
                {
                    // A null response has no status of its own, so it is reported as
                    // InternalServerError.
                    EducationDetailCompleted?.Invoke(this, new EducationDetailCompleteEventArgs(itemDetailResponse?.StatusCode ?? HttpStatusCode.InternalServerError, itemDetailResponse?.Result));
                }

            }
            catch (NullReferenceException)
            {
                EducationDetailCompleted?.Invoke(this, new EducationDetailCompleteEventArgs(HttpStatusCode.BadRequest, null));
            }
            catch (System.Net.Http.HttpRequestException)
            {
                EducationDetailCompleted?.Invoke(this, new EducationDetailCompleteEventArgs(HttpStatusCode.ServiceUnavailable, null));
            }
            catch (Exception)
            {
                EducationDetailCompleted?.Invoke(this, new EducationDetailCompleteEventArgs(HttpStatusCode.InternalServerError, null));
            }
        }

        async Task ExecuteLoadItemsCommand()
        {
            IsCachedData = false;
            // The offline check comes before the IsBusy guard, so the cached path neither waits
            // for nor sets IsBusy.
            if (!CrossConnectivity.Current.IsConnected)
            {
                // return last cached data
                var cacheKey = "CalteviaGetEducationSections";
                try
                {
                    var data = await BlobCache.UserAccount.GetObject<ObservableCollection<EducationSection>>(cacheKey);
                    Items = data;
                    IsCachedData = true;
                    LoadItemsCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(Items.Count, HttpStatusCode.ServiceUnavailable));
                    return;
                }
                catch (KeyNotFoundException)
                {
                    LoadItemsCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(0, HttpStatusCode.ServiceUnavailable));
                    return;
                }
            }

            // A load that starts while another is running returns here without raising
            // LoadItemsCompleted.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                var itemResponse = await DataStore.GetEducationSections();
                if (itemResponse?.Result != null && itemResponse.StatusCode == HttpStatusCode.OK)
                {
                    // Clearing and refilling keeps the same collection instance that bindings
                    // already hold.
                    Items.Clear();

                    foreach (var item in itemResponse.Result)
                        Items.Add(item);

                    LoadItemsCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(itemResponse.Result.Count, itemResponse.StatusCode));

                    var cacheKey = "CalteviaGetEducationSections";
                    // The whole current collection is cached under the same key that the offline
                    // path reads.
                    await BlobCache.UserAccount.InsertObject(cacheKey, Items);
                }
                else
                {
                    LoadItemsCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(0, itemResponse?.StatusCode ?? HttpStatusCode.InternalServerError));
                }
            }
            catch (NullReferenceException)
            {
                LoadItemsCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(0, HttpStatusCode.BadRequest));
            }
            catch (System.Net.Http.HttpRequestException)
            {
                LoadItemsCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(0, HttpStatusCode.ServiceUnavailable));
            }
            catch (Exception)
            {
                LoadItemsCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(0, HttpStatusCode.InternalServerError));
            }
            finally
            {
                // Runs on every path after IsBusy was set, so a failure never leaves the view
                // model stuck busy.
                IsBusy = false;
            }
        }
    }
}
