/*
 * Caches an education feed item's content web view and its read-more link.
 */
using System;
using Android.Runtime;
using Android.Webkit;
using Android.Widget;
using Java.Lang;

namespace Caltevia.Droid.ViewHolders
{
    public class FeedItemEducationViewHolder : Java.Lang.Object
    {
        public WebView ContentWebView { get; set; }
        public TextView ReadMoreView { get; set; }
    }
}
