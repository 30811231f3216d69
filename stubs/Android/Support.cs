// Stand-in for the Android Support Library bindings (Xamarin.Android.Support.v4, v7 AppCompat and
// Design): fragments and their back stack, AppCompat activities with their toolbar action bar,
// alert dialogs, NotificationCompat, LocalBroadcastManager, SwipeRefreshLayout, bottom navigation,
// bottom sheets and snackbars.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.App
{
    /// <summary>
    /// A support fragment; its FragmentManager moves it through its lifecycle with the host
    /// activity (state 0 none, 1 created, 2 view created, 3 started, 4 resumed).
    /// </summary>
    public class Fragment : Java.Lang.Object
    {
        internal int State { get; set; }

        internal int ContainerId { get; set; }

        public Bundle Arguments { get; set; }

        public FragmentActivity Activity { get; internal set; }

        public Context Context => Activity;

        public FragmentManager FragmentManager { get; internal set; }

        public View View { get; internal set; }

        public string Tag { get; internal set; }

        public bool IsAdded => Activity != null && FragmentManager?.Added.Contains(this) == true;

        public Android.Content.Res.Resources Resources => (Activity ?? throw new InvalidOperationException("Fragment " + this + " not attached to a context.")).Resources;

        public LayoutInflater LayoutInflater => LayoutInflater.From(Activity);

        public string GetString(int resId)
        {
            return Resources.GetString(resId);
        }

        public void StartActivity(Intent intent)
        {
            (Activity ?? throw new InvalidOperationException("Fragment " + this + " not attached to Activity")).StartActivity(intent);
        }

        public virtual void OnAttach(Context context)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnActivityCreated(Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnDetach()
        {
        }
    }

    /// <summary>
    /// A support FragmentManager: transactions and pops are queued and run from the looper (or at
    /// the host's start), fragments follow the host's state, and the back stack keeps the fragments
    /// a transaction replaced.
    /// </summary>
    public class FragmentManager : Java.Lang.Object
    {
        public const int PopBackStackInclusive = 1;

        readonly FragmentActivity host;
        readonly List<Action> pending = new List<Action>();
        readonly List<FragmentTransaction> backStack = new List<FragmentTransaction>();
        readonly List<IOnBackStackChangedListener> listeners = new List<IOnBackStackChangedListener>();
        int hostState;

        internal FragmentManager(FragmentActivity host)
        {
            this.host = host;
        }

        internal List<Fragment> Added { get; } = new List<Fragment>();

        public int BackStackEntryCount => backStack.Count;

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(this);
        }

        public Fragment FindFragmentById(int id)
        {
            return Added.LastOrDefault(f => f.ContainerId == id);
        }

        public Fragment FindFragmentByTag(string tag)
        {
            return Added.LastOrDefault(f => f.Tag == tag);
        }

        public void AddOnBackStackChangedListener(IOnBackStackChangedListener listener)
        {
            listeners.Add(listener);
        }

        public void PopBackStack()
        {
            Enqueue(() => Pop(null, 0));
        }

        public void PopBackStack(string name, int flags)
        {
            Enqueue(() => Pop(name, flags));
        }

        public bool PopBackStackImmediate()
        {
            ExecutePendingTransactions();
            return Pop(null, 0);
        }

        public bool ExecutePendingTransactions()
        {
            bool any = pending.Count > 0;
            while (pending.Count > 0)
            {
                var next = pending[0];
                pending.RemoveAt(0);
                next();
            }
            return any;
        }

        internal void Enqueue(Action action)
        {
            pending.Add(action);
            AndroidDevice.Current.Looper.Post(() => ExecutePendingTransactions());
        }

        internal void Execute(FragmentTransaction transaction)
        {
            if (host.IsFinishing && hostState == 0)
            {
                return;
            }
            foreach (var op in transaction.Ops)
            {
                if (op.Command == "replace")
                {
                    foreach (var old in Added.Where(f => f.ContainerId == op.ContainerId && f != op.Fragment).ToList())
                    {
                        Added.Remove(old);
                        transaction.Removed.Add(old);
                    }
                }
                if (op.Command == "remove")
                {
                    Added.Remove(op.Fragment);
                    transaction.Removed.Add(op.Fragment);
                }
                else
                {
                    op.Fragment.ContainerId = op.ContainerId;
                    op.Fragment.Tag = op.Tag ?? op.Fragment.Tag;
                    op.Fragment.FragmentManager = this;
                    Added.Add(op.Fragment);
                    transaction.AddedFragments.Add(op.Fragment);
                }
            }
            transaction.Removed.ForEach(f => MoveToState(f, transaction.AddedToBackStack ? 1 : 0));
            transaction.AddedFragments.ForEach(f => MoveToState(f, hostState));
            if (transaction.AddedToBackStack)
            {
                backStack.Add(transaction);
                listeners.ToList().ForEach(l => l.OnBackStackChanged());
            }
        }

        bool Pop(string name, int flags)
        {
            bool inclusive = (flags & PopBackStackInclusive) != 0;
            int index = name == null ? (inclusive ? 0 : backStack.Count - 1) : backStack.FindLastIndex(t => t.Name == name) + (inclusive ? 0 : 1);
            if (backStack.Count == 0 || index < 0 || index >= backStack.Count || (name != null && backStack.FindLastIndex(t => t.Name == name) < 0))
            {
                return false;
            }
            for (int i = backStack.Count - 1; i >= index; i--)
            {
                var transaction = backStack[i];
                backStack.RemoveAt(i);
                foreach (var fragment in transaction.AddedFragments)
                {
                    Added.Remove(fragment);
                    MoveToState(fragment, 0);
                }
                foreach (var fragment in transaction.Removed)
                {
                    Added.Add(fragment);
                    MoveToState(fragment, hostState);
                }
            }
            listeners.ToList().ForEach(l => l.OnBackStackChanged());
            return true;
        }

        internal void DispatchState(int state)
        {
            hostState = state;
            Added.ToList().ForEach(f => MoveToState(f, state));
            if (state == 0)
            {
                Added.Clear();
            }
        }

        void MoveToState(Fragment f, int target)
        {
            if (f.State == 0 && target >= 1)
            {
                f.Activity = host;
                f.FragmentManager = this;
                f.OnAttach(host);
                f.OnCreate(null);
                f.State = 1;
            }
            if (f.State == 1 && target >= 2)
            {
                ViewGroup container = null;
                if (f.ContainerId != 0)
                {
                    container = host.FindViewById(f.ContainerId) as ViewGroup
                        ?? throw new ArgumentException("No view found for id 0x" + f.ContainerId.ToString("x") + " for fragment " + f.GetType().Name);
                }
                (f as DialogFragment)?.CreateDialog();
                f.View = f.OnCreateView(LayoutInflater.From(host), container, null);
                if (f.View != null)
                {
                    container?.AddView(f.View);
                    f.OnViewCreated(f.View, null);
                }
                (f as DialogFragment)?.AttachView();
                f.OnActivityCreated(null);
                f.State = 2;
            }
            if (f.State == 2 && target >= 3)
            {
                f.State = 3;
                f.OnStart();
            }
            if (f.State == 3 && target >= 4)
            {
                f.State = 4;
                f.OnResume();
            }
            if (f.State == 4 && target < 4)
            {
                f.State = 3;
                f.OnPause();
            }
            if (f.State == 3 && target < 3)
            {
                f.State = 2;
                f.OnStop();
            }
            if (f.State == 2 && target < 2)
            {
                f.State = 1;
                f.OnDestroyView();
                (f.View?.Parent as ViewGroup)?.RemoveView(f.View);
                f.View = null;
            }
            if (f.State == 1 && target < 1)
            {
                f.State = 0;
                f.OnDestroy();
                f.OnDetach();
                f.Activity = null;
            }
        }

        public interface IOnBackStackChangedListener
        {
            void OnBackStackChanged();
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        internal List<(string Command, int ContainerId, Fragment Fragment, string Tag)> Ops { get; } = new List<(string, int, Fragment, string)>();

        internal List<Fragment> AddedFragments { get; } = new List<Fragment>();

        internal List<Fragment> Removed { get; } = new List<Fragment>();

        internal bool AddedToBackStack { get; private set; }

        internal string Name { get; private set; }

        FragmentTransaction Op(string command, int containerId, Fragment fragment, string tag)
        {
            Ops.Add((command, containerId, fragment, tag));
            return this;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Op("add", containerViewId, fragment, null);

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => Op("add", containerViewId, fragment, tag);

        public FragmentTransaction Add(Fragment fragment, string tag) => Op("add", 0, fragment, tag);

        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Op("replace", containerViewId, fragment, null);

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => Op("replace", containerViewId, fragment, tag);

        public FragmentTransaction Remove(Fragment fragment) => Op("remove", fragment.ContainerId, fragment, null);

        public FragmentTransaction AddToBackStack(string name)
        {
            AddedToBackStack = true;
            Name = name;
            return this;
        }

        public int Commit()
        {
            manager.Enqueue(() => manager.Execute(this));
            // Commit always returns 0 here and never checks state, unlike the support library,
            // which returns the back stack entry id when AddToBackStack was called and a negative
            // number otherwise, and throws IllegalStateException after the activity's state has
            // been saved.
            return 0;
        }

        public int CommitAllowingStateLoss() => Commit();
    }

    /// <summary>
    /// A support DialogFragment: its dialog is made before OnCreateView, holds the view, shows at
    /// OnStart and is dismissed with the fragment.
    /// </summary>
    public class DialogFragment : Fragment
    {
        bool dismissed;

        public Dialog Dialog { get; private set; }

        public bool Cancelable { get; set; } = true;

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            return new Dialog(Activity, 0);
        }

        /// <summary>
        /// Style and theme are ignored in this stub, unlike DialogFragment.SetStyle, which sets the
        /// style and theme that OnCreateDialog then uses for the dialog.
        /// </summary>
        public void SetStyle(int style, int theme)
        {
        }

        public int Show(FragmentTransaction transaction, string tag)
        {
            dismissed = false;
            transaction.Add(this, tag);
            return transaction.Commit();
        }

        public virtual void Dismiss()
        {
            if (dismissed)
            {
                return;
            }
            dismissed = true;
            Dialog?.Dismiss();
            FragmentManager?.BeginTransaction().Remove(this).CommitAllowingStateLoss();
        }

        internal void CreateDialog()
        {
            Dialog = OnCreateDialog(null);
            Dialog.SetCancelable(Cancelable);
            Dialog.DismissEvent += (sender, e) => Dismiss();
        }

        internal void AttachView()
        {
            if (View != null)
            {
                Dialog.SetContentView(View);
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            Dialog?.Show();
        }

        public override void OnStop()
        {
            base.OnStop();
            Dialog?.Hide();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            if (Dialog != null)
            {
                dismissed = true;
                Dialog.Dismiss();
                Dialog = null;
            }
        }
    }

    /// <summary>
    /// A support FragmentActivity: its fragments follow its lifecycle; back pops the back stack
    /// before finishing.
    /// </summary>
    public class FragmentActivity : Android.App.Activity
    {
        public FragmentActivity()
        {
            SupportFragmentManager = new FragmentManager(this);
        }

        public FragmentManager SupportFragmentManager { get; }

        public override void OnBackPressed()
        {
            if (!SupportFragmentManager.PopBackStackImmediate())
            {
                base.OnBackPressed();
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SupportFragmentManager.DispatchState(1);
        }

        protected override void OnStart()
        {
            base.OnStart();
            SupportFragmentManager.ExecutePendingTransactions();
            SupportFragmentManager.DispatchState(3);
        }

        protected override void OnResume()
        {
            base.OnResume();
            SupportFragmentManager.DispatchState(4);
        }

        protected override void OnPause()
        {
            SupportFragmentManager.DispatchState(3);
            base.OnPause();
        }

        protected override void OnStop()
        {
            SupportFragmentManager.DispatchState(2);
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            SupportFragmentManager.DispatchState(0);
            base.OnDestroy();
        }
    }

    /// <summary>
    /// NotificationCompat.Builder: collects what the device's notification shade shows.
    /// </summary>
    public class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            /// <summary>
            /// The icon is ignored in this stub, unlike NotificationCompat.Builder, which sets the
            /// notification's small icon.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;

            public Builder SetContentTitle(string title) { notification.Title = title; return this; }

            public Builder SetContentText(string text) { notification.Text = text; return this; }

            /// <summary>
            /// The color is ignored in this stub, unlike the support library, which sets the
            /// notification's accent color.
            /// </summary>
            public Builder SetColor(int argb) => this;

            /// <summary>
            /// The style is ignored in this stub, unlike the support library, which applies it to
            /// the expanded notification.
            /// </summary>
            public Builder SetStyle(Style style) => this;

            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }

            /// <summary>
            /// The sound is ignored in this stub, unlike the support library, which sets the sound
            /// played when the notification is posted.
            /// </summary>
            public Builder SetSound(Android.Net.Uri sound) => this;

            /// <summary>
            /// The priority is ignored in this stub, unlike the support library, which stores it on
            /// the notification.
            /// </summary>
            public Builder SetPriority(int pri) => this;

            public Builder SetNumber(int number) { notification.Number = number; return this; }

            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }

            public Notification Build() => notification;
        }

        public class Style : Java.Lang.Object
        {
        }

        public class BigTextStyle : Style
        {
            /// <summary>
            /// The text is dropped in this stub, unlike BigTextStyle.BigText, which sets the longer
            /// text shown when the notification is expanded.
            /// </summary>
            public BigTextStyle BigText(string cs) => this;
        }
    }
}

