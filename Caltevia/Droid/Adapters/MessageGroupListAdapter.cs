using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using Caltevia.ConsumerApi.Models;
using Caltevia.Droid.Helpers;
using Caltevia.Droid.ViewHolders;

namespace Caltevia.Droid.Adapters
{
    /// <summary>
    /// Chat group rows: name, last message and its sender, and the unread count.
    /// </summary>
    public class MessageGroupListAdapter : BaseAdapter<ChatGroup>
    {
        private readonly Context context;
        private IList<ChatGroup> items = new List<ChatGroup>();

        public MessageGroupListAdapter(Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// Keeps the caller's list, not a copy; later changes show only after another call.
        /// </summary>
        public void SetItems(IList<ChatGroup> items)
        {
            this.items = items;
            NotifyDataSetChanged();
        }

        public override ChatGroup this[int position] => items[position];

        public override int Count => items.Count;

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            // Reuses a recycled row only if its tag holds this holder; otherwise inflates the
            // layout.
            if (!(view?.Tag is MessageGroupItemViewHolder holder))
            {
                view = LayoutInflater.From(context).Inflate(Resource.Layout.list_item_message_group, parent, false);
                holder = new MessageGroupItemViewHolder
                {
                    Title = view.FindViewById<TextView>(Resource.Id.groupTitle),
                    MessageSentBy = view.FindViewById<TextView>(Resource.Id.groupLastSender),
                    SubTitle = view.FindViewById<TextView>(Resource.Id.groupLastMessage),
                    CountView = view.FindViewById<RelativeLayout>(Resource.Id.groupCountView),
                    CountLabel = view.FindViewById<TextView>(Resource.Id.groupCount)
                };
                view.Tag = holder;
            }

            // The title below reads the current property only when GroupName is null, empty or
            // whitespace, so every unnamed group shows the same address.
            ChatGroup item = items[position];
            // Groups without a name go by the property's address, as the chat screen's title does.
            holder.Title.Text = !string.IsNullOrWhiteSpace(item.GroupName) ? item.GroupName : Settings.GetCurrentProperty().FormattedAddress;
            holder.MessageSentBy.Text = item.LastMessageSentBy;
            holder.SubTitle.Text = item.LastMessage;
            // Called on every bind, so the count shown is always this group's.
            AppHelper.ShowCount(holder.CountView, holder.CountLabel, item.UnreadMessages);

            return view;
        }
    }
}
