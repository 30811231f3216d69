using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Caltevia.ConsumerApi.Models;
using Caltevia.Droid.Helpers;
using Caltevia.Droid.Interfaces;
using Caltevia.Droid.ViewHolders;
using Caltevia.Helpers;
using FFImageLoading;
using FFImageLoading.Views;

namespace Caltevia.Droid.Adapters
{
    /// <summary>
    /// The feed: one group per day, headed by its date, and one card per entry, laid out by the
    /// entry's kind.
    /// </summary>
    public class FeedListAdapter : BaseExpandableListAdapter
    {
        private readonly Context context;
        private readonly IFeedItemInteraction listener;
        private IList<PropertyFeedItems> items = new List<PropertyFeedItems>();

        public FeedListAdapter(Context context, IFeedItemInteraction listener)
        {
            this.context = context;
            this.listener = listener;
        }

        /// <summary>
        /// Keeps the caller's list, not a copy; every group's ItemList must be non-null, since
        /// child counts read it directly.
        /// </summary>
        public void SetItems(IList<PropertyFeedItems> items)
        {
            this.items = items;
            NotifyDataSetChanged();
        }

        public override int GroupCount => items.Count;

        public override int GetChildrenCount(int groupPosition) => items[groupPosition].ItemList.Count;

        /// <summary>
        /// Groups and children are not exposed as objects; listeners receive group and child
        /// positions instead.
        /// </summary>
        public override Java.Lang.Object GetGroup(int groupPosition) => null;

        public override Java.Lang.Object GetChild(int groupPosition, int childPosition) => null;

        public override long GetGroupId(int groupPosition) => groupPosition;

        public override long GetChildId(int groupPosition, int childPosition) => childPosition;

        /// <summary>
        /// Ids are positions, not tied to entries, so they are declared unstable.
        /// </summary>
        public override bool HasStableIds => false;

        public override bool IsChildSelectable(int groupPosition, int childPosition) => true;

        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            View view = convertView;
            FeedListItemSectionViewHolder holder = GetHolder(ref view, parent, Resource.Layout.list_item_feed_section,
                v => new FeedListItemSectionViewHolder { DateView = v.FindViewById<TextView>(Resource.Id.feedSectionDate) });
            holder.DateView.Text = items[groupPosition].ItemDate;
            return view;
        }

        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            PropertyFeedItem item = items[groupPosition].ItemList[childPosition];
            View view = convertView;

