/*
 * Shows a task's title, date and description in a bottom sheet that opens fully expanded.
 * NewInstance puts the three strings in the argument bundle, and OnCreate reads them back.
 * OnCreateView binds them and registers this fragment as the dialog's show listener. Once the
 * dialog appears, OnShow sets the peek height of the sheet and its parent to the content's
 * measured height, so the whole description shows without dragging. It also stops the sheet from
 * being swiped away.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Widget;
using FFImageLoading;
using Newtonsoft.Json;
using Caltevia.ConsumerApi.Models;
using Caltevia.Droid.Interfaces;
using System.Reactive.Concurrency;
using Android.App;
using Caltevia.Droid.Helpers;
using Android.Support.V4.App;
using Android.Views;
using Android.Support.V4.Content;
using Java.Util;
using Android.Content.PM;

namespace Caltevia.Droid.Dialogs
{
    public class TaskInfoDialogFragment : BottomSheetDialogFragment, 
                                            IDialogInterfaceOnShowListener
    {
        public const String TagTaskInfoDialog = "task_info_dialog";
        public const String ArgTaskTitle = "task_title";
        public const String ArgTaskDisplayDate = "task_display_date";
        public const String ArgTaskDescription = "task_task_description";

        Context context;

        String title;
        String displayDate;
        String description;

        public static TaskInfoDialogFragment NewInstance(String taskTitle, String taskDate, String taskDescription)
        {
            var fragment = new TaskInfoDialogFragment { Arguments = new Bundle() };
            fragment.Arguments.PutString(ArgTaskTitle, taskTitle);
            fragment.Arguments.PutString(ArgTaskDisplayDate, taskDate);
            fragment.Arguments.PutString(ArgTaskDescription, taskDescription);
            return fragment;
        }


        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            context = this.Activity;

            if (Arguments != null)
            {
                title = Arguments.GetString(ArgTaskTitle);
                displayDate = Arguments.GetString(ArgTaskDisplayDate);
                description = Arguments.GetString(ArgTaskDescription);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.dialog_create_task, container, false);

            TextView textView_task_title = view.FindViewById<TextView>(Resource.Id.task_title);
            TextView textView_task_date = view.FindViewById<TextView>(Resource.Id.task_date);
            TextView textView_task_description = view.FindViewById<TextView>(Resource.Id.task_description);

            textView_task_title.Text = this.title;
            textView_task_date.Text = this.displayDate;
            // A blank date hides the date line so it takes no space.
            textView_task_date.Visibility = String.IsNullOrWhiteSpace(this.displayDate) ? ViewStates.Gone : ViewStates.Visible;
            textView_task_description.Text = this.description;
            // The DialogFragment has already created its Dialog by this point. OnShow fires later,
            // after layout, when views report real heights.
            Dialog.SetOnShowListener(this);
            return view;
        }

        public void OnShow(IDialogInterface dialog)
        {
            // The cast holds because a BottomSheetDialogFragment creates a BottomSheetDialog.
            BottomSheetDialog d = (BottomSheetDialog)dialog;

            CoordinatorLayout coordinatorLayout = d.FindViewById<CoordinatorLayout>(Resource.Id.coordinator);
            LinearLayout llBottomSheet = d.FindViewById<LinearLayout>(Resource.Id.bottom_sheet);
            BottomSheetBehavior bottomSheetBehavior = BottomSheetBehavior.From(llBottomSheet);
            // Not hideable means dragging down cannot hide the sheet.
            bottomSheetBehavior.Hideable = false;

            // manually expand the bottom sheet to display full description text
            View parent = (View)(coordinatorLayout.Parent);
            var bottomSheetBehaviorParent = BottomSheetBehavior.From(parent);
            // The height is read here because it is only measured once the dialog is shown. A peek
            // height equal to the content height makes the collapsed state already show
            // everything. The parent and the inner sheet get the same value.
            bottomSheetBehaviorParent.PeekHeight = llBottomSheet.Height;
            bottomSheetBehavior.PeekHeight = llBottomSheet.Height;

            // Requesting layout makes the new peek heights take effect.
            parent.RequestLayout();
        }
    }
}
