/*
 * Builds the app menu for one project. The command first reads menu entries from a bundled JSON
 * file. Then, when online and not already busy, it fetches the unread-message and pending-task
 * counts and the consumer's property list. The property whose ProjectId matches is patched with
 * those counts, stored in UpdatedProperty and announced through LoadUpdatedPropertyCompleted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using Caltevia.ConsumerApi.Models;
using Newtonsoft.Json;
using Plugin.Connectivity;

namespace Caltevia.ViewModels
{
	public class AppMenuViewModel : BaseViewModel
	{
		private int projectId;
		/// <summary>
		/// Counts from the last fetch that returned OK; they stay null until such a fetch, and the
		/// property patch below reads them.
		/// </summary>
		private UnreadMessageCount unreadMessageCount;
		private PendingTaskCount pendingTaskCount;

		public event EventHandler<ItemLoadCompleteEventArgs> LoadUpdatedPropertyCompleted;

		public ConsumerProperty UpdatedProperty { get; set; }
		public ObservableCollection<AppMenuItemModel> Items { get; set; }
		public Command LoadItemsCommand { get; set; }

		public AppMenuViewModel(int projectId, string accessToken)
		{
			this.projectId = projectId;

			Items = new ObservableCollection<AppMenuItemModel>();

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
		/// Only changes which project later loads query and match against; it does not reload by
		/// itself.
		/// </summary>
		public void UpdateProjectID(int projectId)
		{
			this.projectId = projectId;
		}

		async Task ExecuteLoadItemsCommand()
		{
			// Load app menu items

			using (StreamReader r = new StreamReader("AppMenuItems.json"))
			{
				// Menu entries are refreshed before the connectivity and busy checks, so the menu
				// is filled even offline or while a network load is running.
				Items.Clear();
				string json = r.ReadToEnd();
				var items = JsonConvert.DeserializeObject<List<AppMenuItemModel>>(json);
				foreach (var item in items)
					Items.Add(item);
			}

			if (!CrossConnectivity.Current.IsConnected)
				return;

			if (IsBusy)
				return;

			IsBusy = true;

			try
			{
				var responseUnread = await DataStore.GetUnreadMessageCount(projectId);
				if (responseUnread?.Result != null && responseUnread.StatusCode == System.Net.HttpStatusCode.OK)
				{
					unreadMessageCount = responseUnread.Result;
				}
			}
			catch (Exception ex)
			{
			}

			try
			{
				var responsePending = await DataStore.GetPendingTaskCount(projectId);
				if (responsePending?.Result != null && responsePending.StatusCode == System.Net.HttpStatusCode.OK)
				{
					pendingTaskCount = responsePending.Result;
				}
			}
			catch (Exception ex)
			{
			}

			try
			{
				var response = await DataStore.GetConsumerProperties();
				if (response?.Result != null && response.StatusCode == System.Net.HttpStatusCode.OK)
				{
					foreach (var prop in response.Result)
					{
						if (prop.ProjectId == projectId)
						{
							// When no count is stored, the value from the property list is kept;
							// for example, a null unreadMessageCount and a prop.UnreadMessageCount
							// of 3 leaves 3.
							prop.UnreadMessageCount = unreadMessageCount?.Count ?? prop.UnreadMessageCount;
							prop.PendingTaskCount = pendingTaskCount?.Count ?? prop.PendingTaskCount;
							UpdatedProperty = prop;
							// Raised only for the first matching property, with a count of 1; if
							// no property matches, no event is raised.
							LoadUpdatedPropertyCompleted?.Invoke(this, new ItemLoadCompleteEventArgs(1, response.StatusCode));
							break;
						}
					}
				}
				else
					return;
			}
			catch (Exception ex)
			{
			}
			finally
			{
				IsBusy = false;
			}
		}
	}
}
