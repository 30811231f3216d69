/*
 * Caches the title, description and image views of the welcome item in the feed.
 */
using System;
using Android.Runtime;
using Android.Widget;
using Java.Lang;

namespace Caltevia.Droid.ViewHolders
{
    public class FeedItemWelcomeViewHolder : Java.Lang.Object
    {
        public TextView TitleView { get; set; }
        public TextView DescriptionView { get; set; }
        public ImageView ImageView { get; set; }
    }
}
