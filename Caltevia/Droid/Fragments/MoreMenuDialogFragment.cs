/*
 * Bottom sheet listing the More menu, headed by the current property's address and status and an
 * error bar. OnCreateView builds the list and header and registers this fragment as the dialog's
 * show listener. OnShow then sets the peek height to the sheet's full height and turns off hiding,
 * so the sheet opens completely and cannot be dragged away. Tapping a row maps its id to an
 * action: property list, user guide, change password, change email or sign out. The
 * network-dependent actions check connectivity first and report a failure in the header's error
 * bar without closing the sheet.
 */
using System;
using System.Net;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Caltevia.Droid.Activities;
using Caltevia.Droid.Adapters;
using Caltevia.Droid.Helpers;
using Caltevia.Helpers;

namespace Caltevia.Droid.Fragments
{
    public class MoreMenuDialogFragment : BottomSheetDialogFragment, IDialogInterfaceOnShowListener
    {
        public const string TagMoreMenuDialog = "more_menu_dialog";

        private Context context;
        private LinearLayout errorBarLayout;

        private ListView listView;
        private MoreMenuListAdapter listAdapter;

        public static MoreMenuDialogFragment NewInstance(string title)
        {
            MoreMenuDialogFragment fragment = new MoreMenuDialogFragment { Arguments = new Bundle() };

            fragment.Arguments.PutString("title", title);

            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The context is captured here, before the view exists, and is used to build the
            // adapter and for the actions.
            context = Activity;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.FragmentMoreMenu, container, false);

            this.listView = view.FindViewById<ListView>(Resource.Id.moreMenuList);

            SetMoreMenuHeader();

            this.listAdapter = new MoreMenuListAdapter(context);

            listView.Adapter = this.listAdapter;
            listView.ItemClick += ListViewMore_ItemClick;

            // OnShow reads the laid-out bottom sheet height, which is only available once the
            // dialog has been shown.
            Dialog.SetOnShowListener(this);

            return view;
        }

        public void OnShow(IDialogInterface dialog)
        {
            var db = (BottomSheetDialog)dialog;

            var coordinator = db.FindViewById<CoordinatorLayout>(Resource.Id.more_menu_detail_coordinator);
            var bottomSheet = db.FindViewById<LinearLayout>(Resource.Id.bottom_sheet);

            // Peek height is set to the sheet's measured height on the sheet's own behaviour and
            // on the coordinator parent's behaviour, so the collapsed state already shows the
            // whole menu; RequestLayout then applies the change.
            var bottomSheetBehavior = BottomSheetBehavior.From(bottomSheet);
            bottomSheetBehavior.Hideable = false;
            BottomSheetBehavior.From((View)(coordinator.Parent)).PeekHeight = bottomSheet.Height;
            bottomSheetBehavior.PeekHeight = bottomSheet.Height;

            var parent = (View)coordinator.Parent;
            parent.RequestLayout();
        }

        private void SetMoreMenuHeader()
        {
            // errorBarLayout is only assigned when the header is built here, so ShowErrorBar and
            // DismissErrorBar do nothing before then.
            if (listView.HeaderViewsCount <= 0)
            {
                ViewGroup headerView = (ViewGroup)LayoutInflater.Inflate(Resource.Layout.ItemMoreMenuHeader, listView, false);

                this.errorBarLayout = headerView.FindViewById<LinearLayout>(Resource.Id.errorBarLayout);

                ImageView imageViewATPLogo = headerView.FindViewById<ImageView>(Resource.Id.imageViewATPLogo);
                TextView propertyAddress = headerView.FindViewById<TextView>(Resource.Id.propertyAddress);
                TextView propertyStatus = headerView.FindViewById<TextView>(Resource.Id.propertyStatus);

                // The header depends on GetCurrentProperty returning a property; its address and
                // status text fill the two labels.
                Caltevia.ConsumerApi.Models.ConsumerProperty currentProperty = Settings.GetCurrentProperty();

                propertyAddress.Text = currentProperty.FormattedAddress;
                propertyStatus.Text = Caltevia.Helpers.CalteviaContent.Status + ": " + currentProperty.ProjectStatusDescription;

                if (listView.HeaderViewsCount <= 0)
                    listView.AddHeaderView(headerView);
            }

            // The bar is hidden with Invisible, so it keeps its space in the header.
            DismissErrorBar();
        }

