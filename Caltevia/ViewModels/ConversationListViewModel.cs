/*
 * Loads one project's chat groups into Items and reports each outcome through
 * LoadConversationListCompleted as an item count plus an HTTP status code. Online, the groups come
 * from DataStore and are then cached per project with Akavache. Offline, the cached list is shown
 * instead and IsCachedData marks it. Offline results always carry ServiceUnavailable, and a count
 * of 0 means nothing was cached.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Collections.Generic;
using Plugin.Connectivity;
using Caltevia.ConsumerApi.Models;
using Caltevia.Helpers;
using System.Reactive.Linq;
using Akavache;

namespace Caltevia.ViewModels
{
	public class ConversationListViewModel : BaseViewModel
	{
		private int projectId;

		public event EventHandler<ItemLoadCompleteEventArgs> LoadConversationListCompleted;

		public ObservableCollection<ChatGroup> Items { get; set; }
		public Command LoadItemsCommand { get; set; }
		/// <summary>
		/// True only after a load served from the offline cache; every load resets it first.
		/// </summary>
		public bool IsCachedData { get; set; }

		public ConversationListViewModel(int projectId, string accessToken)
		{
			this.projectId = projectId;
			Title = CalteviaContent.PageTitle.Messages;
			Items = new ObservableCollection<ChatGroup>();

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
			// The offline branch neither checks nor sets IsBusy, so it runs even while an online
			// load is pending.
			if (!CrossConnectivity.Current.IsConnected)
			{
				// Get cached data if available
				try
				{
					// The key joins a fixed prefix and the project id; for example, project 42
					// gives "CalteviaGetConsumerChatGroups42", the same key the online branch
					// writes.
					var cachedKey = "CalteviaGetConsumerChatGroups" + projectId.ToString();
					var chatGroups = await BlobCache.UserAccount.GetObject<ObservableCollection<ChatGroup>>(cachedKey);
					// Replaces the Items reference with the cached collection rather than
					// refilling the existing one.
					Items = chatGroups;
					IsCachedData = true;
					LoadConversationListCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(Items.Count, System.Net.HttpStatusCode.ServiceUnavailable));
				}
				catch (KeyNotFoundException)
				{
					// Reached when nothing has been cached for this project yet.
					LoadConversationListCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(0, System.Net.HttpStatusCode.ServiceUnavailable));
				}
			}
			else
			{
				// Ignores the call while another online load is running; the finally block clears
				// the flag on every exit from the try.
				if (IsBusy)
					return;
				IsBusy = true;
				try
				{
					var response = await DataStore.GetConsumerChatGroups(projectId);
					if (response?.Result != null && response.StatusCode == System.Net.HttpStatusCode.OK)
					{
						Items.Clear();
						foreach (var item in response.Result)
							Items.Add(item);

						LoadConversationListCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(response.Result.Count, response.StatusCode));

						// Cache items

						var cachedKey = "CalteviaGetConsumerChatGroups" + projectId.ToString();
						// The cache is written after listeners are notified, so it holds the same
						// list that was just shown.
						await BlobCache.UserAccount.InsertObject(cachedKey, Items);
					}
					else
						LoadConversationListCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(0, response?.StatusCode ?? System.Net.HttpStatusCode.InternalServerError));
				}
				catch (NullReferenceException)
				{
					// Exceptions map to statuses: NullReferenceException to BadRequest,
					// HttpRequestException to ServiceUnavailable, and any other exception to
					// InternalServerError, each with a count of 0.
					LoadConversationListCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(0, System.Net.HttpStatusCode.BadRequest));
				}
				catch (System.Net.Http.HttpRequestException ex)
				{
					LoadConversationListCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(0, System.Net.HttpStatusCode.ServiceUnavailable));
				}
				catch (Exception ex)
				{
					LoadConversationListCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(0, System.Net.HttpStatusCode.InternalServerError));
				}
				finally
				{
					IsBusy = false;
				}
			}
		}
	}
}
