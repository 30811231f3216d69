/*
 * Shows and sends the messages of one chat group in one project. The load command fills Items and
 * ChatUserId from DataStore and caches both with Akavache under keys built from the project and
 * group ids. When offline, it falls back to those cached values. PostMessage sends a new message
 * and, once a response arrives, reloads the list before raising PostMessageCompleted. Both
 * operations share the IsBusy flag and the apiLoadStartDateTime timer, and they report their
 * timings to App Center Analytics.
 */
using System;
using Caltevia.ConsumerApi.Models;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Caltevia.Helpers;
using Microsoft.AppCenter.Analytics;
using System.Reactive.Linq;
using Akavache;

namespace Caltevia.ViewModels
{
	/// <summary>
	/// View model for group message list page
	/// </summary>
	public class GroupMessageListViewModel : BaseViewModel
	{
		private int projectId;
		private int groupId;
		/// <summary>
		/// Start time of the latest API call, set by both PostMessage and the online load; both Log
		/// methods measure elapsed time from it.
		/// </summary>
		DateTime apiLoadStartDateTime;

		public event EventHandler<ItemLoadCompleteEventArgs> LoadGroupMessageListCompleted;
		public event EventHandler<ItemPostCompleteEventArgs> PostMessageCompleted;

		/// <summary>
		/// Taken from the server's chat response and cached next to the messages so that offline
		/// loads can restore it.
		/// </summary>
		public int ChatUserId { get; set; }
		public ObservableCollection<ChatMessages> Items { get; set; }
		public Command LoadItemsCommand { get; set; }
		public bool IsCachedData { get; set; }

		public GroupMessageListViewModel(int projectId, int groupId, string accessToken)
		{
			this.projectId = projectId;
			this.groupId = groupId;
			Items = new ObservableCollection<ChatMessages>();

			// Properties which are not changed once Consumer home page opens

			DataStore.SetAccessToken(accessToken);

			LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
		}

		/// <summary>
		/// Call If there is a change in accessToken in Consumer home page
		/// </summary>
		/// <param name="accessToken"></param>
		public void UpdateAccessToken(string accessToken)
		{
			DataStore.SetAccessToken(accessToken);
		}

		public async Task PostMessage(string messageContent)
		{
			// When offline, nothing is sent and ServiceUnavailable is reported at once.
			if (!CrossConnectivity.Current.IsConnected)
			{
				PostMessageCompleted?.Invoke(this, new ItemPostCompleteEventArgs(System.Net.HttpStatusCode.ServiceUnavailable));
				return;
			}

			// A call made while a load or post is running returns without raising any event.
			if (IsBusy)
				return;

			apiLoadStartDateTime = DateTime.Now;
			IsBusy = true;

			try
			{
				var postMessage = new PostMessage();
				postMessage.ChatGroupId = groupId;
				postMessage.MessageContent = messageContent;
				var webServiceResponse = await DataStore.PostChatMessage(postMessage);
				// A null response raises no PostMessageCompleted event.
				if (webServiceResponse != null)
				{
					// The flag is cleared first because the reload returns immediately while
					// IsBusy is true; the finally block clears it again afterwards.
					IsBusy = false;
					await ExecuteLoadItemsCommand();
					// Raised after the reload, so listeners already see the refreshed Items and
					// ChatUserId; the status reported is the post's, not the reload's.
					PostMessageCompleted?.Invoke(this, new ItemPostCompleteEventArgs(webServiceResponse.StatusCode));
				}
			}
			catch (NullReferenceException)
			{
				// Only NullReferenceException becomes an event (BadRequest); any other exception
				// propagates to the caller after the finally block logs and clears IsBusy.
				PostMessageCompleted?.Invoke(this, new ItemPostCompleteEventArgs(System.Net.HttpStatusCode.BadRequest));
			}
			finally
			{
				LogLoadPostApiEvent();
				IsBusy = false;
			}
		}

		/// <summary>
		/// Logs the post timing; a null time string is sent as empty text.
		/// </summary>
		void LogLoadPostApiEvent()
		{
			string pageName = "Message Post API Response";
			Analytics.TrackEvent(pageName, new System.Collections.Generic.Dictionary<string, string> {
						{"Time Taken", Utility.TimeTaken(apiLoadStartDateTime) ?? "" } });
		}

