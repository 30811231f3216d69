/*
 * Caches one education row's title, icon, description and read-more views; as a Java.Lang.Object
 * it can be kept in a view Tag.
 */
using System;
using Android.Runtime;
using Android.Widget;

namespace Caltevia.Droid.ViewHolders
{
    public class EducationListItemViewHolder : Java.Lang.Object
    {
        public TextView TitleView { get; set; }
        public ImageView IconView { get; set; }
        public TextView DescriptionView { get; set; }
        public TextView ReadMoreView { get; set; }
    }
}
