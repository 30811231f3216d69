/*
 * Shows one education page in a WebView. NewInstance puts the page id in the fragment arguments,
 * and OnCreate reads it back. Each OnStart shows a progress dialog and asks the view model for
 * that page. The view model answers through EducationDetailCompleted, which wraps the returned
 * HTML in a page that links a stylesheet from the app assets, or turns the status code into a
 * logout, the property list, or an error bar. OnDestroyView dismisses the dialog and hides the
 * toolbar back button that OnCreateView showed.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Caltevia.Droid.Activities;
using System.Threading.Tasks;
using Android.Webkit;
using Android.Support.V4.App;
using Caltevia.Droid.Helpers;
using Caltevia.Helpers;
using Caltevia.ViewModels;

namespace Caltevia.Droid.Fragments
{
    public class EducationDetailFragment : BaseFragment
    {
		public const string ArgRelatedPageId = "related_page_id";

        private EducationViewModel ViewModel { get; set; }
		private int SelectedPageId { get; set; }

        private Context context;
        private BaseActivity activity;
        private WebView webView;


        /// <summary>
        /// The title and page id travel in the Arguments bundle, which Android restores when it
        /// re-creates the fragment, so OnCreate can read the id again.
        /// </summary>
        public static EducationDetailFragment NewInstance(string title, int pageId)
        {
			EducationDetailFragment fragment = new EducationDetailFragment { Arguments = new Bundle() };
            fragment.Arguments.PutString(ArgTitle, title);
			fragment.Arguments.PutInt(ArgRelatedPageId, pageId);
            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            //Get passed argument from other fragment/activity
            if (Arguments != null)
            {
                // Bundle.GetInt returns 0 when the key is absent, so a fragment given arguments
                // without this key asks for page 0.
                SelectedPageId = Arguments.GetInt(ArgRelatedPageId);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Settings.KeepMoreNavItemSelected = false;

            SetToolbarTitle(Title);
            SetToolbarRightText(null);
            SetToolbarRightIcon(null);

			DisplayToolBarBackButton(true);

            View view = inflater.Inflate(Resource.Layout.fragment_education_detail, container, false);

            context = this.Activity;
            activity = (BaseActivity) this.Activity;
            webView = (WebView) view.FindViewById(Resource.Id.webView);

            webView.Settings.JavaScriptEnabled = true;

            // Created once per fragment instance, so a recreated view does not attach the
            // completion handler a second time.
            if (ViewModel == null)
            {
                ViewModel = new EducationViewModel(Settings.ProjectId, Settings.AccessToken);
                ViewModel.EducationDetailCompleted += EducationDetailCompleted;
            }

            return view;
			
        }

		public override async void OnStart()
		{
			base.OnStart();

			if (ViewModel == null)
				return;

            // Runs on every start, so returning to the fragment fetches the page again; the result
            // arrives through EducationDetailCompleted.
            await GetEducationItemDetail();
		}

		public override void OnDestroyView()
		{
            DismissProgressDialog();
			DisplayToolBarBackButton(false);

            base.OnDestroyView();
		}

		private async Task GetEducationItemDetail()
		{
			ShowProgressDialog(context.GetString(Resource.String.loading_text));
			await ViewModel.GetItemDetail(SelectedPageId.ToString());
		}

		private async void EducationDetailCompleted(object sender, BaseViewModel.EducationDetailCompleteEventArgs e)
		{
			// The response can arrive after the fragment has left its activity, and the views and
			// resources used below are not available then.
			if (!IsAdded)
				return;

			DismissProgressDialog();
			DismissErrorBar();

			if (e.StatusCode == System.Net.HttpStatusCode.OK)
			{
				LoadEducationDetailContent(e);
			}
            else if (e.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                await activity.DoUserLogoutAsync(false);
            }
            else if (e.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
                CalteviaApplication.OpenPropertyListPage(this);
            }
            else
			{
				// On 503 with cached data, the cached page is still loaded and the error bar is
				// shown over it.
				if (e.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable &&
				    ViewModel.IsCachedData)
				{
					LoadEducationDetailContent(e);
				}
				ShowErrorBar(e.StatusCode, Utility.GetLoadingErrorMessageforStatusCode(e.StatusCode));
			}
		}

        private void DialogNegativeHandler(object sender, DialogClickEventArgs e)
        {
            if (sender is Android.App.Dialog dialog)
            {
                dialog.Dismiss();
            }
        }

		private void LoadEducationDetailContent(BaseViewModel.EducationDetailCompleteEventArgs e)
		{
			//refresh HTML content each time
			string content = @"<html><head> <title>Education Detail</title> <link href=""EducationDetail.css"" rel=""stylesheet"" type=""text/css""/></head><body>";
			content += e.EducationPageContent.Content;
			content += "</body></html>";
			content = content.Replace("<br/>", string.Empty);
			// The asset base URL lets the relative EducationDetail.css link resolve to the app's
			// assets folder.
			webView.LoadDataWithBaseURL("file:///android_asset/", content, "text/html", "utf-8", null);
		}
    }
}
