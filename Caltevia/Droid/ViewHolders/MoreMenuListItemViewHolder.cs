/*
 * Caches the title text and icon views of one row in the more menu.
 */
using System;
using Android.Runtime;
using Android.Widget;
using Java.Lang;

namespace Caltevia.Droid.ViewHolders
{
    public class MoreMenuListItemViewHolder : Java.Lang.Object
    {
        public TextView TitleView { get; set; }
        public ImageView IconView { get; set; }
    }
}
