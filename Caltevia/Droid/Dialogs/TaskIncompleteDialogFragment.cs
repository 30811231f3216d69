/*
 * Lets the user mark a milestone complete on a chosen date. The milestone arrives as JSON through
 * NewInstance and is deserialized in OnCreate. OnCreateView shows its description and due date,
 * plus a calendar. Each calendar pick updates SelectedDateTime and refreshes the date label
 * through DisplaySelectedDate. Mark complete dismisses the dialog and passes the milestone id and
 * the formatted selected date to the listener, which OnDetach clears.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Caltevia.ConsumerApi.Models;
using Caltevia.Droid.Interfaces;
using Newtonsoft.Json;

namespace Caltevia.Droid.Dialogs
{
    public class TaskIncompleteDialogFragment : Android.Support.V4.App.DialogFragment
    {
        public const string DialogTaskInComplete = "dialog_task_incomplete";
        public const string ArgTask = "task";

        Context context;

        ITaskItemInteraction itemClickListener;
        MilestoneInstance milestoneInstance;

        /// <summary>
        /// Reset to today each time the view is built; after that it changes only when the calendar
        /// reports a new day.
        /// </summary>
        DateTime SelectedDateTime { get; set; }

        public static TaskIncompleteDialogFragment NewInstance(string taskString)
        {
            var taskIncompleteDialog = new TaskIncompleteDialogFragment { Arguments = new Bundle() };
            taskIncompleteDialog.Arguments.PutString(ArgTask, taskString);
            return taskIncompleteDialog;
        }

        public void SetItemListener(ITaskItemInteraction listener)
        {
            this.itemClickListener = listener;
        }

        public override void OnDetach()
        {
            base.OnDetach();
            // Once detached, a late tap reaches no one, since the handler calls the listener
            // through a null-conditional call.
            itemClickListener = null;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            context = this.Activity;

            if (Arguments != null)
            {
                var taskString = Arguments.GetString(ArgTask);
                this.milestoneInstance = JsonConvert.DeserializeObject<MilestoneInstance>(taskString);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.dialog_task_incomplete, container, false);

            TextView textView_task_name = (TextView)view.FindViewById(Resource.Id.task_name);
            TextView textView_task_date = (TextView)view.FindViewById(Resource.Id.task_date);
            TextView textView_dialog_date = (TextView)view.FindViewById(Resource.Id.dialog_date);
            CalendarView calendarView = (CalendarView)view.FindViewById(Resource.Id.calendar);
            TextView textView_cancel = (TextView)view.FindViewById(Resource.Id.cancel);
            TextView textView_mark_complete = (TextView)view.FindViewById(Resource.Id.mark_complete);

            textView_task_name.Text = milestoneInstance.MilestoneDescription;

            textView_task_date.Text = milestoneInstance.DueDateDisplayString;
            textView_task_date.Visibility = string.IsNullOrWhiteSpace(milestoneInstance.DueDateDisplayString) ? ViewStates.Gone : ViewStates.Visible;

            SelectedDateTime = DateTime.Today;
            DisplaySelectedDate(textView_dialog_date);
            // The limit is read from the device clock once, when the view is built, and is not
            // moved forward while the dialog stays open.
            calendarView.MaxDate = Java.Util.Calendar.Instance.TimeInMillis; // Limit the CalendarView to the current device date as the max date.
            calendarView.DateChange += (object s, CalendarView.DateChangeEventArgs args) =>
            {
                // Returns Month as 0 indexed where January is 0, so we add 1 to get the  correct month number
                SelectedDateTime = new System.DateTime(args.Year, args.Month + 1, args.DayOfMonth);
                DisplaySelectedDate(textView_dialog_date);
            };

            textView_cancel.Text = context.GetString(Resource.String.cancel).ToUpper();
            textView_cancel.Click += (object s, System.EventArgs arg) =>
            {
                Dismiss();
            };

            textView_mark_complete.Text = context.GetString(Resource.String.mark_complete).ToUpper();
            textView_mark_complete.Click += (object s, System.EventArgs arg) =>
            {
                Dismiss();
                // SelectedDateTime always has a midnight time part, because it comes from
                // DateTime.Today or a date-only constructor. The string therefore always ends in
                // T00:00:00.000Z. The Z is literal text, and no time-zone conversion is done.
                string dateString = SelectedDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
                // raise the button click event to perform further processing
                itemClickListener?.MarkCompleteClick(milestoneInstance.MilestoneId, dateString);
            };

            return view;
        }

        private void DisplaySelectedDate(TextView dateView)
        {
            // With the invariant culture, this gives an abbreviated English weekday and month
            // followed by a two-digit day, zero-padded below 10.
            dateView.Text = SelectedDateTime.ToString("ddd, MMM dd", CultureInfo.InvariantCulture);
        }
    }
}
