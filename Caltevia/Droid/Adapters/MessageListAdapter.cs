using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using Caltevia.ConsumerApi.Models;
using Caltevia.Droid.ViewHolders;

namespace Caltevia.Droid.Adapters
{
    /// <summary>
    /// Chat messages, oldest first: the user's own messages and the others' use different rows,
    /// and a message starting a new day shows that day's date above it.
    /// </summary>
    public class MessageListAdapter : BaseAdapter<ChatMessages>
    {
        private const int OwnMessageType = 0;
        private const int OtherMessageType = 1;

        private readonly Context context;
        private IList<ChatMessages> items = new List<ChatMessages>();
        private int chatUserId;

        public MessageListAdapter(Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// Writes IsShowDateString into the items themselves: the first message always shows its
        /// date, later ones only when DateString differs from the previous one. Dates A, A, B give
        /// true, false, true.
        /// </summary>
        public void SetItems(IList<ChatMessages> items, int chatUserId)
        {
            this.items = items;
            this.chatUserId = chatUserId;
            for (int i = 0; i < items.Count; i++)
            {
                items[i].IsShowDateString = i == 0 || items[i].DateString != items[i - 1].DateString;
            }

            NotifyDataSetChanged();
        }

        public override ChatMessages this[int position] => items[position];

        public override int Count => items.Count;

        public override long GetItemId(int position) => position;

        /// <summary>
        /// Two view types make the list recycle own and other rows separately; GetItemViewType must
        /// return only 0 or 1.
        /// </summary>
        public override int ViewTypeCount => 2;

        public override int GetItemViewType(int position) => items[position].ChatUserId == chatUserId ? OwnMessageType : OtherMessageType;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            // Both layouts share one holder type, so only the view-type split keeps an own row
            // from being reused for another's message.
            if (!(view?.Tag is MessageItemViewHolder holder))
            {
                int layoutId = GetItemViewType(position) == OwnMessageType ? Resource.Layout.list_item_message_own : Resource.Layout.list_item_message_other;
                view = LayoutInflater.From(context).Inflate(layoutId, parent, false);
                holder = new MessageItemViewHolder
                {
                    Date = view.FindViewById<TextView>(Resource.Id.messageDate),
                    Message = view.FindViewById<TextView>(Resource.Id.messageText),
                    Time = view.FindViewById<TextView>(Resource.Id.messageTime),
                    User = view.FindViewById<TextView>(Resource.Id.messageUser)
                };
                view.Tag = holder;
            }

            ChatMessages item = items[position];
            holder.Date.Text = item.DateString;
            // Anything but true, including null, hides the date.
            holder.Date.Visibility = item.IsShowDateString == true ? ViewStates.Visible : ViewStates.Gone;
            holder.Message.Text = item.MessageContent;
            holder.Time.Text = item.TimeString;
            holder.User.Text = item.ChatUserDisplayName;

            return view;
        }
    }
}