		/// <summary>
		/// Logs the load timing together with the item count, so 25 loaded messages give the time
		/// text followed by " for 25 items".
		/// </summary>
		void LogLoadApiEvent()
		{
			string pageName = "Message List API Response";
			Analytics.TrackEvent(pageName, new System.Collections.Generic.Dictionary<string, string> {
						{"Time Taken", $"{Utility.TimeTaken(apiLoadStartDateTime)} for {Items.Count} items" } });
		}

		/// <summary>
		/// Load item commad can be called because of 
		/// 1. Entering page first tile
		/// 2. Page blue refresh button is pressed
		/// 3. Red retry button pressed(In case of error)
		/// </summary>
		/// <returns></returns>
		async Task ExecuteLoadItemsCommand()
		{
			IsCachedData = false;
			if (!CrossConnectivity.Current.IsConnected)
			{
				// Get cached data if available
				try
				{
					// Each key appends the project id and then the group id to a prefix; for
					// example, project 5 and group 7 give "CalteviaGetChat57" and
					// "CalteviaChatUserId57".
					var cachedKey = "CalteviaGetChat" + this.projectId.ToString() + groupId.ToString();
					var cachedChatUserIdKey = "CalteviaChatUserId" + this.projectId.ToString() + groupId.ToString();

					// If chatUserId not found in cache, throw key not found exception so that results will be loaded from api directly
					ChatUserId = await BlobCache.UserAccount.GetObject<int>(cachedChatUserIdKey);

					// Reached only after ChatUserId was found; a missing key at either step ends
					// in the catch below, which reports 0 items.
					var chatMessages = await BlobCache.UserAccount.GetObject<ObservableCollection<ChatMessages>>(cachedKey);

					// Replaces the Items reference instead of refilling the existing collection.
					Items = chatMessages;
					IsCachedData = true;
					LoadGroupMessageListCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(Items.Count, System.Net.HttpStatusCode.ServiceUnavailable));
				}
				catch (System.Collections.Generic.KeyNotFoundException)
				{
					LoadGroupMessageListCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(0, System.Net.HttpStatusCode.ServiceUnavailable));
				}
			}
			else
			{
				// Unlike the offline branch, the online branch is guarded by IsBusy.
				if (IsBusy)
					return;

				apiLoadStartDateTime = DateTime.Now;
				IsBusy = true;

				try
				{

					var response = await DataStore.GetChat(projectId, groupId, false);
					if (response?.Result != null && response.StatusCode == System.Net.HttpStatusCode.OK)
					{
						Items.Clear();
						ChatUserId = response.Result.ChatUserId;

						foreach (var item in response.Result.Messages)
						{
							Items.Add(item);
						}
						// Raised before caching, with the number of messages the server returned.
						LoadGroupMessageListCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(response.Result.Messages.Count, response.StatusCode));

						var cachedKey = "CalteviaGetChat" + this.projectId.ToString() + groupId.ToString();

						// Cache items
						await BlobCache.UserAccount.InsertObject(cachedKey, Items);

						var cachedChatUserIdKey = "CalteviaChatUserId" + this.projectId.ToString() + groupId.ToString();

						// Cache items
						await BlobCache.UserAccount.InsertObject(cachedChatUserIdKey, ChatUserId);
					}
					else
						LoadGroupMessageListCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(0, response?.StatusCode ?? System.Net.HttpStatusCode.InternalServerError));
				}
				catch (NullReferenceException)
				{
					// Exceptions map to statuses: NullReferenceException to BadRequest,
					// HttpRequestException to ServiceUnavailable, and any other exception to
					// InternalServerError, each with a count of 0.
					LoadGroupMessageListCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(0, System.Net.HttpStatusCode.BadRequest));
				}
				catch (System.Net.Http.HttpRequestException ex)
				{
					LoadGroupMessageListCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(0, System.Net.HttpStatusCode.ServiceUnavailable));
				}
				catch (Exception ex)
				{
					LoadGroupMessageListCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(0, System.Net.HttpStatusCode.InternalServerError));
				}
				finally
				{
					// Timing is logged on every online exit, failures included, measured from the
					// start time set above.
					LogLoadApiEvent();
					IsBusy = false;
				}
			}
		}
	}
}
