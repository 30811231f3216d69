/*
 * Supplies the More menu's rows to a list view. Titles come from string resources and icons from
 * drawable resources, held in two parallel arrays indexed by row position. GetView inflates a row
 * layout only when the recycled view has no holder of the right type, then sets that row's title
 * and icon from the two arrays.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Caltevia.Droid.ViewHolders;

namespace Caltevia.Droid.Adapters
{
    /// <summary>
    /// The More menu's five rows, in the order MoreMenuDialogFragment.MoreMenuItemAction expects:
    /// property list, guide, change password, change email, sign out.
    /// </summary>
    public class MoreMenuListAdapter : BaseAdapter<string>
    {
        /// <summary>
        /// Count is this array's length, so IconIds must have the same length and order; if IconIds
        /// were shorter, GetView would throw IndexOutOfRangeException for the last rows.
        /// </summary>
        private static readonly int[] TitleIds =
        {
            Resource.String.more_property_list, Resource.String.more_guide, Resource.String.more_change_password,
            Resource.String.more_change_email, Resource.String.more_sign_out
        };

        private static readonly int[] IconIds =
        {
            Resource.Drawable.ic_property, Resource.Drawable.ic_education, Resource.Drawable.ic_more_password,
            Resource.Drawable.ic_more_email, Resource.Drawable.ic_more_sign_out
        };

        private readonly Context context;

        public MoreMenuListAdapter(Context context)
        {
            this.context = context;
        }

        public override string this[int position] => context.GetString(TitleIds[position]);

        public override int Count => TitleIds.Length;

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            // A row keeps its holder in Tag, so the id lookups run once per inflated view. A null
            // convertView or a Tag of another type falls through to inflation.
            if (!(view?.Tag is MoreMenuListItemViewHolder holder))
            {
                view = LayoutInflater.From(context).Inflate(Resource.Layout.list_item_more_menu, parent, false);
                holder = new MoreMenuListItemViewHolder
                {
                    TitleView = view.FindViewById<TextView>(Resource.Id.moreMenuTitle),
                    IconView = view.FindViewById<ImageView>(Resource.Id.moreMenuIcon)
                };
                view.Tag = holder;
            }

            holder.TitleView.Text = this[position];
            holder.IconView.SetImageResource(IconIds[position]);

            return view;
        }
    }
}
