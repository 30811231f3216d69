/*
 * Lists the user's message groups and opens a chat page, either for a tapped group or for the
 * group whose id is stored in Settings.MessageGroupId. Every start reloads the list. When items
 * are already held they are shown first and refreshed quietly; otherwise a progress dialog covers
 * the first load. Results arrive in LoadConversationListCompleted, which sends a local
 * badge-update broadcast, hides the spinners and branches on the HTTP status, with one automatic
 * token refresh before logout. The chosen group is serialized to JSON and passed to the chat
 * fragment.
 */
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using Caltevia.ConsumerApi.Models;
using Caltevia.Droid.Adapters;
using Caltevia.Droid.Helpers;
using Caltevia.ViewModels;
using Newtonsoft.Json;
using Caltevia.Droid.Activities;

namespace Caltevia.Droid.Fragments
{
    public class MessageGroupFragment : BaseFragment
    {
        public ConversationListViewModel ViewModel { get; set; }
        private Context context;
        /// <summary>
        /// The host is cast to HomeActivity in OnCreateView, so this fragment expects to live in
        /// that activity.
        /// </summary>
        private HomeActivity activity;
        private ListView listView;
        private Android.Support.V4.Widget.SwipeRefreshLayout refreshLayout;
        private MessageGroupListAdapter listAdapter;
        /// <summary>
        /// Lets one Unauthorized result trigger a token refresh and reload; it is cleared by the
        /// next OK, and a second Unauthorized before then logs out.
        /// </summary>
        private bool TokenAutoRefreshed { get; set; }

        public static MessageGroupFragment NewInstance(string title)
        {
            var fragment = new MessageGroupFragment { Arguments = new Bundle() };
            fragment.Arguments.PutString(ArgTitle, title);
            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            SetToolbarTitle(Title);
            SetToolbarRightText(null);
            SetToolbarRightIcon(null);
            var view = inflater.Inflate(Resource.Layout.page_message_group_list, container, false);
            context = Activity;
            activity = (HomeActivity)Activity;
            refreshLayout = view.FindViewById<Android.Support.V4.Widget.SwipeRefreshLayout>(Resource.Id.pageMessageGroupRefreshLayout);
            listView = view.FindViewById<ListView>(Resource.Id.pageMessageGroupListView);
            refreshLayout.SetColorSchemeColors(ContextCompat.GetColor(context, Resource.Color.primaryMaterialColor));
            refreshLayout.Refresh += RefreshLayout_Refresh;
            listAdapter = new MessageGroupListAdapter(context);
            listView.Adapter = listAdapter;
            listView.ItemClick += ListView_ItemClick;

            if (ViewModel == null)
            {
                ViewModel = new ConversationListViewModel(Settings.ProjectId, Settings.AccessToken);
                ViewModel.LoadConversationListCompleted += LoadConversationListCompleted;
            }

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();

            if (ViewModel == null)
            {
                return;
            }

            // Unlike the education page, this page reloads on every start; only an empty list gets
            // the blocking progress dialog.
            if (ViewModel.Items.Count == 0)
            {
                ShowProgressDialog(context.Resources.GetString(Resource.String.loadingData));
            }
            else
            {
                ShowMessageGroupListData();
            }
            ViewModel.LoadItemsCommand.Execute(null);
        }

        public override void OnDestroyView()
        {
            DismissProgressDialog();
            base.OnDestroyView();
        }

        private void RefreshLayout_Refresh(object sender, System.EventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }
            DismissErrorBar();
            refreshLayout.Refreshing = true;
            ViewModel.LoadItemsCommand.Execute(null);
        }

        private async void LoadConversationListCompleted(object sender, BaseViewModel.ItemLoadCompleteEventArgs e)
        {
            if (!IsAdded)
            {
                return;
            }

            // Broadcast on every completion, whatever the status, to any local receiver registered
            // for this action.
            var refreshIntent = new Intent("badge-update-receiver");
            LocalBroadcastManager.GetInstance(activity).SendBroadcast(refreshIntent);

            DismissProgressDialog();
            DismissErrorBar();
            refreshLayout.Refreshing = false;

            if (e.StatusCode == System.Net.HttpStatusCode.OK)
            {
                TokenAutoRefreshed = false;
                // The count reported by the event, not ViewModel.Items, decides whether anything
                // is bound; see AddListItems.
                AddListItems(e.Count);
            }
            else if (e.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                if (!TokenAutoRefreshed)
                {
                    TokenAutoRefreshed = true;
                    ShowProgressDialog(GetString(Resource.String.loadingData));
                    await RefreshTokenAndReloadData();
                }
                else
                {
                    await activity.DoUserLogoutAsync(false);
                }
            }
            else if (e.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
                CalteviaApplication.OpenPropertyListPage(this);
            }
            else if (e.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable && ViewModel.IsCachedData)
            {
                AddListItems(e.Count);
                ShowErrorBar(e.StatusCode, Caltevia.Helpers.Utility.GetLoadingErrorMessageforStatusCode(e.StatusCode));
            }
            else
            {
                ShowErrorBar(e.StatusCode, Caltevia.Helpers.Utility.GetLoadingErrorMessageforStatusCode(e.StatusCode));
            }
        }

        /// <summary>
        /// When the count is 0 nothing is bound, so an empty result leaves the list as it was.
        /// Example: if MessageGroupId is 42 and an item has ChatGroupId 42, the list is shown, that
        /// chat opens, and the id is reset to 0 so later loads do not open it again. With no match,
        /// the id is kept for a later load.
        /// </summary>
        private void AddListItems(int count)
        {
            if (count > 0)
            {
                ShowMessageGroupListData();
                var chatGroup = ViewModel.Items.FirstOrDefault(p => p.ChatGroupId == Settings.MessageGroupId);
                if (chatGroup != null)
                {
                    OpenMessageChatPage(chatGroup);
                    Settings.MessageGroupId = 0;
                }
            }
        }

        private async Task RefreshTokenAndReloadData()
        {
            await CalteviaApplication.RefreshAccessTokenAsync();
            ViewModel.UpdateAccessToken(Settings.AccessToken);
            ViewModel.LoadItemsCommand.Execute(null);
        }
        private void DialogNegativeHandler(object sender, DialogClickEventArgs e)
        {
            var dialog = sender as Android.App.Dialog;
            dialog?.Dismiss();
        }

        private void ShowMessageGroupListData()
        {
            if (listView.HeaderViewsCount <= 0)
            {
                var headerView = LayoutInflater.Inflate(Resource.Layout. page_message_group_list_header, listView, false);
                listView.AddHeaderView(headerView);
            }
            listAdapter.SetItems(ViewModel.Items);
        }

        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Rows with a negative id, such as the header, are skipped. Any other row's id is used
            // as its index into ViewModel.Items.
            if (e.Id >= 0)
            {
                OpenMessageChatPage(ViewModel.Items[(int)e.Id]);
            }
        }

        private void OpenMessageChatPage(ChatGroup chatGroup)
        {
            // A null, empty or whitespace group name falls back to the current property's
            // formatted address as the chat title.
            var chatTitle = !string.IsNullOrWhiteSpace(chatGroup.GroupName) ? chatGroup.GroupName : Settings.GetCurrentProperty().FormattedAddress;
            // The group reaches MessageFragment as JSON text produced by Json.NET, alongside the
            // title.
            var chatGroupJsonData = JsonConvert.SerializeObject(chatGroup);
            var fragment = MessageFragment.NewInstance(chatTitle, chatGroupJsonData);
            FragmentManager.BeginTransaction().Replace(Resource.Id.container, fragment).AddToBackStack(null).Commit();
        }
    }
}
