/*
 * Caches the views of one property row. These are the main area with icon, name, status and
 * address, plus message, task and feed parts that each carry a count badge and label.
 */
using Android.OS;
using Android.Runtime;
using Android.Widget;
using FFImageLoading.Views;

namespace Caltevia.Droid.ViewHolders
{
    public class PropertyListItemViewHolder : Java.Lang.Object
    {
        public RelativeLayout MainContentView { get; set; }
        public ImageViewAsync Icon { get; set; }
        public TextView Name { get; set; }
        public TextView Status { get; set; }
        public TextView Address { get; set; }

        /// <summary>
        /// The message and task parts each group a content layout, a count badge layout and a
        /// label. The feed part has only the badge and its label.
        /// </summary>
        public RelativeLayout MessageContentView { get; set; }
        public RelativeLayout MessageCountView { get; set; }
        public TextView MessageCountLabel { get; set; }
        public TextView MessageLabel { get; set; }

        public RelativeLayout TaskContentView { get; set; }
        public RelativeLayout TaskCountView { get; set; }
        public TextView TaskCountLabel { get; set; }
        public TextView TaskLabel { get; set; }

        public RelativeLayout FeedCountView { get; set; }
        public TextView FeedCountLabel { get; set; }
    }
}
