/*
 * Adapts an Action<View> to Android's View.IOnClickListener so a delegate can serve as a click
 * listener; if the action is null, clicks do nothing.
 */
using System;
using Android.Views;
using Java.Lang;

namespace Caltevia.Droid.Interfaces
{
    public class ViewClickListener : Java.Lang.Object, View.IOnClickListener
    {
        private readonly Action<View> handleClick;

        public ViewClickListener(Action<View> handleClick)
        {
            this.handleClick = handleClick;
        }

        public void OnClick(View v)
        {
            handleClick?.Invoke(v);
        }
    }
}
