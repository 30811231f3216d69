/*
 * Caches the date, message text, time and user text views of one message row.
 */
using System;
using Android.Runtime;
using Android.Widget;

namespace Caltevia.Droid.ViewHolders
{
    public class MessageItemViewHolder : Java.Lang.Object
    {
        public TextView Date { get; set; }
        public TextView Message { get; set; }
        public TextView Time { get; set; }
        public TextView User { get; set; }
    }
}
