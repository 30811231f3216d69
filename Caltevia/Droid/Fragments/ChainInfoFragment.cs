/*
 * Shows one fixed education page in a WebView, fetched through an EducationViewModel and styled by
 * a stylesheet in the app's assets. OnCreateView sets up the toolbar, the WebView and the view
 * model. OnStart shows a progress dialog and requests the page. The view model's
 * EducationDetailCompleted event then dismisses the dialog and, by status code, renders the HTML,
 * signs out, opens the property list or shows an error bar. The toolbar's right icon acts as a
 * back button while this view exists.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Caltevia.Droid.Helpers;
using Caltevia.Helpers;
using Caltevia.ViewModels;
using static Caltevia.BaseViewModel;

namespace Caltevia.Droid.Fragments
{
    public class ChainInfoFragment : BaseFragment
    {
        /// <summary>
        /// Page id passed to GetItemDetail; this fragment requests the same page every time.
        /// </summary>
        const string PropertyChainInfoPageId = "7";

        Context context;
        BaseActivity activity;

        WebView webView;

        public static ChainInfoFragment NewInstance(string title)
        {
            ChainInfoFragment fragment = new ChainInfoFragment { Arguments = new Bundle() };

            fragment.Arguments.PutString(ArgTitle, title);

            return fragment;
        }

        private EducationViewModel ViewModel { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater,
            ViewGroup container, Bundle savedInstanceState)
        {
            SetToolbarTitle(Title);
            SetToolbarRightText(null);
            SetToolbarRightIcon(Resource.Drawable.ic_appbar_back);
            DisplayBottomNavMenuBar(false);

            View view = inflater.Inflate(Resource.Layout.FragmentContainerView, container, false);
            context = Activity;
            activity = (BaseActivity)Activity;

            this.webView = view.FindViewById<WebView>(Resource.Id.webView);
            this.webView.Settings.JavaScriptEnabled = true;

            // Created once per fragment instance, so EducationDetailCompleted is subscribed a
            // single time even when the view is rebuilt.
            if (this.ViewModel == null)
            {
                this.ViewModel = new EducationViewModel(Settings.ProjectId, Settings.AccessToken);

                this.ViewModel.EducationDetailCompleted += EducationDetailCompleted;
            }

            // The toolbar belongs to the activity, so the handler added here is removed in
            // OnDestroyView; without that, each view rebuild would add another click handler to
            // the same icon.
            if (activity != null)
            {
                ImageView toolBarIcon = activity.Toolbar.FindViewById<ImageView>(Resource.Id.toolbarRightIcon);
                toolBarIcon.Click += ToolbarIcon_Click;
            }

            return view;
        }

        /// <summary>
        /// Being async void, this returns to the lifecycle before the request ends; the result
        /// arrives through EducationDetailCompleted and not here.
        /// </summary>
        public override async void OnStart()
        {
            base.OnStart();

            if (this.ViewModel == null)
            {
                return;
            }

            await GetEducationItemDetail();
        }

        /// <summary>
        /// Undoes what OnCreateView changed on the activity's shared UI: the progress dialog, the
        /// bottom bar and the toolbar icon handler.
        /// </summary>
        public override void OnDestroyView()
        {
            DismissProgressDialog();
            DisplayBottomNavMenuBar(true);

            if (activity != null)
            {
                ImageView toolBarIcon = activity.Toolbar.FindViewById<ImageView>(Resource.Id.toolbarRightIcon);
                toolBarIcon.Click -= ToolbarIcon_Click;
            }

            base.OnDestroyView();
        }

        void ToolbarIcon_Click(object sender, EventArgs args)
        {
            Activity?.OnBackPressed();
        }

        /// <summary>
        /// The progress dialog shown here is dismissed in EducationDetailCompleted, whatever the
        /// status.
        /// </summary>
        private async Task GetEducationItemDetail()
        {
            ShowProgressDialog(context.GetString(Resource.String.progress_dialog_loading));
            await ViewModel.GetItemDetail(PropertyChainInfoPageId);
        }

        private async void EducationDetailCompleted(object sender, EducationDetailCompleteEventArgs e)
        {
            // The event can arrive after the fragment has been detached; the result is then
            // ignored without touching views or resources.
            if (!IsAdded) return;

            DismissProgressDialog();
            DismissErrorBar();

            if (e.StatusCode == System.Net.HttpStatusCode.OK)
            {
                LoadEducationDetailContent(e);
            }
            else if (e.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                // Unlike MessageFragment, there is no token refresh attempt here; an Unauthorized
                // result signs the user out at once.
                await activity.DoUserLogoutAsync(false);
            }
            else if (e.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
                CalteviaApplication.OpenPropertyListPage(this);
            }
            else
            {
                // With ServiceUnavailable and cached data in the view model, the cached page is
                // rendered and the error bar is still shown.
                if ((e.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable) && ViewModel.IsCachedData)
                {
                    LoadEducationDetailContent(e);
                }

                ShowErrorBar(e.StatusCode, Utility.GetLoadingErrorMessageforStatusCode(e.StatusCode));
            }
        }

        private void DialogNegativeHandler(object sender, DialogClickEventArgs e)
        {
            (sender as Android.App.Dialog)?.Dismiss();
        }

        private void LoadEducationDetailContent(EducationDetailCompleteEventArgs e)
        {
            var html = "<html><head> <title>Property Chain Info</title> <link href=\"PropertyChainInfo.css\" rel=\"stylesheet\" type=\"text/css\"/></head><body>";
            html += e.EducationPageContent.Content;
            html += "</body></html>";
            // Removes every exact "<br/>" from the whole string, server content included; variants
            // such as "<br>" or "<br />" are left unchanged.
            html = html.Replace("<br/>", string.Empty);
            webView.LoadDataWithBaseURL("file:///android_asset/", html, "text/html", "utf-8", null);
        }
    }
}