            // No ChildTypeCount is declared, so a recycled row may belong to any kind; GetHolder
            // reuses it only when its tag is this kind's holder type and inflates otherwise.
            switch (item.Type)
            {
                case PropertyFeedItemType.WelcomePropertyFeed:
                    // Each cast must match Type; an entry whose FeedItem is of another class
                    // throws InvalidCastException here.
                    BindWelcome(GetHolder(ref view, parent, Resource.Layout.list_item_feed_welcome, v => new FeedItemWelcomeViewHolder
                    {
                        TitleView = v.FindViewById<TextView>(Resource.Id.feedTitle),
                        DescriptionView = v.FindViewById<TextView>(Resource.Id.feedDescription),
                        ImageView = v.FindViewById<ImageView>(Resource.Id.feedImage)
                    }), (WelcomePropertyFeed)item.FeedItem);
                    break;
                case PropertyFeedItemType.ChatMessageCountPropertyFeed:
                    BindMessage(GetHolder(ref view, parent, Resource.Layout.list_item_feed_message, v => new FeedItemMessageViewHolder
                    {
                        ContentView = v.FindViewById<LinearLayout>(Resource.Id.feedMessageContent),
                        TitleView = v.FindViewById<TextView>(Resource.Id.feedTitle),
                        HeadlineView = v.FindViewById<TextView>(Resource.Id.feedHeadline),
                        SubHeadlineView = v.FindViewById<TextView>(Resource.Id.feedSubHeadline),
                        CountView = v.FindViewById<RelativeLayout>(Resource.Id.feedMessageCountView),
                        CountLabel = v.FindViewById<TextView>(Resource.Id.feedMessageCount)
                    }), (ChatMessageCountPropertyFeed)item.FeedItem);
                    break;
                case PropertyFeedItemType.EducationPropertyFeed:
                    BindEducation(GetHolder(ref view, parent, Resource.Layout.list_item_feed_education, v => new FeedItemEducationViewHolder
                    {
                        ContentWebView = v.FindViewById<WebView>(Resource.Id.feedWebView),
                        ReadMoreView = v.FindViewById<TextView>(Resource.Id.feedReadMore)
                    }), (EducationPropertyFeed)item.FeedItem, groupPosition, childPosition);
                    break;
                case PropertyFeedItemType.MilestoneCompletePropertyFeed:
                    BindMilestoneComplete(GetHolder(ref view, parent, Resource.Layout.list_item_feed_milestone_complete, v => new FeedItemMilestoneCompleteViewHolder
                    {
                        TitleView = v.FindViewById<TextView>(Resource.Id.feedTitle),
                        HeadlineView = v.FindViewById<TextView>(Resource.Id.feedHeadline),
                        SubHeadlineView = v.FindViewById<TextView>(Resource.Id.feedSubHeadline),
                        DescriptionView = v.FindViewById<TextView>(Resource.Id.feedDescription),
                        ImageView = v.FindViewById<ImageView>(Resource.Id.feedImage)
                    }), (MilestoneCompletePropertyFeed)item.FeedItem);
                    break;
                case PropertyFeedItemType.MilestoneStageCompletePropertyFeed:
                    // This card's image view is an FFImageLoading ImageViewAsync because its
                    // picture is loaded from a string rather than a resource.
                    BindStageComplete(GetHolder(ref view, parent, Resource.Layout.list_item_feed_stage_complete, v => new FeedItemStageCompleteViewHolder
                    {
                        TitleView = v.FindViewById<TextView>(Resource.Id.feedTitle),
                        HeadlineView = v.FindViewById<TextView>(Resource.Id.feedHeadline),
                        SubHeadlineView = v.FindViewById<TextView>(Resource.Id.feedSubHeadline),
                        DescriptionView = v.FindViewById<TextView>(Resource.Id.feedDescription),
                        ImageView = v.FindViewById<ImageViewAsync>(Resource.Id.feedImage)
                    }), (MilestoneStageCompletePropertyFeed)item.FeedItem);
                    break;
                // Due and overdue entries share one layout and holder; the flag only picks the
                // left icon.
                case PropertyFeedItemType.MilestoneDuePropertyFeed:
                case PropertyFeedItemType.MilestoneOverduePropertyFeed:
                    BindMilestoneDue(GetHolder(ref view, parent, Resource.Layout.list_item_feed_milestone_due, v => new FeedItemMilestoneDueViewHolder
                    {
                        TitleView = v.FindViewById<TextView>(Resource.Id.feedTitle),
                        HeadlineView = v.FindViewById<TextView>(Resource.Id.feedHeadline),
                        SubHeadlineView = v.FindViewById<TextView>(Resource.Id.feedSubHeadline),
                        RightIconView = v.FindViewById<ImageView>(Resource.Id.feedMilestoneInfo),
                        LeftIconView = v.FindViewById<ImageView>(Resource.Id.feedImage)
                    }), (MilestoneDuePropertyFeed)item.FeedItem, item.Type == PropertyFeedItemType.MilestoneOverduePropertyFeed, groupPosition, childPosition);
                    break;
                default:
                    // The feed view model builds only the kinds above.
                    throw new NotSupportedException(item.Type.ToString());
            }