namespace Android.Support.V4.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static int GetColor(Context context, int id)
        {
            return context.Resources.GetColorValue(id);
        }
    }

    /// <summary>
    /// LocalBroadcastManager: receivers registered on the device; a broadcast reaches them from the
    /// looper.
    /// </summary>
    public class LocalBroadcastManager : Java.Lang.Object
    {
        /// <summary>
        /// Each call builds a new manager in this stub, unlike the support library, which returns
        /// one shared instance per application; receivers still meet across instances because every
        /// call goes to the current device.
        /// </summary>
        public static LocalBroadcastManager GetInstance(Context context) => new LocalBroadcastManager();

        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => AndroidDevice.Current.RegisterReceiver(receiver, filter);

        public void UnregisterReceiver(BroadcastReceiver receiver) => AndroidDevice.Current.UnregisterReceiver(receiver);

        public bool SendBroadcast(Intent intent) => AndroidDevice.Current.SendBroadcast(intent);
    }
}

namespace Android.Support.V4.Widget
{
    /// <summary>
    /// SwipeRefreshLayout: a pull from the device sets Refreshing and raises Refresh.
    /// </summary>
    public class SwipeRefreshLayout : ViewGroup, IPullToRefresh
    {
        public SwipeRefreshLayout(Context context) : base(context)
        {
        }

