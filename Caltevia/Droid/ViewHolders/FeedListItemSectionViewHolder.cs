/*
 * Caches the date label of one feed list section header.
 */
using Android.Runtime;
using Android.Widget;
using Java.Lang;

namespace Caltevia.Droid.ViewHolders
{
    public class FeedListItemSectionViewHolder : Java.Lang.Object
    {
        public TextView DateView { get; set; }
    }
}
