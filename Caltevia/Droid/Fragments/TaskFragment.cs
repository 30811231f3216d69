/*
 * Shows the user's milestones as two expandable groups, to-do and completed, and lets the user
 * mark them complete or incomplete. The view model is created once per fragment instance. OnStart
 * loads items or refills a recreated adapter, and each load ends in LoadTaskListItemsCompleted,
 * which rebuilds TaskInstances through AddListItems. A child tap stores SelectedTask and opens a
 * complete or incomplete dialog that gets this fragment as its listener. MarkCompleteClick and
 * MarkIncompleteClick build their requests from SelectedTask, and the view model answers through
 * MilestoneCompleteEvent or MilestoneClearEvent. The load and milestone handlers share one
 * token-refresh flag.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Content;
using Android.Support.V4.Widget;
using Android.Support.V4.App;
using Caltevia.Droid.Activities;
using Caltevia.Droid.Adapters;
using Caltevia.Droid.Interfaces;
using Caltevia.Droid.Models;
using Caltevia.Helpers;
using Caltevia.ViewModels;
using Newtonsoft.Json;
using Caltevia.Droid.Dialogs;
using System.Threading.Tasks;
using Caltevia.Droid.Helpers;
using Caltevia.ConsumerApi.Models;

namespace Caltevia.Droid.Fragments
{
    public class TaskFragment :  BaseFragment, ExpandableListView.IOnGroupClickListener, ITaskItemInteraction
    {
        private Context context;
        private HomeActivity activity;
        private ExpandableListView listView;
        private SwipeRefreshLayout refreshLayout;
        private TaskListAdapter listAdapter;
        private TextView headerView;

        public TaskListViewModel ViewModel { get; set; }
        /// <summary>
        /// Rebuilt by AddListItems on each load: index 0 holds pending tasks and index 1 completed
        /// ones. The click handlers index into it by group and child position, so it must be built
        /// before any row can be tapped.
        /// </summary>
        private List<TaskInstance> TaskInstances { get; set; }
        /// <summary>
        /// Set by ListView_ChildClick before a dialog opens; ClearMilestone, CompleteMilestone and
        /// the NoContent toasts read it later.
        /// </summary>
        private MilestoneInstance SelectedTask { get; set; }
        /// <summary>
        /// The completion date chosen in the dialog, kept here so CompleteMilestone can send it.
        /// </summary>
        private string SelectedCompletedDate { get; set; }
        /// <summary>
        /// Set after a 401, so a second 401 logs the user out instead of refreshing the token
        /// again. A successful load resets it, so a token that expires later is refreshed again.
        /// </summary>
        private bool TokenAutoRefreshed { get; set; }

        public static TaskFragment NewInstance(string title)
        {
            TaskFragment fragment = new TaskFragment { Arguments = new Bundle() };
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
            SetToolbarRightIcon(null);

            View view = inflater.Inflate(Resource.Layout.fragment_task, container, false);

            context = this.Activity;
            activity = (HomeActivity)this.Activity;
            refreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swipeRefreshLayout_task);
            listView = view.FindViewById<ExpandableListView>(Resource.Id.listView_task);
            // Inflated once per view; AddListItems sets its text and keeps it attached exactly
            // once.
            headerView = (TextView)LayoutInflater.Inflate(Resource.Layout.task_list_header, listView, false);
            
            //Refresh Layout Setup
            refreshLayout.SetColorSchemeColors(ContextCompat.GetColor(context, Resource.Color.background_caltevia_color));
            refreshLayout.Refresh += RefreshLayout_Refresh;

            //ListView Setup
            listView.SetOnGroupClickListener(this);
            listView.ChildClick += ListView_ChildClick;

            listAdapter = new TaskListAdapter(context, this);
            listView.SetAdapter(listAdapter);

            //MVVM Entities Initialization Setup
            if (ViewModel == null)
            {
                // The view model is created once per fragment instance. A later view recreation
                // keeps the loaded items (OnStart shows them) and the event subscriptions, so
                // handlers are not attached twice.
                ViewModel = new TaskListViewModel(Settings.ProjectId, Settings.AccessToken);
                ViewModel.LoadItemsCompleted += LoadTaskListItemsCompleted;
                ViewModel.MilestoneClearEvent += MilestoneClearEvent;
                ViewModel.MilestoneCompleteEvent += MilestoneCompleteEvent;
            }

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();

            //Check Viewmodel is available or not
            if (ViewModel == null)
                return;

            //Check List item is available or not. If not available fetch items from API.
            if (ViewModel.Items.Count == 0)
            {
                // The progress dialog is dismissed by LoadTaskListItemsCompleted whatever status
                // comes back.
                ShowProgressDialog(context.Resources.GetString(Resource.String.loading_text));
                ViewModel.LoadItemsCommand.Execute(null);
            }
            else
            {
                // A recreated view has a new, empty adapter: it is filled from the held items.
                AddListItems(ViewModel.Items.Count);
            }
        }

        public override void OnDestroyView()
        {
            //Dismiss Progress Dialog
            DismissProgressDialog();

            base.OnDestroyView();
        }

        //----------------------------------------------------------------
        // ITaskItemInteraction
        //----------------------------------------------------------------
        public void TaskInfoClick(int groupPosition, int childPosition)
        {
            MilestoneInstance task = TaskInstances[groupPosition].Tasks[childPosition];
            string taskString = JsonConvert.SerializeObject(task);

            // A pending task shows the due date. Any other status shows the completed date.
            string displayDate = task.MilestoneStatusId == (int)MilestoneStatusId.Pending ? task.DueDateDisplayString : task.CompletedDateDisplayString;
            // The milestone description becomes the dialog title and its help text the dialog
            // body.
            OpenTaskInfoDialogView(task.MilestoneDescription, displayDate, task.MileStoneHelpText);
        }

        public async void MarkIncompleteClick(long milestoneId)
        {
            ShowProgressDialog(context.GetString(Resource.String.loading_text));
            // The request is built from SelectedTask, which ListView_ChildClick set when the row
            // was tapped; the response arrives through MilestoneClearEvent.
            await ClearMilestone();
        }

        public async void MarkCompleteClick(long milestoneId, string selectedDate)
        {
            // Stored before the request is built so CompleteMilestone can send it; the response
            // arrives through MilestoneCompleteEvent.
            SelectedCompletedDate = selectedDate;
            ShowProgressDialog(context.GetString(Resource.String.loading_text));
            await CompleteMilestone();
        }
        //----------------------------------------------------------------
        // ExpandableListView.IOnGroupClickListener
        //----------------------------------------------------------------
        public bool OnGroupClick(ExpandableListView parent, View clickedView, int groupPosition, long id)
        {
            //This will be called if user clicks on parent.
            //We are returning true because we want to handle it on our own.
            return true;
        }

        public void GroupIndicatorClick(bool isExpand, int groupPosition)
        {
            // Groups with no tasks ignore the indicator tap. Because OnGroupClick consumes header
            // taps, this toggle is how a group opens or closes after AddListItems has expanded it.
            if (TaskInstances[groupPosition].Tasks.Count <= 0)
                return;

            if (isExpand)
                listView.CollapseGroup(groupPosition);
            else
                listView.ExpandGroup(groupPosition);
        }

        private void RefreshLayout_Refresh(object sender, EventArgs e)
        {
            //Check Viewmodel is available or not
            if (ViewModel == null)
                return;

            DismissErrorBar();
            refreshLayout.Refreshing = true;
            // The spinner is stopped again in LoadTaskListItemsCompleted.
            ViewModel.LoadItemsCommand.Execute(null);
        }

        private void ListView_ChildClick(object o, ExpandableListView.ChildClickEventArgs e)
        {
            if (e.Id >= 0)
            {
                //Handel child footer click to expand
                if (TaskInstances[e.GroupPosition].ChildFooterEnable == true &&
                    e.ChildPosition >= listAdapter.GetChildrenCount(e.GroupPosition) - 1)
                {
                    TaskInstances[e.GroupPosition].ChildFooterExpanded = !TaskInstances[e.GroupPosition].ChildFooterExpanded;
                    listAdapter.NotifyDataSetChanged();
                    return;
                }

                // Kept for the dialog's later callbacks and for the toast text in the milestone
                // handlers.
                SelectedTask = TaskInstances[e.GroupPosition].Tasks[e.ChildPosition];
                string taskString = JsonConvert.SerializeObject(SelectedTask);

                // A pending task opens the incomplete-task dialog, and any other status opens the
                // complete-task dialog; each receives the task serialized to JSON.
                if (SelectedTask.MilestoneStatusId == (int)MilestoneStatusId.Pending)
                    OpenTaskIncompleteDialogView(taskString);
                else
                    OpenTaskCompleteDialogView(taskString);
            }
        }

        private async void LoadTaskListItemsCompleted(object sender, BaseViewModel.ItemLoadCompleteEventArgs e)
        {
            if (!IsAdded) 
                return;

            // Sent on every completed load, so receivers registered for that action hear that a
            // load finished.
            Intent intent = new Intent("badge-update-receiver");
            LocalBroadcastManager.GetInstance(activity).SendBroadcast(intent);

            DismissProgressDialog();
            DismissErrorBar();
            refreshLayout.Refreshing = false;

            if (e.StatusCode == System.Net.HttpStatusCode.OK)
            {
                // Success re-arms the one-time token refresh for loads and milestone requests
                // alike.
                TokenAutoRefreshed = false;
                AddListItems(e.Count);
            } else if (e.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                if (!TokenAutoRefreshed)
                {
                    TokenAutoRefreshed = true;
                    ShowProgressDialog(GetString(Resource.String.loading_text));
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
            else
            {
                // On 503 with cached data, the cached tasks are still listed under the error bar.
                if (e.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable &&
                    ViewModel.IsCachedData)
                {
                    AddListItems(e.Count);
                }
				ShowErrorBar(e.StatusCode, Utility.GetLoadingErrorMessageforStatusCode(e.StatusCode));
            }      
        }

        private void AddListItems(int count)
        {
			// When both lists are empty the header gets one message, otherwise another; either way
			// the header stays attached.
			if (ViewModel.PendingTasks.Count <= 0 &&
			    ViewModel.CompletedTasks.Count <= 0)
			{
				headerView.FindViewById<TextView>(Resource.Id.no_record_textView).Text = Resources.GetString(Resource.String.no_taskslisted_text);
			}
            else 
			{
				headerView.FindViewById<TextView>(Resource.Id.no_record_textView).Text = Resources.GetString(Resource.String.no_task_text);
			}

            // Removing it first means the check below finds no header and adds this one back, so
            // repeated loads keep exactly one header.
            listView.RemoveHeaderView(headerView);

            TaskInstances = new List<TaskInstance>()
            {
                new TaskInstance
                {
                    Title = context.GetString(Resource.String.task_list_todo),
                    Tasks = ViewModel.PendingTasks,
                    ChildFooterEnable = (ViewModel.PendingTasks.Count > 4),
                    ChildFooterExpanded = false
                },
                new TaskInstance
                {
                    Title = context.GetString(Resource.String.task_list_completed),
                    Tasks = ViewModel.CompletedTasks,
                    ChildFooterEnable = false,
                    ChildFooterExpanded = false
                }
			};

            if (listView.HeaderViewsCount <= 0)
                listView.AddHeaderView(headerView);

            // The separator footer is added only on the first load of this view.
            if (listView.FooterViewsCount <= 0)
            {
                FrameLayout footerView = (FrameLayout)LayoutInflater.Inflate(Resource.Layout.last_item_separator, listView, false);
                listView.AddFooterView(footerView);
            }
            
            // Setting the new groups and expanding each one restores the fully open layout after
            // every load. It also resets any footer toggle, since ChildFooterExpanded starts
            // false.
            listAdapter.SetItems(TaskInstances);

            for (int i = 0; i < listAdapter.GroupCount; i++)
                listView.ExpandGroup(i);
        }

        private async void MilestoneCompleteEvent(object sender, BaseViewModel.MilestoneCompleteEventArgs e)
        {
            if (!IsAdded)
				return;

			DismissProgressDialog();
            DismissErrorBar();

            // A 401 here also spends the refresh until the next successful load. After the refresh
            // the list is reloaded, and the complete request is not sent again.
            if (e.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                if (!TokenAutoRefreshed)
                {
                    TokenAutoRefreshed = true;
                    ShowProgressDialog(GetString(Resource.String.loading_text));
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
            else if (e.StatusCode == System.Net.HttpStatusCode.NoContent)
            {
                string msg = SelectedTask.MilestoneDescription + " " +
												context.Resources.GetString(Resource.String.task_not_completed_text);
                ShowToast(msg);
                ViewModel.LoadItemsCommand.Execute(null);
            }
            else
            {
                ShowErrorBar(e.StatusCode, Utility.GetTaskErrorMessageforStatusCode(e.StatusCode));
            }     
        }

        private async void MilestoneClearEvent(object sender, BaseViewModel.MilestoneClearEventArgs e)
        {
            if (!IsAdded)
				return;

            DismissProgressDialog();
            DismissErrorBar();

            // Same auth handling as for completion. The shared TokenAutoRefreshed flag means a 401
            // from any request uses up the refresh until the next successful load.
            if (e.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                if (!TokenAutoRefreshed)
                {
                    TokenAutoRefreshed = true;
                    ShowProgressDialog(GetString(Resource.String.loading_text));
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
            else if (e.StatusCode == System.Net.HttpStatusCode.NoContent)
            {
                string msg = SelectedTask.MilestoneDescription + " " +
												context.Resources.GetString(Resource.String.task_not_incomplete_text);
                ShowToast(msg);
                ViewModel.LoadItemsCommand.Execute(null);
            }
            else
            {
                ShowErrorBar(e.StatusCode, Utility.GetTaskErrorMessageforStatusCode(e.StatusCode));
            }
        }

        /// <summary>
        /// Dismisses the dialog that raised a negative-button click when the sender is a dialog.
        /// </summary>
        private void DialogNegativeHandler(object sender, DialogClickEventArgs e)
        {
            if (sender is Android.App.Dialog dialog)
            {
                dialog.Dismiss();
            }
        }

		private async Task RefreshTokenAndReloadData()
		{
            // The view model gets Settings.AccessToken only after the refresh has been awaited,
            // and only then does the list reload.
            await CalteviaApplication.RefreshAccessTokenAsync();
            ViewModel.UpdateAccessToken(Settings.AccessToken);
            ViewModel.LoadItemsCommand.Execute(null);
		}

		private void OpenTaskInfoDialogView(string title, string displayDate, string description)
		{
			// Any open info dialog with the same tag is removed in the same transaction, so only
			// one is shown; Show adds the new one and commits.
			FragmentTransaction ft = FragmentManager.BeginTransaction();
			Android.Support.V4.App.Fragment prev = FragmentManager.FindFragmentByTag("task_info_dialog");
			
			if (prev != null)
				ft.Remove(prev);
			
			// Create and show the dialog.
			TaskInfoDialogFragment dialogFragment = TaskInfoDialogFragment.NewInstance(title, displayDate, description);
			dialogFragment.Show(ft, "task_info_dialog");
		}

        private void OpenTaskIncompleteDialogView(string taskString)
        {
            FragmentTransaction ft = FragmentManager.BeginTransaction();
            // An earlier dialog with this tag is removed in the same transaction, and
            // SetItemListener lets the new dialog call back into this fragment.
            Android.Support.V4.App.Fragment prev = FragmentManager.FindFragmentByTag("dialog_task_incomplete");

            if (prev != null)
                ft.Remove(prev);

            // Create and show the dialog.
            TaskIncompleteDialogFragment dialogFragment = TaskIncompleteDialogFragment.NewInstance(taskString);
            dialogFragment.SetItemListener(this);
            dialogFragment.Show(ft, "dialog_task_incomplete");
        }

        private void OpenTaskCompleteDialogView(string taskString)
        {
            FragmentTransaction ft = FragmentManager.BeginTransaction();
            // Same pattern as the incomplete dialog, under its own tag, so one dialog of each kind
            // can exist at a time.
            Android.Support.V4.App.Fragment prev = FragmentManager.FindFragmentByTag("dialog_task_complete");

            if (prev != null)
                ft.Remove(prev);

            // Create and show the dialog.
            TaskCompleteDialogFragment dialogFragment = TaskCompleteDialogFragment.NewInstance(taskString);
            dialogFragment.SetItemListener(this);
            dialogFragment.Show(ft, "dialog_task_complete");
        }

        private async Task ClearMilestone()
        {
            // Only the project and the selected milestone instance are sent.
            CalteviaMilestoneClearUpdate taskRequest = new CalteviaMilestoneClearUpdate()
            {
                ProjectId = Settings.ProjectId,
                MilestoneInstanceId = SelectedTask.MilestoneInstanceId
            };

            await ViewModel.ClearMilestone(taskRequest);
        }

        private async Task CompleteMilestone()
        {
            // CompletedDate is the string MarkCompleteClick stored, passed on unchanged.
            CalteviaMilestoneCompleteUpdate task = new CalteviaMilestoneCompleteUpdate()
            {
                ProjectId = Settings.ProjectId,
                MilestoneInstanceId = SelectedTask.MilestoneInstanceId,
                CompletedDate = SelectedCompletedDate,
            };

            await ViewModel.CompleteMilestone(task);
        }
    }
}