        public bool Refreshing { get; set; }

        public event EventHandler Refresh;

        /// <summary>
        /// The colors are ignored in this stub, unlike SwipeRefreshLayout, which uses them for its
        /// progress animation.
        /// </summary>
        public void SetColorSchemeColors(params int[] colors)
        {
        }

        void IPullToRefresh.Pull()
        {
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Android.Support.V7.Widget
{
    /// <summary>
    /// The v7 Toolbar: a view group with a title and the action bar's up arrow.
    /// </summary>
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }

        public string Title { get; set; }

        internal bool UpShown { get; set; }
    }
}

namespace Android.Support.V7.App
{
    /// <summary>
    /// AppCompatActivity: a toolbar set as the support action bar.
    /// </summary>
    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            SupportActionBar = toolbar == null ? null : new ActionBar(toolbar);
        }

        public virtual bool OnSupportNavigateUp()
        {
            return false;
        }
    }

    /// <summary>
    /// The action bar over a toolbar: show and hide change the toolbar's visibility.
    /// </summary>
    public class ActionBar : Java.Lang.Object
    {
        readonly Android.Support.V7.Widget.Toolbar toolbar;

        internal ActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            this.toolbar = toolbar;
        }

        public void Show() => toolbar.Visibility = ViewStates.Visible;

        public void Hide() => toolbar.Visibility = ViewStates.Gone;

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => toolbar.UpShown = showHomeAsUp;

        /// <summary>
        /// The flag is ignored in this stub, unlike ActionBar.SetDisplayShowHomeEnabled, which
        /// shows or hides the home element.
        /// </summary>
        public void SetDisplayShowHomeEnabled(bool showHome)
        {
        }
    }

    public class AppCompatDialog : Dialog
    {
        public AppCompatDialog(Context context, int theme) : base(context, theme)
        {
        }
    }

    public class AppCompatDialogFragment : Android.Support.V4.App.DialogFragment
    {
    }

    /// <summary>
    /// The v7 AlertDialog, behaving as android.app.AlertDialog.
    /// </summary>
    public class AlertDialog : Android.App.AlertDialog
    {
        public AlertDialog(Context context) : base(context)
        {
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog;

            public Builder(Context context)
            {
                dialog = new AlertDialog(context);
            }

            string Text(int resId) => dialog.Context.GetString(resId);

            public Builder SetTitle(string title) { dialog.Title = title; return this; }

            public Builder SetMessage(string message) { dialog.Message = message; return this; }

            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) { dialog.Buttons.Add((-1, Text(textId), handler)); return this; }

            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) { dialog.Buttons.Add((-2, Text(textId), handler)); return this; }

            public Builder SetCancelable(bool cancelable) { dialog.SetCancelable(cancelable); return this; }

            public AlertDialog Show() { dialog.Show(); return dialog; }
        }
    }
}

