/*
 * Base class for the app's fragments. It reads the title argument and, when attached, keeps
 * whichever toolbar, progress-dialog and error-bar interfaces the host activity implements.
 * Subclasses get small helpers that forward to those interfaces. The references exist only between
 * OnAttach and OnDetach, and every forwarding helper uses a null-conditional call, so a helper
 * called while detached, or on a host without that interface, does nothing. Messages go to a
 * Snackbar when the fragment has a view and to a Toast on the activity when it does not.
 */
using System.Net;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Caltevia.Droid.Interfaces;
using BaseActivity = Caltevia.Droid.BaseActivity;

namespace Caltevia.Droid.Fragments
{
    public class BaseFragment : Fragment
    {
        /// <summary>
        /// Bundle key that the subclasses' NewInstance factories use to store the title; OnCreate
        /// reads it back into Title.
        /// </summary>
        public const string ArgTitle = "title";

        public string Title { get; set; }

        private IProgressDialogInteraction progressDialogInteraction;
        private IErrorBarInteraction errorBarInteraction;
        private IToolbarInteraction toolbarInteraction;
        /// <summary>
        /// True until this instance first builds its view. It stays false when the view is rebuilt,
        /// for example on return from the back stack, because the fragment object itself survives.
        /// </summary>
        private bool isViewCreatedFirstTime = true;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Title stays null when no arguments bundle was supplied.
            Title = Arguments?.GetString(ArgTitle);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The host's options menu is invalidated only on this instance's first view creation,
            // not on later rebuilds.
            if (isViewCreatedFirstTime)
            {
                Activity?.InvalidateOptionsMenu();
            }
            isViewCreatedFirstTime = false;
            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        public void SetToolbarTitle(string title)
        {
            toolbarInteraction?.SetToolbarTitle(title);
        }

        public void SetToolbarRightIcon(int? resId)
        {
            toolbarInteraction?.SetToolbarRightIcon(resId);
        }

        public void SetToolbarRightText(string resText)
        {
            toolbarInteraction?.SetToolbarRightText(resText);
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);

            // Each interface is tested separately, so a host may provide any subset; the missing
            // ones stay null and their helpers become no-ops.
            if (context is IProgressDialogInteraction)
            {
                progressDialogInteraction = (IProgressDialogInteraction)context;
            }
            if (context is IErrorBarInteraction)
            {
                errorBarInteraction = (IErrorBarInteraction)context;
            }
            if (context is IToolbarInteraction)
            {
                toolbarInteraction = (IToolbarInteraction)context;
            }
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        public override void OnDetach()
        {
            base.OnDetach();
            // Clearing the references stops helpers called after detachment from reaching an
            // activity the fragment no longer belongs to.
            progressDialogInteraction = null;
            errorBarInteraction = null;
            toolbarInteraction = null;
        }

        protected void ShowToast(int resId, int duration)
        {
            if (View == null)
            {
                Toast.MakeText(Activity, resId, ToastLength.Long).Show();
            }
            else
            {
                // The duration goes straight to Snackbar.Make, so callers must pass a value
                // Snackbar accepts, such as Snackbar.LengthLong.
                var snackBar = Snackbar.Make(View, resId, duration);
                snackBar.Show();
            }
        }

        protected void ShowToast(int resId)
        {
            if (View == null)
            {
                Toast.MakeText(Activity, resId, ToastLength.Long).Show();
            }
            else
            {
                var snackBar = Snackbar.Make(View, resId, Snackbar.LengthLong);
                snackBar.Show();
            }
        }

        protected void ShowToast(string resText)
        {
            if (View == null)
            {
                Toast.MakeText(Activity, resText, ToastLength.Long).Show();
            }
            else
            {
                // The text overload anchors its Snackbar to the host's SnackBarContainer instead
                // of this fragment's view. This requires the host to be a BaseActivity.
                var activity = (BaseActivity)Activity;
                var snackBar = Snackbar.Make(activity?.SnackBarContainer, resText, Snackbar.LengthLong);
                snackBar.Show();
            }
        }

        protected void HideToolbar()
        {
            var activity = (BaseActivity)Activity;
            activity?.HideToolbar();
        }

        protected void ShowToolbar()
        {
            var activity = (BaseActivity)Activity;
            activity?.ShowToolbar();
        }

        protected void ShowProgressDialog(string message)
        {
            progressDialogInteraction?.ShowProgressDialog(message);
        }

        protected void DismissProgressDialog()
        {
            progressDialogInteraction?.DismissProgressDialog();
        }

        protected void ShowErrorBar(HttpStatusCode httpStatusCode, string message)
        {
            errorBarInteraction?.ShowErrorBar(httpStatusCode, message);
        }

        protected void DismissErrorBar()
        {
            errorBarInteraction?.DismissErrorBar();
        }

        protected void DisplayBottomNavMenuBar(bool isVisible)
        {
            toolbarInteraction?.DisplayBottomNavMenuBar(isVisible);
        }

        protected void DisplayToolBarBackButton(bool isVisible)
        {
            toolbarInteraction?.DisplayToolBarBackButton(isVisible);
        }

        protected void PopFragment()
        {
            // This goes through the activity's back handling, so whatever the activity does on
            // back press applies, instead of popping the fragment stack directly.
            Activity?.OnBackPressed();
        }

        protected void PopToRootFragment()
        {
            // A null name with the inclusive flag pops every back-stack entry, returning to
            // whatever was shown before the first AddToBackStack transaction.
            FragmentManager.PopBackStack(null, FragmentManager.PopBackStackInclusive);
        }
    }
}
