/*
 * Lists education sections. The view model loads the items, and the adapter shows them in a
 * ListView below a header. Loading runs through LoadItemsCommand, and every outcome arrives in
 * LoadItemsCompleted, which hides the spinners and branches on the HTTP status. Items the view
 * model already holds are reused when the view is rebuilt, so returning from a detail page does
 * not trigger a reload. A row's read-more action calls back into ReadMoreClick through
 * IEducationListItemInteraction, which opens that section's related page.
 */
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using Caltevia.ConsumerApi.Models;
using Caltevia.Droid.Activities;
using Caltevia.Droid.Adapters;
using Caltevia.Droid.Helpers;
using Caltevia.Droid.Interfaces;
using Caltevia.ViewModels;
using BaseActivity = Caltevia.Droid.BaseActivity;

namespace Caltevia.Droid.Fragments
{
    public class EducationFragment : BaseFragment, IEducationListItemInteraction
    {
        public EducationViewModel ViewModel { get; set; }
        private Context context;
        private BaseActivity activity;
        private ListView listView;
        private Android.Support.V4.Widget.SwipeRefreshLayout refreshLayout;
        private EducationListAdapter listAdapter;
        /// <summary>
        /// Allows one automatic token renewal until a load succeeds; a second Unauthorized logs the
        /// user out.
        /// </summary>
        private bool TokenAutoRefreshed { get; set; }

        public static EducationFragment NewInstance(string title)
        {
            var fragment = new EducationFragment { Arguments = new Bundle() };
            fragment.Arguments.PutString(ArgTitle, title);
            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Settings.KeepMoreNavItemSelected = false;
            SetToolbarTitle(Title);
            SetToolbarRightText(null);
            SetToolbarRightIcon(null);
            var view = inflater.Inflate(Resource.Layout.page_education_list, container, false);
            context = Activity;
            activity = (BaseActivity)Activity;
            refreshLayout = view.FindViewById<Android.Support.V4.Widget.SwipeRefreshLayout>(Resource.Id.pageEducationRefreshLayout);
            listView = view.FindViewById<ListView>(Resource.Id.pageEducationListView);
            refreshLayout.SetColorSchemeColors(ContextCompat.GetColor(context, Resource.Color.primaryMaterialColor));
            refreshLayout.Refresh += RefreshLayout_Refresh;
            // The fragment passes itself to the adapter as the IEducationListItemInteraction that
            // receives ReadMoreClick calls.
            listAdapter = new EducationListAdapter(context, this);
            listView.Adapter = listAdapter;

            // Creating the view model only when it is null keeps one view model and one
            // LoadItemsCompleted subscription for the fragment's lifetime.
            if (ViewModel == null)
            {
                ViewModel = new EducationViewModel(Settings.ProjectId, Settings.AccessToken);
                ViewModel.LoadItemsCompleted += LoadItemsCompleted;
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

            // Only an empty list triggers a load, shown with the progress dialog. Otherwise the
            // held items are bound to the new ListView without a network call, and fresh data
            // comes only from pull-to-refresh.
            if (ViewModel.Items.Count == 0)
            {
                ShowProgressDialog(context.Resources.GetString(Resource.String.loadingData));
                ViewModel.LoadItemsCommand.Execute(null);
            }
            else
            {
                ShowEducationListData();
            }
        }

        public override void OnDestroyView()
        {
            DismissProgressDialog();
            base.OnDestroyView();
        }

        /// <summary>
        /// The position indexes ViewModel.Items directly, so the adapter must report a position
        /// within its own items, not a ListView position that counts the header.
        /// </summary>
        public void ReadMoreClick(int position)
        {
            OpenEducationDetailView(ViewModel.Items[position]);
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

        private async void LoadItemsCompleted(object sender, BaseViewModel.ItemLoadCompleteEventArgs e)
        {
            // A result that arrives after the fragment has left its activity is ignored, because
            // the UI calls below need it attached.
            if (!IsAdded)
            {
                return;
            }

            DismissProgressDialog();
            DismissErrorBar();
            refreshLayout.Refreshing = false;

            // OK binds the list and re-arms the token refresh. Forbidden opens the property list.
            // ServiceUnavailable with cached data binds the cached items and shows an error bar.
            // Any other failure shows only the error bar and leaves whatever list was already
            // displayed.
            if (e.StatusCode == System.Net.HttpStatusCode.OK)
            {
                TokenAutoRefreshed = false;
                ShowEducationListData();
            }
            else if (e.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                if (!TokenAutoRefreshed)
                {
                    // The flag is set before reloading, so a repeated Unauthorized reaches the
                    // logout branch.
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
                ShowEducationListData();
                ShowErrorBar(e.StatusCode, Caltevia.Helpers.Utility.GetLoadingErrorMessageforStatusCode(e.StatusCode));
            }
            else
            {
                ShowErrorBar(e.StatusCode, Caltevia.Helpers.Utility.GetLoadingErrorMessageforStatusCode(e.StatusCode));
            }
        }

        private void DialogNegativeHandler(object sender, DialogClickEventArgs e)
        {
            var dialog = sender as Android.App.Dialog;
            dialog?.Dismiss();
        }

        private void ShowEducationListData()
        {
            // This runs after each successful load and on each start with held items. The header
            // count check adds the header once per ListView, and a rebuilt view gets its own
            // header.
            if (listView.HeaderViewsCount <= 0)
            {
                var headerView = LayoutInflater.Inflate(Resource.Layout.page_education_list_header, listView, false);
                listView.AddHeaderView(headerView);
            }
            listAdapter.SetItems(ViewModel.Items);
        }

        private async Task RefreshTokenAndReloadData()
        {
            await CalteviaApplication.RefreshAccessTokenAsync();
            ViewModel.UpdateAccessToken(Settings.AccessToken);
            // Execute starts the load without awaiting it, so this task ends before the data
            // arrives. The outcome is handled in LoadItemsCompleted.
            ViewModel.LoadItemsCommand.Execute(null);
        }

        private void OpenEducationDetailView(EducationSection educationSection)
        {
            // The detail fragment receives the section's RelatedPageId, not the section object.
            var fragment = EducationDetailFragment.NewInstance(Resources.GetString(Resource.String.pageTitleEducationDetail), educationSection.RelatedPageId);
            FragmentManager.BeginTransaction().Replace(Resource.Id.container, fragment).AddToBackStack(null).Commit();
        }
    }
}
