/*
 * Caches views for an expandable task list. Each child task row has a headline, a subheadline and
 * two side images, each group row has a title and a right image, and the footer has a show-all
 * label.
 */
using Android.Runtime;
using Android.Widget;

namespace Caltevia.Droid.ViewHolders
{
    public class TaskChildItemViewHolder : Java.Lang.Object
    {
        public TextView HeadlineView { get; set; }
        public TextView SubHeadlineView { get; set; }
        public ImageView LeftImageView { get; set; }
        public ImageView RightImageView { get; set; }
    }

    // Group Task
    public class TaskGroupItemViewHolder : Java.Lang.Object
    {
        public TextView TitleView { get; set; }
        public ImageView RightImageView { get; set; }
    }

    // Child Footer
    public class TaskChildFooterViewHolder : Java.Lang.Object
    {
        public TextView ShowAllView { get; set; }
    }
}
