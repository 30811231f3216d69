/*
 * Fetches one project's SVG diagram and delivers it through the PropertyChainSvgCompleted event
 * instead of a return value. Offline, it reads the diagram last cached under a per-project key and
 * sets IsCachedData. Online, it asks DataStore, passes on the result, caches it only on OK, and
 * turns exceptions into status codes. IsBusy keeps a second online fetch from starting while one
 * is running.
 */
using Akavache;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace Caltevia.ViewModels
{
    public class PropertyChainViewModel : BaseViewModel
    {
        public event EventHandler<PropertyChainSvgCompleteEventArgs> PropertyChainSvgCompleted;

        /// <summary>
        /// Set once in the constructor; it picks both the item to fetch and the cache key, so
        /// project 7 reads and writes "CalteviaGetConsumerChainSvg7".
        /// </summary>
        private int projectId;

        public PropertyChainViewModel(int projectId, string accessToken)
        {
            this.projectId = projectId;
            // The token is handed to DataStore before any fetch can run.
            DataStore.SetAccessToken(accessToken);
        }

        /// <summary>
        /// Reset to false at the start of each fetch and set to true only after a cache read
        /// succeeds.
        /// </summary>
        public bool IsCachedData { get; set; }

        public void UpdateAccessToken(string accessToken)
        {
            DataStore.SetAccessToken(accessToken);
        }

        public async Task GetPropertyChainSvg()
        {
            IsCachedData = false;
            // The offline branch never checks or sets IsBusy, so it runs even while an online
            // fetch is still pending.
            if (!CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    // Must match the key written after a successful online fetch, or nothing is
                    // found here.
                    var cacheCollectionKey = "CalteviaGetConsumerChainSvg" + projectId.ToString();
                    var svgData = await BlobCache.UserAccount.GetObject<string>(cacheCollectionKey);

                    IsCachedData = true;

                    // ServiceUnavailable marks the offline case even when cached data is present,
                    // so handlers tell cached from missing data by the SVG argument or
                    // IsCachedData.
                    PropertyChainSvgCompleted?.Invoke(this, new PropertyChainSvgCompleteEventArgs(HttpStatusCode.ServiceUnavailable, svgData));
                }
                catch (KeyNotFoundException)
                {
                    // No cached entry for this project, so handlers get null data.
                    PropertyChainSvgCompleted?.Invoke(this, new PropertyChainSvgCompleteEventArgs(HttpStatusCode.ServiceUnavailable, null));
                }

                return;
            };

            // A call made while busy returns without raising any event.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                var response = await DataStore.GetConsumerChainSvg(projectId);

                // Whatever the status code, the result is passed on; only a successful one is
                // cached, so a failed fetch keeps the good cached diagram. A null response raises
                // no event.
                if (response != null)
                {
                    PropertyChainSvgCompleted?.Invoke(this, new PropertyChainSvgCompleteEventArgs(response.StatusCode, response.Result));

                    var cacheCollectionKey = "CalteviaGetConsumerChainSvg" + projectId.ToString();                    

                    if (response.StatusCode == HttpStatusCode.OK)
                        await BlobCache.UserAccount.InsertObject(cacheCollectionKey, response.Result);
                }                
            }
            catch (NullReferenceException)
            {
                // Exceptions are mapped to status codes: NullReferenceException to BadRequest,
                // HttpRequestException to ServiceUnavailable, anything else to
                // InternalServerError, each with null data.
                PropertyChainSvgCompleted?.Invoke(this, new PropertyChainSvgCompleteEventArgs(HttpStatusCode.BadRequest, null));
            }
            catch (HttpRequestException)
            {
                PropertyChainSvgCompleted?.Invoke(this, new PropertyChainSvgCompleteEventArgs(HttpStatusCode.ServiceUnavailable, null));
            }
            catch (Exception)
            {
                PropertyChainSvgCompleted?.Invoke(this, new PropertyChainSvgCompleteEventArgs(HttpStatusCode.InternalServerError, null));
            }
            finally
            {
                // Cleared on every exit path so the next call is not blocked.
                IsBusy = false;
            }
        }
    }
}
