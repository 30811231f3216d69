// Stand-ins for the third-party bindings the app uses: Firebase Cloud Messaging
// (Firebase.Messaging), Google Play services (Android.Gms.Common), FFImageLoading,
// SwipyRefreshLayout and Plugin.CurrentActivity; also Android.Media and Android.Util from the
// platform.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.StandIn;
using Android.Views;

namespace Firebase.Messaging
{
    /// <summary>
    /// The app's messaging service base: the device issues the token on its first start and
    /// delivers the console's push messages.
    /// </summary>
    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnNewToken(string p0)
        {
        }

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification notification;

        internal RemoteMessage(IDictionary<string, string> data, Notification notification)
        {
            Data = data;
            this.notification = notification;
        }

        public IDictionary<string, string> Data { get; }

        public Notification GetNotification()
        {
            return notification;
        }

        public class Notification : Java.Lang.Object
        {
            internal Notification(string title, string body)
            {
                Title = title;
                Body = body;
            }

            public string Title { get; }

            public string Body { get; }
        }
    }
}

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
    }

    /// <summary>
    /// Play services are always there.
    /// </summary>
    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context)
        {
            return ConnectionResult.Success;
        }
    }
}

namespace FFImageLoading
{
    /// <summary>
    /// FFImageLoading's ImageService: an image loaded from a string is kept on the view as text.
    /// </summary>
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        public Work.TaskParameter LoadString(string data)
        {
            return new Work.TaskParameter(data);
        }
    }
}

namespace FFImageLoading.Work
{
    public interface IScheduledWork
    {
    }

    public class TaskParameter
    {
        readonly string source;

        internal TaskParameter(string source)
        {
            this.source = source;
        }

        public IScheduledWork Into(FFImageLoading.Views.ImageViewAsync imageView)
        {
            imageView.Image = null;
            imageView.Source = source;
            return null;
        }
    }
}

namespace FFImageLoading.Views
{
    public class ImageViewAsync : Android.Widget.ImageView
    {
        public ImageViewAsync(Context context) : base(context)
        {
        }
    }
}

namespace Com.Orangegangsters.Github.Swipyrefreshlayout.Library
{
    public enum SwipyRefreshLayoutDirection
    {
        Top = 0
    }

    /// <summary>
    /// SwipyRefreshLayout: a pull from the device (from the top) sets Refreshing and raises Refresh.
    /// </summary>
    public class SwipyRefreshLayout : ViewGroup, IPullToRefresh
    {
        public SwipyRefreshLayout(Context context) : base(context)
        {
        }

        public bool Refreshing { get; set; }

        public event EventHandler<RefreshEventArgs> Refresh;

        public void SetColorSchemeColors(params int[] colors)
        {
        }

        void IPullToRefresh.Pull()
        {
            Refreshing = true;
            Refresh?.Invoke(this, new RefreshEventArgs(SwipyRefreshLayoutDirection.Top));
        }

        public class RefreshEventArgs : EventArgs
        {
            public RefreshEventArgs(SwipyRefreshLayoutDirection direction)
            {
                Direction = direction;
            }

            public SwipyRefreshLayoutDirection Direction { get; }
        }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Android.App.Activity Activity { get; set; }
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivity();

        class CurrentActivity : ICurrentActivity
        {
            public Android.App.Activity Activity { get; set; }
        }
    }
}

namespace Android.Media
{
    public enum RingtoneType
    {
        Notification = 2
    }

    public class RingtoneManager : Java.Lang.Object
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type)
        {
            return Android.Net.Uri.Parse("content://settings/system/notification_sound");
        }
    }
}

namespace Android.Util
{
    /// <summary>
    /// android.util.Log, written to standard error.
    /// </summary>
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            Console.Error.WriteLine(tag + ": " + msg);
            return 0;
        }
    }
}
