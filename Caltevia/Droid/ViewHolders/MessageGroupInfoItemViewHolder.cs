/*
 * Caches the single text view showing a user in the group-info list.
 */
using System;
using Android.Runtime;
using Android.Widget;

namespace Caltevia.Droid.ViewHolders
{
    public class MessageGroupInfoItemViewHolder : Java.Lang.Object
    {
        public TextView User { get; set; }
    }
}
