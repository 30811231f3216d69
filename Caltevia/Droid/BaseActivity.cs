/*
 * Base activity that hosts fragments in a container and gives them shared toolbar, progress bar,
 * error bar and bottom navigation controls through the interfaces it implements. Subclasses assign
 * the view properties after setting their layout; any view left null turns the matching method
 * into a no-op. Once OnCreate registers the activity as a back stack listener, each back stack
 * change and each resume sets the toolbar title from the fragment in the container. It also
 * handles back and up navigation, including one special case for the education screens, and runs
 * the logout sequence for any subclass.
 */
#region

using System;
using System.Net;
using System.Threading.Tasks;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Caltevia.Droid.Fragments;
using Caltevia.Droid.Helpers;
using Caltevia.Droid.Interfaces;
using Akavache;
using static Caltevia.Helpers.Appsettings;
using Toolbar = Android.Support.V7.Widget.Toolbar;

#endregion

namespace Caltevia.Droid
{
    /// <summary>
    /// The interface methods below are called from fragments and subclasses; each checks its own
    /// view for null rather than assuming the layout provides it.
    /// </summary>
    public class BaseActivity : AppCompatActivity, FragmentManager.IOnBackStackChangedListener,
        IProgressDialogInteraction, IToolbarInteraction, IErrorBarInteraction
    {
        /// <summary>
        /// Set by subclasses; SetToolbarTitle, SetToolbarRightIcon and SetToolbarRightText expect
        /// its layout to contain the toolbarTitle, toolbarRightIcon and toolbarRightText views.
        /// </summary>
        public Toolbar Toolbar { get; set; }

        public BottomNavigationView BottomNavigationView { get; set; }

        public CoordinatorLayout SnackBarContainer { get; set; }

        /// <summary>
        /// Protected so only subclasses assign it, as SplashActivity does from its own layout.
        /// </summary>
        protected ProgressBar ProgressBar { get; set; }

        /// <summary>
        /// Must contain a TextView with id errorText, which ShowErrorBar writes the message into.
        /// </summary>
        protected LinearLayout ErrorBar { get; set; }

        /// <summary>
        /// Asks the fragment now in the container to show its own Title, so the title follows both
        /// pushes and pops.
        /// </summary>
        public void OnBackStackChanged()
        {
            // Returns null when the container is empty, which happens before the first fragment is
            // added.
            var fragment = GetTopFragment();
            if (fragment == null)
            {
                return;
            }

            fragment.SetToolbarTitle(fragment.Title);
        }

        /// <summary>
        /// Hides the keyboard first so it does not stay open over the screen shown next.
        /// </summary>
        public override void OnBackPressed()
        {
            AppHelper.HideKeyboard(this);

            var fragment = GetTopFragment();
            // With an education detail fragment showing and an empty back stack, default handling
            // would leave the activity, so the education list replaces it instead; that
            // transaction is not added to the back stack.
            if (fragment != null && fragment is EducationDetailFragment &&
                SupportFragmentManager.BackStackEntryCount <= 0)
            {
                var frag = EducationFragment.NewInstance(Resources.GetString(Resource.String.education));
                SupportFragmentManager.BeginTransaction().Replace(Resource.Id.container, frag).Commit();
            }
            else
            {
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// The toolbar up arrow goes through the same back logic; returning true marks the event as
        /// handled.
        /// </summary>
        public override bool OnSupportNavigateUp()
        {
            OnBackPressed();
            return true;
        }

        public void ShowToolbar()
        {
            SupportActionBar?.Show();
        }

        public void HideToolbar()
        {
            SupportActionBar?.Hide();
        }

        public void DisplayToolBarBackButton(bool isVisible)
        {
            // Both flags change together so the home arrow is shown or hidden as one.
            SupportActionBar?.SetDisplayHomeAsUpEnabled(isVisible);
            SupportActionBar?.SetDisplayShowHomeEnabled(isVisible);
        }

        public void ShowProgressDialog(string message)
        {
            if (ProgressBar != null)
            {
                ProgressBar.Visibility = ViewStates.Visible;
            }
        }

        public void DismissProgressDialog()
        {
            if (ProgressBar != null)
            {
                ProgressBar.Visibility = ViewStates.Gone;
            }
        }

        public void ShowErrorBar(HttpStatusCode statusCode, string message)
        {
            if (ErrorBar != null)
            {
                // The background is chosen from the status code by AppHelper, so different
                // failures can show different colours.
                ErrorBar.SetBackgroundResource(AppHelper.GetErrorBarBGColor(statusCode));
                var errorText = (TextView) ErrorBar.FindViewById(Resource.Id.errorText);
                errorText.Text = message;
                ErrorBar.Visibility = ViewStates.Visible;
            }
        }

        public void DismissErrorBar()
        {
            if (ErrorBar != null)
            {
                ErrorBar.Visibility = ViewStates.Gone;
            }
        }

        public void DisplayBottomNavMenuBar(bool isVisible)
        {
            if (BottomNavigationView != null)
            {
                BottomNavigationView.Visibility = isVisible ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        public void SetToolbarTitle(string title)
        {
            if (Toolbar != null)
            {
                var toolbarTitle = (TextView) Toolbar.FindViewById(Resource.Id.toolbarTitle);
                toolbarTitle.Text = title;
            }
        }

        /// <summary>
        /// A null resId hides the icon; a value, e.g. a drawable id, makes it visible and sets that
        /// image.
        /// </summary>
        public void SetToolbarRightIcon(int? resId)
        {
            if (Toolbar != null)
            {
                var rightIcon = (ImageView) Toolbar.FindViewById(Resource.Id.toolbarRightIcon);
                if (resId.HasValue)
                {
                    rightIcon.Visibility = ViewStates.Visible;
                    rightIcon.SetImageResource(resId.Value);
                }
                else
                {
                    rightIcon.Visibility = ViewStates.Gone;
                }
            }
        }

        public void SetToolbarRightText(string resText)
        {
            if (Toolbar != null)
            {
                var toolbarRightText = (TextView) Toolbar.FindViewById(Resource.Id.toolbarRightText);
                // Null, empty or whitespace-only text hides the view instead of showing an empty
                // label.
                if (!string.IsNullOrWhiteSpace(resText))
                {
                    toolbarRightText.Visibility = ViewStates.Visible;
                    toolbarRightText.Text = resText;
                }
                else
                {
                    toolbarRightText.Visibility = ViewStates.Gone;
                }
            }
        }

        /// <summary>
        /// The progress bar stays up while the logout call runs and is hidden before the result is
        /// checked.
        /// </summary>
        public async Task DoUserLogoutAsync(bool isNotOpenLoginPageAfterLogout = true)
        {
            this.ShowProgressDialog(this.Resources.GetString(Resource.String.loading));
            await CalteviaApplication.LogoutUserAsync(this);
            this.DismissProgressDialog();

            // Cache clearing and navigation happen only if the access token is empty after the
            // call; if it is still set, the user stays on the current screen.
            if (string.IsNullOrWhiteSpace(Settings.AccessToken))
            {
                BlobCache.UserAccount.InvalidateAll();
                CalteviaApplication.OpenLogoutPage(this, isNotOpenLoginPageAfterLogout);
            }
        }

        protected BaseFragment GetTopFragment()
        {
            return (BaseFragment) SupportFragmentManager.FindFragmentById(Resource.Id.container);
        }

        /// <summary>
        /// A boolean resource decides portrait lock, and it is applied before base.OnCreate.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            if (Resources.GetBoolean(Resource.Boolean.isPortraitMode))
            {
                RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
            }

            base.OnCreate(savedInstanceState);
            // AppCenter analytics and crash reporting start on each activity creation, before the
            // listener is registered.
            AppCenter.Start(Configuration.AndroidAppCenterSecretKey,
                typeof(Analytics), typeof(Crashes));
            SupportFragmentManager.AddOnBackStackChangedListener(this);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Resyncs the toolbar title when returning to the activity, since no back stack change
            // fires then.
            this.OnBackStackChanged();
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        protected override void OnStop()
        {
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            // Hides the progress bar before the activity is torn down.
            this.DismissProgressDialog();
            base.OnDestroy();
        }
    }
}