namespace Android.Support.Design.Widget
{
    public class CoordinatorLayout : ViewGroup
    {
        public CoordinatorLayout(Context context) : base(context)
        {
        }
    }

    /// <summary>
    /// BottomNavigationView over a menu resource: selecting an item (a tap or SelectedItemId)
    /// raises NavigationItemSelected, and the item is checked when the handler leaves Handled true.
    /// </summary>
    public class BottomNavigationView : FrameLayout
    {
        global::Android.Views.Menu menu = new global::Android.Views.Menu();

        public BottomNavigationView(Context context) : base(context)
        {
        }

        public IMenu Menu => menu;

        public int SelectedItemId
        {
            get { return menu.Items.FirstOrDefault(i => i.IsChecked)?.ItemId ?? 0; }
            set { Select(value); }
        }

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        public void InflateMenu(int resId)
        {
            menu = global::Android.Views.Menu.Inflate(resId);
            menu.Items.FirstOrDefault()?.SetChecked(true);
        }

        internal void Select(int itemId)
        {
            var item = menu.FindItem(itemId);
            if (item == null)
            {
                return;
            }
            var args = new NavigationItemSelectedEventArgs(true, item);
            NavigationItemSelected?.Invoke(this, args);
            if (args.Handled)
            {
                menu.Items.ForEach(i => i.SetChecked(i == item));
            }
        }

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem item)
            {
                Handled = handled;
                Item = item;
            }

