using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using Caltevia.ConsumerApi.Models;
using Caltevia.Droid.Interfaces;
using Caltevia.Droid.ViewHolders;
using Caltevia.Helpers;

namespace Caltevia.Droid.Adapters
{
    /// <summary>
    /// Guide sections: title, icon, description and a Read More that opens the section's article.
    /// </summary>
    public class EducationListAdapter : BaseAdapter<EducationSection>
    {
        private readonly Context context;
        private readonly IEducationListItemInteraction listener;
        private IList<EducationSection> items = new List<EducationSection>();

        public EducationListAdapter(Context context, IEducationListItemInteraction listener)
        {
            this.context = context;
            this.listener = listener;
        }

        /// <summary>
        /// Keeps the caller's list, not a copy; later changes to it show only after another
        /// NotifyDataSetChanged.
        /// </summary>
        public void SetItems(IList<EducationSection> items)
        {
            this.items = items;
            NotifyDataSetChanged();
        }

        public override EducationSection this[int position] => items[position];

        public override int Count => items.Count;

        /// <summary>
        /// Ids are positions, so they change when sections move.
        /// </summary>
        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            // A recycled row is reused only if its tag holds this holder; otherwise the layout is
            // inflated, sized by parent but not attached to it.
            if (!(view?.Tag is EducationListItemViewHolder holder))
            {
                view = LayoutInflater.From(context).Inflate(Resource.Layout.list_item_education, parent, false);
                holder = new EducationListItemViewHolder
                {
                    TitleView = view.FindViewById<TextView>(Resource.Id.educationTitle),
                    IconView = view.FindViewById<ImageView>(Resource.Id.educationIcon),
                    DescriptionView = view.FindViewById<TextView>(Resource.Id.educationDescription),
                    ReadMoreView = view.FindViewById<TextView>(Resource.Id.educationReadMore)
                };
                view.Tag = holder;
            }

            EducationSection item = items[position];
            holder.TitleView.Text = item.Title;
            holder.IconView.SetImageResource(Resource.Drawable.ic_education);
            holder.DescriptionView.Text = item.Description;
            holder.ReadMoreView.Text = CalteviaContent.Education.ReadMore;
            // The listener is replaced on every bind, so a recycled row reports the position it
            // now shows rather than the one it was built for.
            holder.ReadMoreView.SetOnClickListener(new ViewClickListener(v => listener.ReadMoreClick(position)));

            return view;
        }
    }
}
