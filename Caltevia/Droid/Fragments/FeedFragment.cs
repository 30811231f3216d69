/*
 * Shows the property feed as a grouped list with every group expanded, plus pull-to-refresh and
 * paging. OnStart loads the first page, or refills a recreated adapter from the view model's
 * items. OnScroll asks for the next page when the last row comes into view, and the
 * FeedItemLoading flag stops scrolling from starting another request while one is running. Every
 * load ends in LoadFeedListItemsCompleted, which sends a badge-update broadcast, clears the
 * loading state and handles the status. Row taps switch bottom-navigation tabs or open the
 * education detail and milestone info views.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Content;
using Android.Support.V4.Widget;
using Android.Support.V4.App;
using Caltevia.Droid.Activities;
using Caltevia.Droid.Adapters;
using Caltevia.Droid.Interfaces;
using Caltevia.Helpers;
using Caltevia.ViewModels;
using Caltevia.Droid.Helpers;
using Caltevia.ConsumerApi.Models;

namespace Caltevia.Droid.Fragments
{
    public class FeedFragment : BaseFragment, ExpandableListView.IOnGroupClickListener, AbsListView.IOnScrollListener, IFeedItemInteraction
    {
        private Context context;
        private HomeActivity activity;
        private ExpandableListView listView;
        private SwipeRefreshLayout refreshLayout;
        private FeedListAdapter listAdapter;
        private View listLoadMoreView;


        /// <summary>
        /// Created in OnCreateView once per fragment instance and kept across view recreation, so
        /// loaded items survive and the completion handler is attached only once.
        /// </summary>
        public PropertyFeedViewModel ViewModel { get; set; }
        /// <summary>
        /// Set when a 401 triggers a token refresh; another 401 before a successful load then logs
        /// the user out instead of refreshing again.
        /// </summary>
        private bool TokenAutoRefreshed { get; set; }
        /// <summary>
        /// True from the moment a load is requested until LoadFeedListItemsCompleted runs; OnScroll
        /// checks it so it does not request another page meanwhile.
        /// </summary>
        private bool FeedItemLoading { get; set; }

        public static FeedFragment NewInstance(string title)
        {
            FeedFragment fragment = new FeedFragment { Arguments = new Bundle() };
            fragment.Arguments.PutString(ArgTitle, title);
            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetToolbarTitle(Title);
            SetToolbarRightText(null);
            SetToolbarRightIcon(null);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_news, container, false);

            context = this.Activity;
            activity = (HomeActivity)this.Activity;
            refreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swipeRefreshLayout_news);
            listView = view.FindViewById<ExpandableListView>(Resource.Id.listView_news);

            //Refresh Layout Setup
            refreshLayout.SetColorSchemeColors(ContextCompat.GetColor(context, Resource.Color.background_caltevia_color));
            refreshLayout.Refresh += RefreshLayout_Refresh;

            //Load More List Item View Setup
            listLoadMoreView = LayoutInflater.Inflate(Resource.Layout.item_load_more, listView, false);

            //ListView Setup
            listView.SetOnScrollListener(this);
            listAdapter = new FeedListAdapter(context, this);
            listView.SetAdapter(listAdapter);
            listView.SetOnGroupClickListener(this);
            listView.ChildClick += ListView_ChildClick;

            //MVVM Entities Initialization Setup
            if (ViewModel == null)
            {
                ViewModel = new PropertyFeedViewModel(Settings.ProjectId, Settings.AccessToken);
                ViewModel.LoadItemsCompleted += LoadFeedListItemsCompleted;
            }

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();

            //Check Viewmodel is available or not
            if (ViewModel == null)
                return;

            //Check News item is available or not. If not available fetch items from API.
            if (ViewModel.Items.Count == 0)
            {
				ShowProgressDialog(context.Resources.GetString(Resource.String.loading_text));
                // Set before Execute so that OnScroll, if it fires while the list is still empty,
                // does not start a second load.
                FeedItemLoading = true;
                ViewModel.LoadItemsCommand.Execute(null);
            }
            else
            {
                // A recreated view has a new, empty adapter: it is filled from the held items.
                AddListItems(0, ViewModel.Items.Count);
            }
        }

        public override void OnDestroyView()
        {
            //Dismiss Progress Dialog
            DismissProgressDialog();

            base.OnDestroyView();
        }

        //----------------------------------------------------------------
        // ExpandableListView.IOnGroupClickListener
        //----------------------------------------------------------------
        public bool OnGroupClick(ExpandableListView parent, View clickedView, int groupPosition, long id)
        {
            //This will be called if user clicks on parent.
            //We are returning true because we want to handle it on our own.
            return true;
        }

        //----------------------------------------------------------------
        // AbsListView.IOnScrollListener
        //----------------------------------------------------------------
        public void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
        {
            //Check Viewmodel is available or not
            if (ViewModel == null)
                return;

            if (firstVisibleItem >= 0)
            {
                // Example: first visible 10 with 5 visible and 15 in total gives 15 >= 15, so the
                // bottom is in view. An empty list (0 + 0 >= 0) also counts as scrolled to the
                // end.
                bool scrolledToItemCount = (firstVisibleItem + visibleItemCount) >= totalItemCount;

                if (scrolledToItemCount && (!FeedItemLoading) && !ViewModel.IsLastPage)
                {
                    // The load-more footer is added only when rows already exist; AddListItems or
                    // a failed load removes it again.
                    if (totalItemCount > 0)
                        listView.AddFooterView(listLoadMoreView);

                    FeedItemLoading = true;
                    ViewModel.LoadItemsCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// Required by IOnScrollListener; paging only needs OnScroll.
        /// </summary>
        public void OnScrollStateChanged(AbsListView view, [GeneratedEnum] ScrollState scrollState)
        {
        }

        //----------------------------------------------------------------
        // IFeedItemInteraction
        //----------------------------------------------------------------
        public void FeedEducationReadMoreClick(int groupPosition, int childPosition)
        {
            // Both indices refer to ViewModel.Items, the list the adapter was given in
            // AddListItems; the cast below throws if the row holds another feed type.
            PropertyFeedItem propertyFeedItem = ViewModel.Items[groupPosition].ItemList[childPosition];
            EducationPropertyFeed educationDashboard = (EducationPropertyFeed) propertyFeedItem.FeedItem;

            OpenEducationDetailView(educationDashboard.EducationPageId);
            // Set after the detail fragment replaces the container and before the More tab is
            // selected; EducationDetailFragment clears it again in its OnCreateView.
            Settings.KeepMoreNavItemSelected = true;

			if (activity != null)
			{
				activity.BottomNavigationView.SelectedItemId = activity.GetMenuItemId(HomeActivity.TabEnum.MoreTab);
			}
        }

        public void FeedMilestoneInfoClick(int groupPosition, int childPosition)
        {
            PropertyFeedItem propertyFeedItem = ViewModel.Items[groupPosition].ItemList[childPosition];
            MilestoneDuePropertyFeed taskInfo = (MilestoneDuePropertyFeed)propertyFeedItem.FeedItem;

            // The milestone description becomes the dialog title and its help text the dialog
            // body.
            OpenMilestoneInfoDialogView(taskInfo.Description, taskInfo.DueDateDisplayString, taskInfo.HelpText);
        }

        private void RefreshLayout_Refresh(object sender, EventArgs e)
        {
            //Check Viewmodel is available or not
            if (ViewModel == null)
                return;

            DismissErrorBar();
            refreshLayout.Refreshing = true;
            // Marked as loading so scrolling cannot request another page while the refresh runs.
            FeedItemLoading = true;
            //reload news list to fresh items
            ViewModel.ResetDataForRealoading();
            // The adapter is handed the items after the reset and before the new load, so it shows
            // the reset state while the request runs.
            listAdapter.SetItems(ViewModel.Items);
            ViewModel.LoadItemsCommand.Execute(null);
        }

        private void ListView_ChildClick(object o, ExpandableListView.ChildClickEventArgs e)
        {
            if (e.Id >= 0)
            {
                PropertyFeedItem propertyFeedItem = ViewModel.Items[e.GroupPosition].ItemList[e.ChildPosition];

                // Each feed type maps to a bottom-navigation tab: a chat count stores its chat
                // group id and opens Messages, both care contact types open Home, and every other
                // type opens Tasks.
                switch (propertyFeedItem.Type)
                {
                    case PropertyFeedItemType.ChatMessageCountPropertyFeed:
                        ChatMessageCountPropertyFeed messageCount = (ChatMessageCountPropertyFeed) propertyFeedItem.FeedItem;

                        Settings.MessageGroupId = messageCount.ChatGroupId;
                        if (activity != null)
                        {
							activity.BottomNavigationView.SelectedItemId = activity.GetMenuItemId(HomeActivity.TabEnum.MessageTab);
                        }
                        break;
					case PropertyFeedItemType.ContactCare:
						if (activity != null)
						{
							activity.BottomNavigationView.SelectedItemId = activity.GetMenuItemId(HomeActivity.TabEnum.HomeTab);
						}
						break;

					case PropertyFeedItemType.ContactCareDormant:
						if (activity != null)
						{
							activity.BottomNavigationView.SelectedItemId = activity.GetMenuItemId(HomeActivity.TabEnum.HomeTab);
						}
						break;

					default:
                        if (activity != null)
                        {
							activity.BottomNavigationView.SelectedItemId = activity.GetMenuItemId(HomeActivity.TabEnum.TaskTab);
                        }
                        break;
                }
			}
        }

        private async void LoadFeedListItemsCompleted(object sender, BaseViewModel.FeedItemLoadCompleteEventArgs e)
        {
            if (!IsAdded)
                return;

            // Every completed load, successful or not, sends this broadcast through
            // LocalBroadcastManager, so receivers registered for that action hear that a load
            // finished.
            Intent intent = new Intent("badge-update-receiver");
            LocalBroadcastManager.GetInstance(activity).SendBroadcast(intent);
            
            DismissProgressDialog();
            DismissErrorBar();
            refreshLayout.Refreshing = false;
            // Cleared before the status checks, so scrolling can request a page again whatever the
            // outcome.
            FeedItemLoading = false;

            if (e.StatusCode == System.Net.HttpStatusCode.OK)
            {
                // A successful load re-arms the one-time token refresh.
                TokenAutoRefreshed = false;
                AddListItems(e.NewSection, e.Count);
            } else if (e.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                // The first 401 since the last success refreshes the token and reloads. A second
                // 401 means the refreshed token failed too, so the user is logged out.
                if (!TokenAutoRefreshed)
                {
                    TokenAutoRefreshed = true;
                    ShowProgressDialog(GetString(Resource.String.loading_text));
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
            else
            {
                // On 503 with cached data the cached items are shown; any other failure removes
                // the load-more footer so it does not stay on screen. The error bar is shown in
                // both cases.
                if (e.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable &&
                    ViewModel.IsCachedData)
                {
                    AddListItems(e.NewSection, e.Count);
                }
                else
                {
                    listView.RemoveFooterView(listLoadMoreView);
                }
				ShowErrorBar(e.StatusCode, Utility.GetLoadingErrorMessageforStatusCode(e.StatusCode));
            }    
        }

        private void AddListItems(int section, int count)
        {
            // An empty list shows loading while another page will load (OnScroll starts it);
            // after the last page nothing is loading, so nothing is shown.
            if (section <= 0 && count <= 0 && !ViewModel.IsLastPage)
                ShowProgressDialog(null);

            if (listView.FooterViewsCount >= 0)
                listView.RemoveFooterView(listLoadMoreView);
            
            // The adapter always gets the view model's full item list, not just the new section.
            // Every group is then expanded, because OnGroupClick consumes header taps and the list
            // would otherwise show collapsed groups.
            listAdapter.SetItems(ViewModel.Items);
            for (int i = 0; i < listAdapter.GroupCount; i++)
                listView.ExpandGroup(i);
        }

        /// <summary>
        /// Dismisses the dialog that raised a negative-button click when the sender is a dialog.
        /// </summary>
        private void DialogNegativeHandler(object sender, DialogClickEventArgs e)
        {
            if (sender is Android.App.Dialog dialog)
            {
                dialog.Dismiss();
            }
        }

		/// <summary>
		/// Order matters: the view model gets Settings.AccessToken only after the refresh has
		/// finished, and FeedItemLoading is set again before the reload so OnScroll does not start
		/// another one.
		/// </summary>
		private async System.Threading.Tasks.Task RefreshTokenAndReloadData()
		{
			await CalteviaApplication.RefreshAccessTokenAsync();
            ViewModel.UpdateAccessToken(Settings.AccessToken);

            FeedItemLoading = true;
            ViewModel.LoadItemsCommand.Execute(null);
		}

		private void OpenMilestoneInfoDialogView(string title, string displayDate, string description)
		{
			// Any open dialog with the same tag is removed in the same transaction, so only one is
			// shown; Show adds the new one and commits.
			FragmentTransaction ft = FragmentManager.BeginTransaction();
            Android.Support.V4.App.Fragment prev = FragmentManager.FindFragmentByTag("task_info_dialog");

            if (prev != null)
                ft.Remove(prev);


            // Create and show the dialog.
            Dialogs.TaskInfoDialogFragment dialogFragment = Dialogs.TaskInfoDialogFragment.NewInstance(title, displayDate, description);
			dialogFragment.Show(ft, "task_info_dialog");
		}

        private void OpenEducationDetailView(int educationPageId)
        {
			// The More tab title is passed as the detail page's toolbar title.
			EducationDetailFragment fragment = EducationDetailFragment.NewInstance(Resources.GetString(Resource.String.nav_more_title), educationPageId);

            //Change fragment here, We can't use child fragment because already created tab fragment locations are different.
            //So we are replacing it instead of adding.
            FragmentManager.BeginTransaction().Replace(Resource.Id.container, fragment).Commit();
        }
    }
}
