/*
 * Drives an expandable list of task groups, each a TaskInstance holding MilestoneInstance tasks. A
 * group row shows a title and an expand or collapse indicator whose tap goes to
 * ITaskItemInteraction. A child row is either a task row or, in a group with the footer enabled, a
 * final footer row whose text switches between show-all and show-less. GetChildrenCount decides
 * how many children a group has, and GetChildView uses the same count to find the footer position,
 * so the two must agree.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using Caltevia.ConsumerApi.Models;
using Caltevia.Droid.Interfaces;
using Caltevia.Droid.Models;
using Caltevia.Droid.ViewHolders;
using Caltevia.Helpers;

namespace Caltevia.Droid.Adapters
{
    /// <summary>
    /// Task groups (0 to-do, 1 completed) and their tasks. A group with ChildFooterEnable shows
    /// its first four tasks and a SHOW ALL / SHOW LESS footer as its last child.
    /// </summary>
    public class TaskListAdapter : BaseExpandableListAdapter
    {
        /// <summary>
        /// With the footer on and the group collapsed, exactly this many task rows are reported.
        /// Such a group therefore needs at least 4 tasks, or GetChildView's index into Tasks goes
        /// out of range.
        /// </summary>
        private const int CollapsedTaskCount = 4;

        private readonly Context context;
        private readonly ITaskItemInteraction listener;
        private List<TaskInstance> items = new List<TaskInstance>();

        public TaskListAdapter(Context context, ITaskItemInteraction listener)
        {
            this.context = context;
            this.listener = listener;
        }

        public void SetItems(List<TaskInstance> items)
        {
            this.items = items;
            NotifyDataSetChanged();
        }

        public override int GroupCount => items.Count;

        public override int GetChildrenCount(int groupPosition)
        {
            TaskInstance group = items[groupPosition];
            if (!group.ChildFooterEnable)
            {
                return group.Tasks.Count;
            }

            // With the footer on, 10 tasks give 11 children when expanded and 5 when collapsed.
            // The added 1 is the footer row, always at the last position.
            return (group.ChildFooterExpanded ? group.Tasks.Count : CollapsedTaskCount) + 1;
        }

        /// <summary>
        /// View methods read data from items by position, so groups and children are not exposed as
        /// objects here.
        /// </summary>
        public override Java.Lang.Object GetGroup(int groupPosition) => null;

        public override Java.Lang.Object GetChild(int groupPosition, int childPosition) => null;

        public override long GetGroupId(int groupPosition) => groupPosition;

        public override long GetChildId(int groupPosition, int childPosition) => childPosition;

        /// <summary>
        /// Ids are plain positions that change whenever SetItems replaces the list, so they are not
        /// reported as stable.
        /// </summary>
        public override bool HasStableIds => false;

        public override bool IsChildSelectable(int groupPosition, int childPosition) => true;

        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            View view = convertView;
            if (!(view?.Tag is TaskGroupItemViewHolder holder))
            {
                view = LayoutInflater.From(context).Inflate(Resource.Layout.list_item_task_group, parent, false);
                holder = new TaskGroupItemViewHolder
                {
                    TitleView = view.FindViewById<TextView>(Resource.Id.taskGroupTitle),
                    RightImageView = view.FindViewById<ImageView>(Resource.Id.taskGroupIndicator)
                };
                view.Tag = holder;
            }

            TaskInstance group = items[groupPosition];
            holder.TitleView.Text = group.Title;
            holder.RightImageView.SetImageResource(isExpanded ? Resource.Drawable.ic_collapse : Resource.Drawable.ic_expand);
            // The indicator is hidden for a group with no tasks, so there is nothing to tap open.
            holder.RightImageView.Visibility = group.Tasks.Count > 0 ? ViewStates.Visible : ViewStates.Gone;
            // The handler receives isExpanded as it was at bind time, and the listener decides
            // from it whether to collapse or expand.
            holder.RightImageView.SetOnClickListener(new ViewClickListener(v => listener.GroupIndicatorClick(isExpanded, groupPosition)));

            return view;
        }

        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            TaskInstance group = items[groupPosition];
            View view = convertView;

            // The footer check comes first because footer and task rows use different layouts. A
            // recycled view holding the other holder type fails the is test below and is inflated
            // afresh.
            if (group.ChildFooterEnable && childPosition == GetChildrenCount(groupPosition) - 1)
            {
                if (!(view?.Tag is TaskChildFooterViewHolder footer))
                {
                    view = LayoutInflater.From(context).Inflate(Resource.Layout.list_item_task_footer, parent, false);
                    footer = new TaskChildFooterViewHolder { ShowAllView = view.FindViewById<TextView>(Resource.Id.taskShowAll) };
                    view.Tag = footer;
                }

                footer.ShowAllView.Text = group.ChildFooterExpanded ? CalteviaContent.TasksList.ShowLess : CalteviaContent.TasksList.ShowAll;
                return view;
            }

            if (!(view?.Tag is TaskChildItemViewHolder holder))
            {
                view = LayoutInflater.From(context).Inflate(Resource.Layout.list_item_task, parent, false);
                holder = new TaskChildItemViewHolder
                {
                    HeadlineView = view.FindViewById<TextView>(Resource.Id.taskHeadline),
                    SubHeadlineView = view.FindViewById<TextView>(Resource.Id.taskSubHeadline),
                    LeftImageView = view.FindViewById<ImageView>(Resource.Id.taskStatusIcon),
                    RightImageView = view.FindViewById<ImageView>(Resource.Id.taskInfoIcon)
                };
                view.Tag = holder;
            }

            MilestoneInstance task = group.Tasks[childPosition];
            // Any status other than Pending is shown as completed, with the completed date and
            // icon.
            bool isPending = task.MilestoneStatusId == (long)MilestoneStatusId.Pending;
            holder.HeadlineView.Text = task.MilestoneDescription;
            holder.SubHeadlineView.Text = isPending ? task.DueDateDisplayString : task.CompletedDateDisplayString;
            holder.LeftImageView.SetImageResource(isPending ? Resource.Drawable.ic_task_pending : Resource.Drawable.ic_task_completed);
            // Only the info icon gets a listener here. Other taps on a child, the footer included,
            // are left to the expandable list view, which IsChildSelectable allows for every
            // child.
            holder.RightImageView.SetOnClickListener(new ViewClickListener(v => listener.TaskInfoClick(groupPosition, childPosition)));

            return view;
        }
    }
}