            // May be a row GetHolder inflated in place of convertView, so it is the one to return.
            return view;
        }

        private static void BindWelcome(FeedItemWelcomeViewHolder holder, WelcomePropertyFeed feed)
        {
            holder.TitleView.Text = feed.Title;
            holder.DescriptionView.Text = feed.Content;
            holder.ImageView.SetImageResource(Resource.Drawable.ic_feed_welcome);
        }

        private static void BindMessage(FeedItemMessageViewHolder holder, ChatMessageCountPropertyFeed feed)
        {
            // The title is fixed text; the entry supplies only senders, date and unread count.
            holder.TitleView.Text = CalteviaContent.PageTitle.Messages;
            holder.HeadlineView.Text = feed.Users;
            holder.SubHeadlineView.Text = feed.EntryDateString;
            AppHelper.ShowCount(holder.CountView, holder.CountLabel, feed.UnreadMessagesCount);
        }

        private void BindEducation(FeedItemEducationViewHolder holder, EducationPropertyFeed feed, int groupPosition, int childPosition)
        {
            // The entry's content is wrapped into a full page between the prefix and suffix. The
            // asset base URL lets that page reference bundled files by relative path.
            string html = CalteviaContent.PropertyFeed.EducationListItemHtmlPrefix + feed.Content + CalteviaContent.PropertyFeed.EducationListItemHtmlSuffix;
            holder.ContentWebView.LoadDataWithBaseURL("file:///android_asset/", html, "text/html", "utf-8", null);
            holder.ReadMoreView.Text = CalteviaContent.Education.ReadMore;
            // Rebound on every call so a recycled row reports the positions it now shows.
            holder.ReadMoreView.SetOnClickListener(new ViewClickListener(v => listener.FeedEducationReadMoreClick(groupPosition, childPosition)));
        }

        private static void BindMilestoneComplete(FeedItemMilestoneCompleteViewHolder holder, MilestoneCompletePropertyFeed feed)
        {
            holder.TitleView.Text = CalteviaContent.Task.StatusCompleted;
            holder.HeadlineView.Text = feed.Description;
            holder.SubHeadlineView.Text = feed.CompletedDateDisplayString;
            holder.DescriptionView.Text = feed.HelpText;
            holder.ImageView.SetImageResource(Resource.Drawable.ic_task_completed);
        }

        private static void BindStageComplete(FeedItemStageCompleteViewHolder holder, MilestoneStageCompletePropertyFeed feed)
        {
            holder.TitleView.Text = CalteviaContent.PropertyFeed.Congratulation;
            holder.HeadlineView.Text = CalteviaContent.PropertyFeed.CompletedStage + feed.CompletedStageDescription;
            holder.SubHeadlineView.Text = CalteviaContent.PropertyFeed.NewStage + feed.NextStageDescription;
            // Shows progress as a fraction, e.g. 2 completed of 5 stages reads "2/5".
            holder.DescriptionView.Text = $"{feed.CompletedStagesCount}/{feed.TotalStagesCount}";
            // Loaded by FFImageLoading from the string form of the indicator, not from a bundled
            // resource.
            ImageService.Instance.LoadString(feed.MilestoneProgressionIndicator).Into(holder.ImageView);
        }

        private void BindMilestoneDue(FeedItemMilestoneDueViewHolder holder, MilestoneDuePropertyFeed feed, bool isOverdue, int groupPosition, int childPosition)
        {
            holder.TitleView.Text = feed.TitleStatusDescription;
            holder.HeadlineView.Text = feed.Description;
            holder.SubHeadlineView.Text = feed.DueDateDisplayString;
            // Set on every bind so a recycled row never keeps the other kind's icon.
            holder.LeftIconView.SetImageResource(isOverdue ? Resource.Drawable.ic_task_overdue : Resource.Drawable.ic_task_pending);
            // Only the right icon is clickable, and it reports this entry's positions.
            holder.RightIconView.SetOnClickListener(new ViewClickListener(v => listener.FeedMilestoneInfoClick(groupPosition, childPosition)));
        }

        /// <summary>
        /// Reuses the row when it already holds this kind of card, otherwise inflates the layout.
        /// </summary>
        private T GetHolder<T>(ref View view, ViewGroup parent, int layoutId, Func<View, T> create) where T : Java.Lang.Object
        {
            // A null view or one tagged with another holder type falls through to inflation.
            if (view?.Tag is T holder)
            {
                return holder;
            }

            // view is passed by ref so the caller returns this new row rather than the unusable
            // convertView.
            view = LayoutInflater.From(context).Inflate(layoutId, parent, false);
            holder = create(view);
            view.Tag = holder;
            return holder;
        }
    }
}
