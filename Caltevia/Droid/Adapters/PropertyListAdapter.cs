/*
 * Binds a list of ConsumerProperty values to property rows and sends three tap targets per row to
 * an IPropertyListItemInteraction by position. SetItems replaces the whole list and asks the list
 * view to redraw. GetView reuses the row's cached holder and fills its text, icon and count badges
 * from the item at that position. It also attaches new click listeners on every bind, so each
 * handler reports the row's current position.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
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
    /// Property list rows: name, status, address, progress icon and the unread message, pending
    /// task and unread feed counts; the row, its messages and its tasks are separate taps.
    /// </summary>
    public class PropertyListAdapter : BaseAdapter<ConsumerProperty>
    {
        private readonly Context context;
        private readonly IPropertyListItemInteraction listener;
        /// <summary>
        /// Starts empty, so Count is 0 before SetItems is called. SetItems keeps the caller's list
        /// reference rather than a copy, and passing null would make Count throw.
        /// </summary>
        private IList<ConsumerProperty> items = new List<ConsumerProperty>();

        public PropertyListAdapter(Context context, IPropertyListItemInteraction listener)
        {
            this.context = context;
            this.listener = listener;
        }

        public void SetItems(IList<ConsumerProperty> items)
        {
            this.items = items;
            // Without this call the list view keeps its old row count and rows until something
            // else makes it redraw.
            NotifyDataSetChanged();
        }

        public override ConsumerProperty this[int position] => items[position];

        public override int Count => items.Count;

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            if (!(view?.Tag is PropertyListItemViewHolder holder))
            {
                view = LayoutInflater.From(context).Inflate(Resource.Layout.list_item_property, parent, false);
                holder = new PropertyListItemViewHolder
                {
                    MainContentView = view.FindViewById<RelativeLayout>(Resource.Id.propertyContent),
                    Icon = view.FindViewById<ImageViewAsync>(Resource.Id.propertyIcon),
                    Name = view.FindViewById<TextView>(Resource.Id.propertyName),
                    Status = view.FindViewById<TextView>(Resource.Id.propertyStatus),
                    Address = view.FindViewById<TextView>(Resource.Id.propertyAddress),
                    MessageContentView = view.FindViewById<RelativeLayout>(Resource.Id.messageContent),
                    MessageCountView = view.FindViewById<RelativeLayout>(Resource.Id.messageCountView),
                    MessageCountLabel = view.FindViewById<TextView>(Resource.Id.messageCount),
                    MessageLabel = view.FindViewById<TextView>(Resource.Id.messageLabel),
                    TaskContentView = view.FindViewById<RelativeLayout>(Resource.Id.taskContent),
                    TaskCountView = view.FindViewById<RelativeLayout>(Resource.Id.taskCountView),
                    TaskCountLabel = view.FindViewById<TextView>(Resource.Id.taskCount),
                    TaskLabel = view.FindViewById<TextView>(Resource.Id.taskLabel),
                    FeedCountView = view.FindViewById<RelativeLayout>(Resource.Id.feedCountView),
                    FeedCountLabel = view.FindViewById<TextView>(Resource.Id.feedCount)
                };
                view.Tag = holder;
            }

            ConsumerProperty item = items[position];
            holder.Name.Text = item.BrandName;
            holder.Status.Text = item.ProjectStatusDescription;
            holder.Address.Text = item.FormattedAddress;
            // An empty or whitespace Svg falls back to the built-in property icon. Setting the
            // icon in both branches replaces any image left from the item the recycled row showed
            // before.
            if (string.IsNullOrWhiteSpace(item.Svg))
            {
                holder.Icon.SetImageResource(Resource.Drawable.ic_property);
            }
            else
            {
                // The Svg text itself is the image source handed to the image loader, which fills
                // the async image view.
                ImageService.Instance.LoadString(item.Svg).Into(holder.Icon);
            }

            holder.MessageLabel.Text = CalteviaContent.Property.Messages;
            // ShowCount writes the number and shows the badge only above zero: 3 unread shows a
            // visible "3", while 0 hides the badge.
            AppHelper.ShowCount(holder.MessageCountView, holder.MessageCountLabel, item.UnreadMessageCount);
            holder.TaskLabel.Text = CalteviaContent.Property.Tasks;
            AppHelper.ShowCount(holder.TaskCountView, holder.TaskCountLabel, item.PendingTaskCount);
            // The feed count has only a badge, with no label and no tap target of its own in this
            // row.
            AppHelper.ShowCount(holder.FeedCountView, holder.FeedCountLabel, item.UnreadFeedCount);

            // Listeners are replaced on every bind so a recycled row reports the position it now
            // shows, not the one it was created for. Each lambda captures the position of this
            // call.
            holder.MainContentView.SetOnClickListener(new ViewClickListener(v => listener.PropertyViewClick(position)));
            holder.MessageContentView.SetOnClickListener(new ViewClickListener(v => listener.MessageViewClick(position)));
            holder.TaskContentView.SetOnClickListener(new ViewClickListener(v => listener.TaskViewClick(position)));

            return view;
        }
    }
}