            public bool Handled { get; set; }

            public IMenuItem Item { get; }
        }
    }

    /// <summary>
    /// Snackbar: showing it makes it the screen's last snackbar; a null view throws as on Android.
    /// </summary>
    public class Snackbar : Java.Lang.Object
    {
        public const int LengthLong = 0;

        readonly View view;
        readonly string text;

        Snackbar(View view, string text)
        {
            this.view = view ?? throw new ArgumentException("No suitable parent found from the given view. Please provide a valid view.");
            this.text = text;
        }

        /// <summary>
        /// The duration is ignored in this stub, unlike Snackbar.Make, which sets how long the bar
        /// stays on screen.
        /// </summary>
        public static Snackbar Make(View view, string text, int duration)
        {
            return new Snackbar(view, text);
        }

        public static Snackbar Make(View view, int resId, int duration)
        {
            return new Snackbar(view, view?.Context.GetString(resId));
        }

        public void Show()
        {
            if (view.Context is Activity activity)
            {
                activity.Snackbar = text;
                AndroidDevice.Current.SnackbarCount++;
            }
        }
    }

    public class BottomSheetDialog : Android.Support.V7.App.AppCompatDialog
    {
        public BottomSheetDialog(Context context, int theme) : base(context, theme)
        {
        }
    }

    public class BottomSheetDialogFragment : Android.Support.V7.App.AppCompatDialogFragment
    {
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            return new BottomSheetDialog(Activity, 0);
        }
    }

    /// <summary>
    /// BottomSheetBehavior: one per view, keeping what the app sets.
    /// </summary>
    public class BottomSheetBehavior : Java.Lang.Object
    {
        static readonly ConditionalWeakTable<View, BottomSheetBehavior> behaviors = new ConditionalWeakTable<View, BottomSheetBehavior>();

        public static BottomSheetBehavior From(View view)
        {
            // Any view gets a behavior here, unlike BottomSheetBehavior.From, which throws
            // IllegalArgumentException when the view is not a child of a CoordinatorLayout or has
            // no BottomSheetBehavior in its layout params.
            return behaviors.GetValue(view, v => new BottomSheetBehavior());
        }

        public int PeekHeight { get; set; }

        public bool Hideable { get; set; }
    }
}

namespace Android.StandIn
{
    /// <summary>
    /// A pull-to-refresh layout that the device can pull.
    /// </summary>
    interface IPullToRefresh
    {
        void Pull();
    }
}
