/*
 * Caches a completed-milestone feed item's title, headline, subheadline, description and image
 * views so each row looks them up once.
 */
using System;
using Android.Runtime;
using Android.Widget;

namespace Caltevia.Droid.ViewHolders
{
    public class FeedItemMilestoneCompleteViewHolder : Java.Lang.Object
    {
        public TextView TitleView { get; set; }
        public TextView HeadlineView { get; set; }
        public TextView SubHeadlineView { get; set; }
        public TextView DescriptionView { get; set; }
        public ImageView ImageView { get; set; }
    }
}
