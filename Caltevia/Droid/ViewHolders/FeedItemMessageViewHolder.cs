/*
 * Caches a message feed item's views: its content container, title and two headline lines, plus
 * the count badge layout and its label.
 */
using System;
using Android.Runtime;
using Android.Widget;

namespace Caltevia.Droid.ViewHolders
{
    public class FeedItemMessageViewHolder : Java.Lang.Object
    {
        public LinearLayout ContentView { get; set; }
        public TextView TitleView { get; set; }
        public TextView HeadlineView { get; set; }
        public TextView SubHeadlineView { get; set; }
        public RelativeLayout CountView { get; set; }
        public TextView CountLabel { get; set; }
    }
}
