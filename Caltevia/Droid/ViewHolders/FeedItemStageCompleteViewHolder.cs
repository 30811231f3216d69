/*
 * Caches a completed-stage feed item's text views and its image, an FFImageLoading ImageViewAsync
 * so the picture can load asynchronously.
 */
using System;
using Android.Runtime;
using Android.Widget;
using FFImageLoading.Views;

namespace Caltevia.Droid.ViewHolders
{
    public class FeedItemStageCompleteViewHolder : Java.Lang.Object
    {
        public TextView TitleView { get; set; }
        public TextView HeadlineView { get; set; }
        public TextView SubHeadlineView { get; set; }
        public TextView DescriptionView { get; set; }
        public ImageViewAsync ImageView { get; set; }
    }
}
