/*
 * Shows a completed milestone and lets the user mark it incomplete. NewInstance stores the
 * milestone as JSON in the argument bundle, and OnCreate deserializes it into a MilestoneInstance.
 * OnCreateView fills in the name, completion date and help text. The mark-incomplete button
 * dismisses the dialog and then reports the milestone id to the listener given through
 * SetItemListener. With no listener set, that tap only closes the dialog.
 */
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
    public class TaskCompleteDialogFragment : Android.Support.V4.App.DialogFragment
    {
        public const string DialogTaskComplete = "dialog_task_complete";
        public const string ArgTask = "task";

        Context context;

        ITaskItemInteraction itemClickListener;
        MilestoneInstance milestoneInstance;

        public static TaskCompleteDialogFragment NewInstance(string taskString)
        {
            var taskCompleteDialog = new TaskCompleteDialogFragment { Arguments = new Bundle() };
            taskCompleteDialog.Arguments.PutString(ArgTask, taskString);
            return taskCompleteDialog;
        }

        /// <summary>
        /// The listener is kept only in this field, not in the argument bundle. A fragment
        /// recreated by the framework has no listener until this is called again.
        /// </summary>
        public void SetItemListener(ITaskItemInteraction listener)
        {
            this.itemClickListener = listener;
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Tablets get the untitled custom style; this has to happen before the dialog exists.
            if (Resources.GetBoolean(Resource.Boolean.isTablet)) // when padding is enabled customize message box with tablet style
                SetStyle((int)DialogFragmentStyle.NoTitle, Resource.Style.Caltevia_Dialog_Message); // must be called from OnCreate

            context = this.Activity;

            if (Arguments != null)
            {
                var taskString = Arguments.GetString(ArgTask);
                this.milestoneInstance = JsonConvert.DeserializeObject<MilestoneInstance>(taskString);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.dialog_task_complete, container, false);

            TextView textView_task_name = (TextView)view.FindViewById(Resource.Id.task_name);
            TextView textView_task_date = (TextView)view.FindViewById(Resource.Id.task_date);
            TextView textView_task_help_text = (TextView)view.FindViewById(Resource.Id.task_help_text);
            TextView btnCancel = (TextView)view.FindViewById(Resource.Id.btn_cancel);
            TextView btnMarkIncomplete = (TextView)view.FindViewById(Resource.Id.btn_mark_incomplete);

            textView_task_name.Text = milestoneInstance.MilestoneDescription;
            textView_task_date.Text = milestoneInstance.CompletedDateDisplayString;
            // A null, empty or whitespace-only completion date hides the date line entirely
            // (Gone), so it also takes up no space.
            textView_task_date.Visibility = string.IsNullOrWhiteSpace(milestoneInstance.CompletedDateDisplayString) ? ViewStates.Gone : ViewStates.Visible;
            textView_task_help_text.Text = milestoneInstance.MileStoneHelpText;

            // Button labels are read from string resources and upper-cased when the view is built.
            btnCancel.Text = context.GetString(Resource.String.cancel).ToUpper();
            btnCancel.Click += (object s, System.EventArgs arg) =>
            {
                Dismiss();
            };

            btnMarkIncomplete.Text = context.GetString(Resource.String.mark_incomplete).ToUpper();
            btnMarkIncomplete.Click += (object s, System.EventArgs arg) =>
            {
                // Dismissing first does not stop the callback, because the handler still holds
                // milestoneInstance and the listener through this fragment.
                Dismiss();
                // raise the button click event to perform further processing
                itemClickListener?.MarkIncompleteClick(milestoneInstance.MilestoneId);
            };

            return view;
        }
    }
}
