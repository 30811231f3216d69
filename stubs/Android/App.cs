// Stand-in for the Android platform (Xamarin.Android): Android.App, the application, activities,
// services, their manifest attributes, dialogs and notifications.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Theme { get; set; }

        public bool MainLauncher { get; set; }

        public LaunchMode LaunchMode { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }

        public string[] Categories { get; set; }

        public string DataScheme { get; set; }

        public string DataHost { get; set; }
    }

    /// <summary>
    /// android.app.Application: created once by the device, which tells its lifecycle callbacks
    /// about every activity.
    /// </summary>
    public class Application : ContextWrapper
    {
        readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks>();

        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            callbacks.Add(callback);
        }

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            callbacks.Remove(callback);
        }

        internal void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            callbacks.ToList().ForEach(call);
        }

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);

            void OnActivityDestroyed(Activity activity);

            void OnActivityPaused(Activity activity);

            void OnActivityResumed(Activity activity);

            void OnActivitySaveInstanceState(Activity activity, Bundle outState);

            void OnActivityStarted(Activity activity);

            void OnActivityStopped(Activity activity);
        }
    }

    /// <summary>
    /// android.app.Activity: a screen whose content view sits in a frame (Decor); the device runs
    /// its lifecycle.
    /// </summary>
    public class Activity : ContextThemeWrapper
    {
        public Activity()
        {
            Decor = new FrameLayout(this);
        }

        internal FrameLayout Decor { get; }

        /// <summary>
        /// The last snackbar shown on this screen.
        /// </summary>
        internal string Snackbar { get; set; }

        public Intent Intent { get; set; }

        public bool IsFinishing { get; internal set; }

        public Application Application => AndroidDevice.Current.Application;

        public virtual LayoutInflater LayoutInflater => LayoutInflater.From(this);

        public ScreenOrientation RequestedOrientation { get; set; }

        public bool IsTaskRoot => AndroidDevice.Current.Activities.FirstOrDefault(a => !a.IsFinishing) == this;

        public View CurrentFocus { get; internal set; }

        public virtual void SetContentView(int layoutResID)
        {
            Decor.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, Decor, true);
        }

        public virtual void SetContentView(View view)
        {
            Decor.RemoveAllViews();
            Decor.AddView(view);
        }

        public View FindViewById(int id)
        {
            return Decor.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        public virtual void Finish()
        {
            AndroidDevice.Current.Finish(this);
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        /// <summary>
        /// In this stub the call does nothing, whereas Android rebuilds the options menu, calling
        /// the activity's menu callbacks again.
        /// </summary>
        public virtual void InvalidateOptionsMenu()
        {
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            Application?.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnStart()
        {
            Application?.Dispatch(c => c.OnActivityStarted(this));
        }

        protected virtual void OnResume()
        {
            Application?.Dispatch(c => c.OnActivityResumed(this));
        }

        protected virtual void OnPause()
        {
            Application?.Dispatch(c => c.OnActivityPaused(this));
        }

        protected virtual void OnStop()
        {
            Application?.Dispatch(c => c.OnActivityStopped(this));
        }

        protected virtual void OnDestroy()
        {
            Application?.Dispatch(c => c.OnActivityDestroyed(this));
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        /// <summary>
        /// This stub always passes a null saved state, unlike Android, which passes the saved
        /// bundle when it recreates an activity, so restore paths never run here.
        /// </summary>
        internal void PerformCreate() => OnCreate(null);

        internal void PerformRestart() => OnRestart();

        internal void PerformStart() => OnStart();

        internal void PerformResume() => OnResume();

        internal void PerformPause() => OnPause();

        internal void PerformStop() => OnStop();

        internal void PerformDestroy() => OnDestroy();

        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
    }

    /// <summary>
    /// android.app.Service: created by the device; only its creation is run.
    /// </summary>
    public class Service : ContextWrapper
    {
        public virtual void OnCreate()
        {
        }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public enum DialogFragmentStyle
    {
        Normal = 0,
        NoTitle = 1
    }

    /// <summary>
    /// android.app.Dialog: its content sits in a frame (Decor); dialogs on screen are on the
    /// device's list. The show listener is told from the looper on the first show; a hidden dialog
    /// shows again without it, and can still be dismissed.
    /// </summary>
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        IDialogInterfaceOnShowListener showListener;
        bool shown;

        public Dialog(Context context) : this(context, 0)
        {
        }

        public Dialog(Context context, int themeResId)
        {
            Context = context;
            Decor = new FrameLayout(context);
        }

        internal FrameLayout Decor { get; }

        internal bool Cancelable { get; private set; } = true;

        public Context Context { get; }

        public bool IsShowing { get; private set; }

        public event EventHandler DismissEvent;

        public void SetContentView(View view)
        {
            Decor.RemoveAllViews();
            Decor.AddView(view);
        }

        public View FindViewById(int id)
        {
            return Decor.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        public void SetOnShowListener(IDialogInterfaceOnShowListener listener)
        {
            showListener = listener;
        }

        public void SetCancelable(bool flag)
        {
            Cancelable = flag;
        }

        public virtual void Show()
        {
            if (IsShowing)
            {
                return;
            }
            IsShowing = true;
            AndroidDevice.Current.Dialogs.Add(this);
            if (!shown)
            {
                shown = true;
                AndroidDevice.Current.Looper.Post(() => showListener?.OnShow(this));
            }
        }

        public void Hide()
        {
            IsShowing = false;
            AndroidDevice.Current.Dialogs.Remove(this);
        }

        public virtual void Dismiss()
        {
            if (!shown)
            {
                return;
            }
            shown = false;
            Hide();
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        public void Cancel()
        {
            Dismiss();
        }
    }

    /// <summary>
    /// android.app.AlertDialog: title, message and buttons (which: -1 positive, -2 negative,
    /// -3 neutral); a pressed button calls its handler with the dialog as sender, then dismisses.
    /// </summary>
    public class AlertDialog : Dialog
    {
        public AlertDialog(Context context) : base(context)
        {
        }

        internal string Title { get; set; }

        internal string Message { get; set; }

        internal List<(int Which, string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons { get; } = new List<(int, string, EventHandler<DialogClickEventArgs>)>();

        internal void Press(int which)
        {
            var button = Buttons.First(b => b.Which == which);
            button.Handler?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
        }
    }

    public enum NotificationImportance
    {
        Default = 3,
        Max = 5
    }

    public enum NotificationPriority
    {
        Default = 0,
        Max = 2
    }

    /// <summary>
    /// android.app.Notification as built by NotificationCompat.Builder.
    /// </summary>
    public class Notification : Java.Lang.Object
    {
        internal string ChannelId { get; set; }

        internal string Title { get; set; }

        internal string Text { get; set; }

        internal bool AutoCancel { get; set; }

        internal int Number { get; set; }

        internal PendingIntent ContentIntent { get; set; }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// The importance argument is ignored in this stub, while Android stores it on the channel
        /// and uses it to decide how its notifications alert.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }

        public string Name { get; }

        public string Description { get; set; }
    }

    /// <summary>
    /// android.app.NotificationManager: posts to the device's notification shade.
    /// </summary>
    public class NotificationManager : Java.Lang.Object
    {
        public static NotificationManager FromContext(Context context)
        {
            return (NotificationManager)context.GetSystemService(Context.NotificationService);
        }

        public void Notify(int id, Notification notification)
        {
            AndroidDevice.Current.Notify(id, notification);
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            // This stub replaces an existing channel with the same id. Android keeps the existing
            // channel and updates only a few fields, such as its name and description.
            AndroidDevice.Current.Channels.RemoveAll(c => c.Id == channel.Id);
            AndroidDevice.Current.Channels.Add(channel);
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x8000000,
        OneShot = 0x40000000
    }

    /// <summary>
    /// android.app.PendingIntent for an activity: sending it starts the intent in a new task.
    /// </summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        readonly Intent intent;

        PendingIntent(Intent intent)
        {
            this.intent = intent;
        }

        /// <summary>
        /// This stub ignores requestCode and flags and returns a new object each time. Android may
        /// return an existing matching PendingIntent, and with UpdateCurrent it replaces that
        /// intent's extras.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(intent);
        }

        public void Send()
        {
            intent.AddFlags(ActivityFlags.NewTask);
            AndroidDevice.Current.StartActivity(intent);
        }
    }
}