        private void ListViewMore_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // e.Id is used as the action index. A ListView reports -1 for header rows, so tapping
            // the header does nothing. For other rows, the ids from MoreMenuListAdapter must match
            // the cases below.
            if (e.Id >= 0)
            {
                MoreMenuItemAction((int)e.Id);
            }
        }

        private async void MoreMenuItemAction(int position)
        {
            HomeActivity activity = (HomeActivity)Activity;

            // Used after the password and email changes. ClearTop brings back an existing
            // HomeActivity in the task and closes anything above it, instead of stacking a new
            // one.
            Intent homeIntent = new Intent(context, typeof(HomeActivity));
            homeIntent.SetFlags(ActivityFlags.ClearTop);

            switch (position)
            {
                case 0:
                    //Property List
                    Dismiss();
                    CalteviaApplication.OpenPropertyListPage(this);
                    break;
                case 1:
                    // User Guide
                    Dismiss();
                    OpenGuidePage();

                    // MoreMenu selected and return back to More menu
                    // So we can keep "More" menu button selected in bottomNavigationView
                    Settings.KeepMoreNavItemSelected = true;

                    if (activity != null)
                    {
                        // The More button is reselected so it stays highlighted while the guide
                        // shows.
                        activity.BottomNavigationView.SelectedItemId = activity.GetMenuItemId(HomeActivity.TabEnum.MoreTab);
                    }
                    break;
                // This case does not call Dismiss; the sheet stays open so a connectivity failure
                // can be shown in its error bar.
                case 2:
                    // Change Password
                    DismissErrorBar();

                    if (!AppHelper.IsNetworkAvailable(context))
                    {
                        ShowErrorBar(HttpStatusCode.ServiceUnavailable, Utility.GetErrorMessageforStatusCode(HttpStatusCode.ServiceUnavailable));
                        return;
                    }

                    // Once the awaited call completes, HomeActivity is restarted whatever the
                    // outcome of the change.
                    await CalteviaApplication.ChangePasswordAsync(context);

                    // Login with new password
                    StartActivity(homeIntent);
                    break;
                case 3:
                    // Change Email Address
                    DismissErrorBar();

                    if (!AppHelper.IsNetworkAvailable(context))
                    {
                        ShowErrorBar(HttpStatusCode.ServiceUnavailable, Utility.GetErrorMessageforStatusCode(HttpStatusCode.ServiceUnavailable));
                        return;
                    }

                    await CalteviaApplication.ChangeEmailAddressAsync(context);

                    // Login with new email address
                    StartActivity(homeIntent);
                    break;
                case 4:
                    // Sign out
                    DismissErrorBar();

                    // Unlike the two account cases, sign out dismisses the sheet before logging
                    // out and does not restart HomeActivity here.
                    if (!AppHelper.IsNetworkAvailable(context))
                    {
                        ShowErrorBar(HttpStatusCode.ServiceUnavailable, Utility.GetErrorMessageforStatusCode(HttpStatusCode.ServiceUnavailable));
                        return;
                    }

                    Dismiss();

                    if (activity != null)
                    {
                        await activity.DoUserLogoutAsync(true);
                    }
                    break;
                // Any other id falls back to the property list, the same as row 0.
                default:
                    Dismiss();
                    CalteviaApplication.OpenPropertyListPage(this);
                    break;
            }
        }

        private void DialogNegativeHandler(object sender, DialogClickEventArgs e)
        {
            (sender as Android.App.Dialog)?.Dismiss();
        }

        /// <summary>
        /// Colors the bar by status code through AppHelper, sets the message and shows it; this
        /// does nothing before the header has been built.
        /// </summary>
        public void ShowErrorBar(HttpStatusCode statusCode, string message)
        {
            if (errorBarLayout != null)
            {
                errorBarLayout.SetBackgroundResource(AppHelper.GetErrorBarBGColor(statusCode));

                TextView errorMessage = (TextView)errorBarLayout.FindViewById(Resource.Id.textViewErrorMessage);
                errorMessage.Text = message;

                errorBarLayout.Visibility = ViewStates.Visible;
            }
        }

        public void DismissErrorBar()
        {
            if (errorBarLayout != null)
            {
                errorBarLayout.Visibility = ViewStates.Invisible;
            }
        }

        /// <summary>
        /// The education page replaces whatever is in the container view; no back stack entry is
        /// added by this transaction.
        /// </summary>
        private void OpenGuidePage()
        {
            EducationFragment fragment = EducationFragment.NewInstance(Resources.GetString(Resource.String.option_education));

            FragmentManager.BeginTransaction()
                .Replace(Resource.Id.container, fragment)
                .Commit();
        }
    }
}
