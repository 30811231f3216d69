/*
 * Shows the property chain diagram. The view model fetches SVG markup, and the completion handler
 * wraps it in HTML and loads it into a WebView. Loads start in OnStart, on pull-to-refresh and
 * after a token refresh. Every result, whatever its status, comes back through
 * PropertyChainSvgCompleted, which clears the spinners and branches on the HTTP status. The view
 * model is created once per fragment instance and survives view rebuilds, while the toolbar icon
 * handler is attached and removed along with the view.
 */
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Support.V4.Content;
using Android.Views;
using Android.Webkit;
using Caltevia.Droid.Activities;
using Caltevia.Droid.Helpers;
using Caltevia.ViewModels;
using CalteviaContent = Caltevia.Helpers.CalteviaContent;

namespace Caltevia.Droid.Fragments
{
    public class ChainFragment : BaseFragment
    {
        private Context context;
        private BaseActivity activity;
        private WebView webView;
        private Android.Support.V4.Widget.SwipeRefreshLayout refreshLayout;

        private PropertyChainViewModel ViewModel { get; set; }
        private bool TokenAutoRefreshed { get; set; }

        public static ChainFragment NewInstance(string title)
        {
            var fragment = new ChainFragment { Arguments = new Bundle() };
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
            // The right-hand toolbar icon opens the chain info page through ToolbarIcon_Click.
            SetToolbarRightIcon(Resource.Drawable.iconText);
            var view = inflater.Inflate(Resource.Layout.page_chain, container, false);
            context = Activity;
            activity = (BaseActivity)Activity;
            refreshLayout = view.FindViewById<Android.Support.V4.Widget.SwipeRefreshLayout>(Resource.Id.pageChainRefreshLayout);
            webView = view.FindViewById<WebView>(Resource.Id.pageChainWebView);
            // JavaScript is enabled for the page assembled from the HTML prefix, the SVG and the
            // suffix.
            webView.Settings.JavaScriptEnabled = true;
            refreshLayout.SetColorSchemeColors(ContextCompat.GetColor(context, Resource.Color.primaryMaterialColor));
            refreshLayout.Refresh += RefreshLayout_Refresh;

            if (activity != null)
            {
                // The toolbar belongs to the activity and outlives this view, so this handler is
                // removed in OnDestroyView. Without that, each rebuild would add another handler
                // and one tap would open the info page several times.
                activity.Toolbar.FindViewById(Resource.Id.toolbarRightIcon).Click += ToolbarIcon_Click;
            }

            // The null guard keeps one view model and one completion subscription per fragment
            // instance, even when OnCreateView runs again after a back-stack return.
            if (ViewModel == null)
            {
                ViewModel = new PropertyChainViewModel(Settings.ProjectId, Settings.AccessToken);
                ViewModel.PropertyChainSvgCompleted += PropertyChainSvgCompleted;
            }

            return view;
        }

        /// <summary>
        /// Lifecycle overrides cannot return a Task, hence async void. Every start shows the
        /// progress dialog and fetches the diagram again, whatever was loaded before.
        /// </summary>
        public override async void OnStart()
        {
            base.OnStart();

            if (ViewModel == null)
            {
                return;
            }
            ShowProgressDialog(context.Resources.GetString(Resource.String.loadingData));
            await ViewModel.GetPropertyChainSvg();
        }

        public override void OnDestroyView()
        {
            DismissProgressDialog();
            if (activity != null)
            {
                activity.Toolbar.FindViewById(Resource.Id.toolbarRightIcon).Click -= ToolbarIcon_Click;
            }
            base.OnDestroyView();
        }

        private async void RefreshLayout_Refresh(object sender, System.EventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }
            DismissErrorBar();
            refreshLayout.Refreshing = true;
            await ViewModel.GetPropertyChainSvg();
        }

        private void ToolbarIcon_Click(object sender, System.EventArgs args)
        {
            OpenChainInfoPage();
        }

        private async void PropertyChainSvgCompleted(object sender, BaseViewModel.PropertyChainSvgCompleteEventArgs e)
        {
            // A result that arrives after the fragment has left its activity is dropped, since the
            // calls below need the activity and the views.
            if (!IsAdded)
            {
                return;
            }

            // Sent as a local broadcast on every completion, whatever the status, to any receiver
            // registered for this action.
            var refreshIntent = new Intent("badge-update-receiver");
            LocalBroadcastManager.GetInstance(activity).SendBroadcast(refreshIntent);

            DismissProgressDialog();
            DismissErrorBar();
            refreshLayout.Refreshing = false;

            // On OK the diagram is shown and the single automatic token refresh is re-armed. On
            // Unauthorized the token is refreshed once and the diagram reloaded; a second
            // Unauthorized with no OK in between logs the user out. Forbidden leaves for the
            // property list. ServiceUnavailable with cached data shows that data plus an error
            // bar. Any other status shows only the error bar.
            if (e.StatusCode == System.Net.HttpStatusCode.OK)
            {
                TokenAutoRefreshed = false;
                LoadPropertyChainSvgOnPage(e);
            }
            else if (e.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                if (!TokenAutoRefreshed)
                {
                    // The flag is set before the awaited reload, so an Unauthorized result from
                    // that reload takes the logout branch instead of looping.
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
                LoadPropertyChainSvgOnPage(e);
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

        /// <summary>
        /// The reload's outcome is not handled here; it arrives again through
        /// PropertyChainSvgCompleted.
        /// </summary>
        private async Task RefreshTokenAndReloadData()
        {
            await CalteviaApplication.RefreshAccessTokenAsync();
            // The view model was built with the old token, so it is given the refreshed value from
            // Settings before the reload.
            ViewModel.UpdateAccessToken(Settings.AccessToken);
            await ViewModel.GetPropertyChainSvg();
        }

        private void LoadPropertyChainSvgOnPage(BaseViewModel.PropertyChainSvgCompleteEventArgs e)
        {
            string html = CalteviaContent.PropertyChain.SvgHtmlPrefix;
            html += e.Svg;
            html += CalteviaContent.PropertyChain.SvgHtmlSuffix;
            // The asset base URL lets relative references in the prefix, suffix or SVG resolve
            // against the app's bundled assets.
            webView.LoadDataWithBaseURL("file:///android_asset/", html, "text/html", "utf-8", null);
        }

        private void OpenChainInfoPage()
        {
            var fragment = ChainInfoFragment.NewInstance(Resources.GetString(Resource.String.propertyChainInfo));
            // The transaction is added to the back stack so Back returns here. This view is then
            // destroyed and rebuilt, which is why the view-model guard and the handler removal
            // matter.
            FragmentManager.BeginTransaction().Replace(Resource.Id.container, fragment).AddToBackStack(null).Commit();
        }
    }
}
