/*
 * Caches a message group row's title, sender and subtitle text, plus the layout and label that
 * show its count.
 */
using System;
using Android.Runtime;
using Android.Widget;

namespace Caltevia.Droid.ViewHolders
{
    public class MessageGroupItemViewHolder : Java.Lang.Object
    {
        public TextView Title { get; set; }
        public TextView MessageSentBy { get; set; }
        public TextView SubTitle { get; set; }
        public RelativeLayout CountView { get; set; }
        public TextView CountLabel { get; set; }
    }
}
