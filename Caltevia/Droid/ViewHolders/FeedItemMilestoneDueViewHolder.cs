/*
 * Caches a due-milestone feed item's title, headline and subheadline text views along with the
 * icons on its left and right.
 */
using System;
using Android.Runtime;
using Android.Widget;

namespace Caltevia.Droid.ViewHolders
{
    public class FeedItemMilestoneDueViewHolder : Java.Lang.Object
    {
        public TextView TitleView { get; set; }
        public TextView HeadlineView { get; set; }
        public TextView SubHeadlineView { get; set; }
        public ImageView RightIconView { get; set; }
        public ImageView LeftIconView { get; set; }
    }
}
