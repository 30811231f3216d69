using System;
using System.Net;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Plugin.Connectivity;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace Caltevia.Droid.Helpers
{
    /// <summary>
    /// Small helpers shared by the screens: network check, confirm dialog, keyboard and the error
    /// bar colour.
    /// </summary>
    public static class AppHelper
    {
        public static bool IsNetworkAvailable(Context context)
        {
            return CrossConnectivity.Current.IsConnected;
        }

        /// <summary>
        /// Shows a dialog that only its buttons close; a null positive handler makes its button
        /// just dismiss the dialog, a null negative handler leaves the negative button out.
        /// </summary>
        public static void ShowConfirmDialog(Context context, string title, string message, int positiveResId, int negativeResId,
            EventHandler<DialogClickEventArgs> positive, EventHandler<DialogClickEventArgs> negative)
        {
            var builder = new AlertDialog.Builder(context)
                .SetTitle(title)
                .SetMessage(message)
                .SetPositiveButton(positiveResId, positive)
                .SetCancelable(false);
            if (negative != null)
            {
                builder.SetNegativeButton(negativeResId, negative);
            }
            builder.Show();
        }

        public static void HideKeyboard(Context context)
        {
            var inputMethodManager = (InputMethodManager)context.GetSystemService(Context.InputMethodService);
            var activity = context as Activity;
            inputMethodManager?.HideSoftInputFromWindow(activity?.CurrentFocus?.WindowToken, HideSoftInputFlags.None);
        }

        /// <summary>
        /// A count badge shows only for counts above zero.
        /// </summary>
        public static void ShowCount(View countView, TextView countLabel, int count)
        {
            countLabel.Text = count.ToString();
            countView.Visibility = count > 0 ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// The error bar's background colour resource, following Utility.GetErrorBGColorforStatusCode:
        /// white for OK, light grey when offline, red otherwise.
        /// </summary>
        public static int GetErrorBarBGColor(HttpStatusCode statusCode)
        {
            switch (statusCode)
            {
                case HttpStatusCode.OK:
                    return Resource.Color.white;
                case HttpStatusCode.ServiceUnavailable:
                    return Resource.Color.light_grey;
                default:
                    return Resource.Color.red;
            }
        }
    }
}
