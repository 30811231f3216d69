using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using Caltevia.ConsumerApi.Models;
using Caltevia.Droid.ViewHolders;

namespace Caltevia.Droid.Adapters
{
    /// <summary>
    /// The members of a chat group, one name a row.
    /// </summary>
    public class MessageGroupInfoListAdapter : BaseAdapter<ChatUser>
    {
        private readonly Context context;
        private IList<ChatUser> items = new List<ChatUser>();

        public MessageGroupInfoListAdapter(Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// Keeps the caller's list, not a copy; later changes show only after another call.
        /// </summary>
        public void SetItems(IList<ChatUser> items)
        {
            this.items = items;
            NotifyDataSetChanged();
        }

        public override ChatUser this[int position] => items[position];

        public override int Count => items.Count;

        /// <summary>
        /// Ids are positions and shift when members move.
        /// </summary>
        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            // Reuses a recycled row only if its tag holds this holder; otherwise inflates one not
            // attached to parent.
            if (!(view?.Tag is MessageGroupInfoItemViewHolder holder))
            {
                view = LayoutInflater.From(context).Inflate(Resource.Layout.list_item_group_user, parent, false);
                holder = new MessageGroupInfoItemViewHolder { User = view.FindViewById<TextView>(Resource.Id.groupUserName) };
                view.Tag = holder;
            }

            holder.User.Text = items[position].UserDisplayName;

            return view;
        }
    }
}
