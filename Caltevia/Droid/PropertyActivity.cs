using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Support.V4.Content;
using Caltevia.Helpers;
using Caltevia.Droid.Adapters;
using Caltevia.Droid.Helpers;
using Android.Support.V4.Widget;
using Caltevia.Droid.Interfaces;
using Caltevia.ViewModels;
using System.Net;
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Caltevia.ConsumerApi.Models;
using Caltevia.Droid.Activities;
using Akavache;

namespace Caltevia.Droid
{
    /// <summary>
    /// SingleTask keeps one instance in its task, and handling orientation and screen size changes
    /// here stops a rotation from recreating the activity and reloading the list.
    /// </summary>
    [Activity(Label = "",
        LaunchMode = Android.Content.PM.LaunchMode.SingleTask,
        ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class PropertyActivity : BaseActivity, IPropertyListItemInteraction
    {
        /// <summary>
        /// Set to this at the start of OnCreate's body, after the logout click handler is attached;
        /// the handler only reads it later, on a click.
        /// </summary>
        Context context;
        ListView listView;
        SwipeRefreshLayout refreshLayout;
        PropertyListAdapter propertyListAdapter;
        ViewGroup headerView;

        public PropertyListViewModel ViewModel { get; set; }
        /// <summary>
        /// Guards the expired-token path so the token is refreshed at most once until a load
        /// succeeds; a second Unauthorized result signs the user out instead of looping.
        /// </summary>
        bool TokenAutoRefreshed { get; set; }

        #region Callbacks for Interface

        /// <summary>
        /// Each tap opens HomeView on a bottom navigation tab: the row opens the feed, its counts
        /// the messages or the tasks.
        /// </summary>
        public void PropertyViewClick(int position)
        {
            OpenHomeView(position, (int)HomeActivity.TabEnum.HomeTab);
        }

        public void MessageViewClick(int position)
        {
            OpenHomeView(position, (int)HomeActivity.TabEnum.MessageTab);
        }

        public void TaskViewClick(int position)
        {
            OpenHomeView(position, (int)HomeActivity.TabEnum.TaskTab);
        }
        #endregion


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_property);

            ProgressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            ErrorBar = FindViewById<LinearLayout>(Resource.Id.err_message_bar);
            Toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(Toolbar);
            SetToolbarTitle(Resources.GetString(Resource.String.properties));
            SetToolbarRightText(Resources.GetString(Resource.String.logout).ToUpper());
            SetToolbarRightIcon(null);

            // Overloading because we want only the text button to respond
            Toolbar.FindViewById<TextView>(Resource.Id.toolbarRightText).Click += async delegate
            {
                DismissErrorBar();
                // Check if there is internet connection, if not then show error message and return
                if (AppHelper.IsNetworkAvailable(context)==false)
                {
                    ShowErrorBar(HttpStatusCode.ServiceUnavailable, Utility.GetLoadingErrorMessageforStatusCode(HttpStatusCode.ServiceUnavailable));
                    return;
                }
                ShowProgressDialog(Resources.GetString(Resource.String.please_wait));
                await CalteviaApplication.LogoutUserAsync(this);
                DismissProgressDialog();
                // LogoutUserAsync may return without clearing the token, for example when it
                // fails; the cache is wiped and the logout page opened only when the token is
                // really gone.
                if (string.IsNullOrWhiteSpace(Settings.AccessToken)) // User is logged out
                {
                    // Clear the offline cache manually here
                    BlobCache.UserAccount.InvalidateAll();
                    CalteviaApplication.OpenLogoutPage(context,true);
                }
            };

            context = this;
            refreshLayout = FindViewById<SwipeRefreshLayout>(Resource.Id.swipe_refresh);
            listView = FindViewById<ListView>(Resource.Id.properties_list);

            // Initialize the progress simple view
            refreshLayout.SetColorSchemeColors(ContextCompat.GetColor(context, Resource.Color.lanrenor_blue));
            refreshLayout.Refresh += RefreshLayout_Refresh;

            propertyListAdapter = new PropertyListAdapter(context, this);
            listView.Adapter = propertyListAdapter;
            headerView = (ViewGroup)LayoutInflater.Inflate(Resource.Layout.list_item_properties__header, listView, false);

            // The view model keeps its own copy of the token, so after a refresh it has to be
            // updated through UpdateAccessToken.
            ViewModel = new PropertyListViewModel(Settings.AccessToken);
            ViewModel.LoadPropertyListCompleted += LoadPropertyListCompleted;
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Loads only when the list is empty, so coming back from the background does not
            // refetch data that is already shown.
            if (ViewModel.Items.Count == 0)
            {
                ShowProgressDialog(Resources.GetString(Resource.String.please_wait));
                ViewModel.LoadItemsCommand.Execute(null);
            }
        }

        protected override void OnStop()
        {
            // Dismissing here keeps the progress dialog from outliving a stopped or destroyed
            // activity, which would leak its window.
            DismissProgressDialog();
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            DismissProgressDialog();
            base.OnDestroy();
        }

        #region Callbacks

        private void RefreshLayout_Refresh(object sender, EventArgs e)
        {
            // This callback is called only in case the user pulls down on the listview
            // so this means the main progress indicator is not visible - so we have to
            // show the swipe down indicator instead in OnStart
            if (ViewModel == null)
            {
                // No need to refresh we are not on this Page fragment anymore
                return;
            }

            DismissErrorBar();
            refreshLayout.Refreshing = true;
            ViewModel.LoadItemsCommand.Execute(null);
        }
        #endregion



        /// <summary>
        /// Handles every load, whether it came from OnStart, a pull to refresh or the retry after a
        /// token refresh, so both progress indicators are cleared first.
        /// </summary>
        private async void LoadPropertyListCompleted(object sender, BaseViewModel.ItemLoadCompleteEventArgs e)
        {
            DismissProgressDialog();
            refreshLayout.Refreshing = false;
            if (e.StatusCode == System.Net.HttpStatusCode.OK)
            {
                TokenAutoRefreshed = false;
                AddListItems(e.Count);
            }
            else if (e.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                // Access token has expired, request a new access token using our GetAccessToken api and reload properties
                if (!TokenAutoRefreshed)
                {
                    TokenAutoRefreshed = true;
                    ShowProgressDialog(GetString(Resource.String.please_wait));
                    await RefreshTokenAndReloadData();
                }
                else // User is still unauthorized then send user back to login
                {
                    await DoUserLogoutAsync(false);
                    return;
                }
            }
            else
            {
                // On ServiceUnavailable with cached data, the cached list is shown and the error
                // bar still appears, so the user knows the data may be stale.
                if (e.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable && ViewModel.IsCachedData) // offline data is available
                    AddListItems(e.Count);
                ShowErrorBar(e.StatusCode, Utility.GetLoadingErrorMessageforStatusCode(e.StatusCode));

            }
        }

        /// <summary>
        /// A count of zero or less hides the hide-inactive button and shows the intro message
        /// instead of the select prompt.
        /// </summary>
        private void AddListItems(int count)
        {
            if (count <= 0)
            {
                headerView.FindViewById<TextView>(Resource.Id.hide_inactive_properties_button).Visibility = ViewStates.Gone;
                headerView.FindViewById<TextView>(Resource.Id.no_active_properties_body).Text = Resources.GetString(Resource.String.intro_get_a_property_message);
            }
            else
            {
                headerView.FindViewById<TextView>(Resource.Id.hide_inactive_properties_button).Visibility = ViewStates.Visible;
                headerView.FindViewById<TextView>(Resource.Id.no_active_properties_body).Text = Resources.GetString(Resource.String.select_property);
            }
            // Removing the header first stops it being added twice when the list is reloaded;
            // ListView accepts the removal even when the header is not attached.
            listView.RemoveHeaderView(headerView); // Remove any previous header view first
            listView.AddHeaderView(headerView);
            propertyListAdapter.SetItems(ViewModel.Items);
        }

        /// <summary>
        /// The order matters: the new token must be saved to Settings before the view model reads
        /// it, or the reload would send the expired token.
        /// </summary>
        async Task RefreshTokenAndReloadData()
        {
            // First try to refresh the access token and store it in the settings
            await CalteviaApplication.RefreshAccessTokenAsync();
            // Update the access token in the ViewModel and reload data
            ViewModel.UpdateAccessToken(Settings.AccessToken);
            // And try to reload the data again
            ViewModel.LoadItemsCommand.Execute(null);
        }

        void DialogNegativeHandler(object sender, DialogClickEventArgs e)
        {
            if (sender is Dialog dialog)
            {
                dialog.Dismiss();
            }
        }

        #region Private Methods
        /// <summary>
        /// itemPosition must be a valid index into ViewModel.Items. The chosen property is saved to
        /// Settings before HomeActivity starts, because HomeActivity receives only the tab index in
        /// the intent.
        /// </summary>
        void OpenHomeView(int itemPosition, int bottomNavIndex)
        {
            var item = ViewModel.Items[itemPosition];

            Settings.ProjectId = item.ProjectId;
            Settings.SetCurrentProperty(JsonConvert.SerializeObject(item));

            var homeactivityIntent = new Intent(this, typeof(HomeActivity));
            homeactivityIntent.PutExtra("navigation_index", bottomNavIndex);
            StartActivity(homeactivityIntent);
            // The list activity finishes, so Back from HomeActivity does not return to it.
            Finish();
        }
        #endregion
    }
}
