// Stand-in for the Android platform's own machinery, which the app never calls by name: the main
// looper, the activity manager (launcher, lifecycles, back), the browser, the notification shade,
// Firebase's token and messages, and the resource table read from the app's Resources folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Firebase.Messaging;

[assembly: InternalsVisibleTo("Device")]
[assembly: InternalsVisibleTo("Caltevia.Tests")]

namespace Android.StandIn
{
    /// <summary>
    /// The main thread: one dedicated thread with its own SynchronizationContext, so posted work and
    /// the continuations of the app's awaits run on it. It counts async void operations so that a
    /// caller can wait until the app has nothing left in progress.
    /// </summary>
    public class MainLooper : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback Callback, object State)> queue = new Queue<(SendOrPostCallback, object)>();
        readonly object gate = new object();
        readonly Thread thread;
        int operations;
        bool busy;

        public MainLooper()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public List<Exception> Crashes { get; } = new List<Exception>();

        public bool IsMainThread => Thread.CurrentThread == thread;

        /// <summary>
        /// Unlike the base SynchronizationContext, which hands callbacks to the thread pool, this
        /// queues them in order for the one looper thread.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state)
        {
            lock (gate)
            {
                queue.Enqueue((d, state));
                Monitor.PulseAll(gate);
            }
        }

        public void Post(Action action)
        {
            Post(_ => action(), null);
        }

        /// <summary>
        /// The base SynchronizationContext runs Send's callback at once on the calling thread; here
        /// it runs on the looper while the caller waits, and its exception is rethrown to the
        /// caller.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            Invoke(() => d(state));
        }

        /// <summary>
        /// The base class returns a new plain context here; this hands back the looper itself, so
        /// copies still post to the main thread and share its operation count.
        /// </summary>
        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        /// <summary>
        /// The base class does nothing here; this count is what lets WaitIdle wait for async void
        /// work still in progress.
        /// </summary>
        public override void OperationStarted()
        {
            lock (gate)
            {
                operations++;
            }
        }

        public override void OperationCompleted()
        {
            lock (gate)
            {
                operations--;
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>
        /// Runs the action on the main thread and waits for it; its exception is rethrown here.
        /// </summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsMainThread)
            {
                return func();
            }
            T result = default(T);
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    done.Set();
                }, null);
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        public void Invoke(Action action)
        {
            Invoke(() =>
            {
                action();
                return 0;
            });
        }

        /// <summary>
        /// Waits until no work is queued or running and no async void operation is outstanding;
        /// false when the time limit passes first.
        /// </summary>
        public bool WaitIdle(TimeSpan limit)
        {
            var end = DateTime.UtcNow + limit;
            lock (gate)
            {
                while (queue.Count > 0 || busy || operations > 0)
                {
                    var left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        return false;
                    }
                    Monitor.Wait(gate, left);
                }
                return true;
            }
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                (SendOrPostCallback Callback, object State) item;
                lock (gate)
                {
                    while (queue.Count == 0)
                    {
                        Monitor.Wait(gate);
                    }
                    item = queue.Dequeue();
                    busy = true;
                }
                try
                {
                    item.Callback(item.State);
                }
                catch (Exception e)
                {
                    // An exception thrown by posted work is recorded and the loop goes on, whereas
                    // on Android an uncaught exception on the main thread ends the app's process.
                    Crash(e);
                }
                finally
                {
                    lock (gate)
                    {
                        busy = false;
                        Monitor.PulseAll(gate);
                    }
                }
            }
        }

        internal void Crash(Exception e)
        {
            lock (Crashes)
            {
                Crashes.Add(e);
            }
            Console.Error.WriteLine("crash: " + e);
        }
    }

    /// <summary>
    /// A notification in the shade.
    /// </summary>
    public class PostedNotification
    {
        public int Id { get; set; }
        public Notification Notification { get; set; }
    }

    /// <summary>
    /// The phone: the app's process (application, activities, dialogs), the browser, the
    /// notification shade, Firebase messaging and the last toast. All of it lives on the looper.
    /// </summary>
    public class AndroidDevice
    {
        enum State
        {
            None,
            Created,
            Started,
            Resumed,
            Paused,
            Stopped,
            Destroyed
        }

        readonly Dictionary<Activity, State> states = new Dictionary<Activity, State>();
        readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();

        public AndroidDevice(Assembly appAssembly, string dataDir)
        {
            Current = this;
            AppAssembly = appAssembly;
            DataDir = dataDir;
            Looper = new MainLooper();
            ResourceTable = new ResourceTable(appAssembly);
            Resources = new Android.Content.Res.Resources(ResourceTable);
        }

        public static AndroidDevice Current { get; private set; }

        public Assembly AppAssembly { get; }

        public string DataDir { get; }

        public MainLooper Looper { get; }

        public ResourceTable ResourceTable { get; }

        public Android.Content.Res.Resources Resources { get; }

        public Application Application { get; private set; }

        /// <summary>
        /// The activity stack, bottom first; finished activities leave it when destroyed.
        /// </summary>
        public List<Activity> Activities { get; } = new List<Activity>();

        public List<Dialog> Dialogs { get; } = new List<Dialog>();

        public List<PostedNotification> Notifications { get; } = new List<PostedNotification>();

        public List<NotificationChannel> Channels { get; } = new List<NotificationChannel>();

        public string LastToast { get; private set; }

        /// <summary>
        /// How many toasts have been shown, so a screen can tell a new one from the last.
        /// </summary>
        public int ToastCount { get; private set; }

        /// <summary>
        /// How many snackbars have been shown (each activity keeps its last one).
        /// </summary>
        public int SnackbarCount { get; internal set; }

        public bool BrowserOpen { get; private set; }

        public string BrowserUrl { get; private set; }

        public string BrowserStatus { get; private set; }

        public FirebaseMessagingService MessagingService { get; private set; }

        public Activity TopActivity => Activities.LastOrDefault(a => !a.IsFinishing);

        /// <summary>
        /// Creates the [Application], issues the Firebase token on the first start and launches
        /// the MainLauncher activity, all posted to the looper.
        /// </summary>
        public void Start()
        {
            Looper.Post(() =>
            {
                var appType = AppAssembly.GetTypes().First(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
                Application = (Application)Activator.CreateInstance(appType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
                Application.OnCreate();

                var serviceType = AppAssembly.GetTypes().FirstOrDefault(t => typeof(FirebaseMessagingService).IsAssignableFrom(t));
                if (serviceType != null)
                {
                    MessagingService = (FirebaseMessagingService)Activator.CreateInstance(serviceType);
                    MessagingService.OnCreate();
                    var tokenFile = Path.Combine(DataDir, "firebase-token");
                    if (!File.Exists(tokenFile))
                    {
                        Directory.CreateDirectory(DataDir);
                        // The token is made up locally and kept in the data folder, so OnNewToken
                        // fires only while no token file exists yet; Firebase itself issues tokens
                        // from its servers.
                        var token = "device-" + Guid.NewGuid().ToString("N");
                        File.WriteAllText(tokenFile, token);
                        Looper.Post(() => MessagingService.OnNewToken(token));
                    }
                }

                var launcher = AppAssembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                var intent = new Intent(Application, launcher) { Action = Intent.ActionMain };
                intent.AddCategory(Intent.CategoryLauncher);
                intent.AddFlags(ActivityFlags.NewTask);
                Launch(intent);
            });
        }

        /// <summary>
        /// Waits for the looper to go idle, then lets lists build their rows (which may post more
        /// work) until nothing changes; false when the time limit passes first.
        /// </summary>
        public bool RunUntilIdle(TimeSpan limit)
        {
            var end = DateTime.UtcNow + limit;
            while (true)
            {
                if (!Looper.WaitIdle(end - DateTime.UtcNow))
                {
                    return false;
                }
                try
                {
                    if (!Looper.Invoke(() => Layout()))
                    {
                        return true;
                    }
                }
                catch (Exception e)
                {
                    Looper.Crash(e);
                }
            }
        }

        bool Layout()
        {
            bool changed = false;
            foreach (var root in Activities.Select(a => (Android.Views.View)a.Decor).Concat(Dialogs.Select(d => d.Decor)).ToList())
            {
                changed |= Layout(root);
            }
            return changed;
        }

        static bool Layout(Android.Views.View view)
        {
            bool changed = view is Android.Widget.AbsListView list && list.LayoutRows();
            if (view is Android.Views.ViewGroup group)
            {
                for (int i = 0; i < group.ChildCount; i++)
                {
                    changed |= Layout(group.GetChildAt(i));
                }
            }
            return changed;
        }

        /// <summary>
        /// Context.StartActivity: resolves the intent now (an unknown target throws as on Android)
        /// and launches it from the looper.
        /// </summary>
        internal void StartActivity(Intent intent)
        {
            if (intent.ComponentType == null)
            {
                var scheme = intent.Data?.Scheme;
                if (intent.Action == Intent.ActionView && (scheme == "http" || scheme == "https"))
                {
                    Looper.Post(() => OpenBrowser(intent.DataString));
                    return;
                }
                // Only the app's own activities are searched, and the first filter matching
                // action, scheme and host wins; categories and data paths are not checked, whereas
                // Android also requires an implicit target's filter to list the default category.
                intent.ComponentType = Resolve(intent) ?? throw new ActivityNotFoundException("No Activity found to handle " + intent);
            }
            Looper.Post(() => Launch(intent));
        }

        Type Resolve(Intent intent)
        {
            foreach (var type in AppAssembly.GetTypes().Where(t => typeof(Activity).IsAssignableFrom(t)))
            {
                foreach (var filter in type.GetCustomAttributes<IntentFilterAttribute>())
                {
                    if (filter.Actions.Contains(intent.Action)
                        && (filter.DataScheme == null || filter.DataScheme == intent.Data?.Scheme)
                        && (filter.DataHost == null || filter.DataHost == intent.Data?.Host))
                    {
                        return type;
                    }
                }
            }
            return null;
        }

        void Launch(Intent intent)
        {
            var type = intent.ComponentType;
            // NewTask is never read and there is one stack, so SingleTask and SingleInstance act
            // alike here, whereas on Android a SingleInstance activity lives alone in its own
            // task.
            var mode = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode ?? LaunchMode.Multiple;
            if (intent.Flags.HasFlag(ActivityFlags.ClearTask))
            {
                Activities.ForEach(a => a.IsFinishing = true);
            }
            var existing = Activities.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
            var top = TopActivity;
            bool singleTop = mode == LaunchMode.SingleTop || intent.Flags.HasFlag(ActivityFlags.SingleTop);
            bool clearTop = intent.Flags.HasFlag(ActivityFlags.ClearTop);
            if (existing != null && (mode == LaunchMode.SingleTask || mode == LaunchMode.SingleInstance || clearTop || (singleTop && existing == top)))
            {
                foreach (var above in Activities.Skip(Activities.IndexOf(existing) + 1))
                {
                    above.IsFinishing = true;
                }
                if (mode == LaunchMode.Multiple && !singleTop)
                {
                    existing.IsFinishing = true;
                }
                else
                {
                    if (top != null)
                    {
                        Pause(top);
                    }
                    existing.Intent = intent;
                    existing.PerformNewIntent(intent);
                    Settle();
                    return;
                }
            }
            if (top != null)
            {
                Pause(top);
            }
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            Activities.Add(activity);
            states[activity] = State.Created;
            activity.PerformCreate();
            Settle();
        }

        /// <summary>
        /// Brings every activity to the state the stack asks for: the top one resumed (unless the
        /// browser covers it), the others stopped, the finishing ones destroyed.
        /// </summary>
        internal void Settle()
        {
            var top = TopActivity;
            // Every activity other than the top one is stopped, even when the top one is
            // translucent, whereas Android leaves an activity behind a translucent one paused but
            // not stopped.
            var others = Activities.Where(a => a != top || BrowserOpen).ToList();
            others.ForEach(Pause);
            if (top != null && !BrowserOpen)
            {
                Resume(top);
            }
            foreach (var activity in others)
            {
                if (activity.IsFinishing)
                {
                    Stop(activity);
                    if (states[activity] != State.Destroyed)
                    {
                        states[activity] = State.Destroyed;
                        Dialogs.Where(d => d.Context == activity).ToList().ForEach(d => d.Dismiss());
                        activity.PerformDestroy();
                    }
                    Activities.Remove(activity);
                    states.Remove(activity);
                }
                else
                {
                    Stop(activity);
                }
            }
        }

        void Resume(Activity activity)
        {
            if (states[activity] == State.Stopped)
            {
                activity.PerformRestart();
            }
            if (states[activity] == State.Created || states[activity] == State.Stopped)
            {
                states[activity] = State.Started;
                activity.PerformStart();
            }
            if (states[activity] == State.Started || states[activity] == State.Paused)
            {
                states[activity] = State.Resumed;
                activity.PerformResume();
            }
        }

        void Pause(Activity activity)
        {
            if (states.TryGetValue(activity, out var state) && state == State.Resumed)
            {
                states[activity] = State.Paused;
                activity.PerformPause();
            }
        }

        void Stop(Activity activity)
        {
            Pause(activity);
            if (states[activity] == State.Started || states[activity] == State.Paused)
            {
                states[activity] = State.Stopped;
                activity.PerformStop();
            }
        }

        internal bool IsResumed(Activity activity)
        {
            return states.TryGetValue(activity, out var state) && state == State.Resumed;
        }

        internal bool IsStarted(Activity activity)
        {
            return states.TryGetValue(activity, out var state) && (state == State.Started || state == State.Resumed || state == State.Paused);
        }

        internal void Finish(Activity activity)
        {
            activity.IsFinishing = true;
            Looper.Post(Settle);
        }

        /// <summary>
        /// The back key: closes the browser, else cancels the top dialog, else tells the top
        /// activity.
        /// </summary>
        public void Back()
        {
            if (BrowserOpen)
            {
                BrowserOpen = false;
                BrowserStatus = "closed";
                Settle();
                return;
            }
            var dialog = Dialogs.LastOrDefault(d => d.Context == TopActivity);
            if (dialog != null)
            {
                if (dialog.Cancelable)
                {
                    dialog.Cancel();
                }
                return;
            }
            TopActivity?.OnBackPressed();
        }

        /// <summary>
        /// The browser: fetches the URL off the main thread, following redirects itself, until a
        /// redirect leaves http(s); that URI goes to the app as an ACTION_VIEW intent.
        /// </summary>
        void OpenBrowser(string url)
        {
            BrowserOpen = true;
            BrowserUrl = url;
            BrowserStatus = "loading";
            Settle();
            Looper.OperationStarted();
            Task.Run(async () =>
            {
                string target = null;
                string status;
                try
                {
                    using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
                    {
                        var current = new System.Uri(url);
                        while (true)
                        {
                            BrowserUrl = current.ToString();
                            var response = await client.GetAsync(current);
                            var location = response.Headers.Location;
                            if ((int)response.StatusCode < 300 || (int)response.StatusCode >= 400 || location == null)
                            {
                                status = "page " + (int)response.StatusCode + " " + response.ReasonPhrase;
                                break;
                            }
                            var next = location.IsAbsoluteUri ? location : new System.Uri(current, location);
                            if (next.Scheme != "http" && next.Scheme != "https")
                            {
                                target = location.OriginalString;
                                status = "redirected to " + target;
                                break;
                            }
                            current = next;
                        }
                    }
                }
                catch (Exception e)
                {
                    status = "error: " + e.Message;
                }
                Looper.Post(() =>
                {
                    BrowserStatus = status;
                    if (target != null && BrowserOpen)
                    {
                        BrowserOpen = false;
                        try
                        {
                            StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(target)));
                        }
                        catch (ActivityNotFoundException e)
                        {
                            BrowserStatus = "nothing handles " + target + ": " + e.Message;
                        }
                        Settle();
                    }
                    Looper.OperationCompleted();
                });
            });
        }

        internal void ShowToast(string text)
        {
            LastToast = text;
            ToastCount++;
        }

        internal void Notify(int id, Notification notification)
        {
            Notifications.RemoveAll(n => n.Id == id);
            Notifications.Add(new PostedNotification { Id = id, Notification = notification });
        }

        /// <summary>
        /// Taps notification n (from 0): sends its content intent and, with auto cancel, removes it.
        /// </summary>
        public void OpenNotification(int index)
        {
            var posted = Notifications[index];
            if (posted.Notification.AutoCancel)
            {
                Notifications.Remove(posted);
            }
            posted.Notification.ContentIntent?.Send();
        }

        /// <summary>
        /// Delivers a push message to the app's FirebaseMessagingService.
        /// </summary>
        public void Push(IDictionary<string, string> data, string title, string body)
        {
            var message = new RemoteMessage(data, title == null && body == null ? null : new RemoteMessage.Notification(title, body));
            Looper.Post(() => MessagingService.OnMessageReceived(message));
        }

        internal void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            receivers.Add((receiver, filter));
        }

        internal void UnregisterReceiver(BroadcastReceiver receiver)
        {
            receivers.RemoveAll(r => r.Receiver == receiver);
        }

        internal bool SendBroadcast(Intent intent)
        {
            var matching = receivers.Where(r => r.Filter.HasAction(intent.Action)).Select(r => r.Receiver).ToList();
            foreach (var receiver in matching)
            {
                Looper.Post(() =>
                {
                    if (receivers.Any(r => r.Receiver == receiver))
                    {
                        // Every receiver gets the Application as its context, whereas Android
                        // passes the context the receiver was registered on.
                        receiver.OnReceive(Application, intent);
                    }
                });
            }
            return matching.Count > 0;
        }
    }

    /// <summary>
    /// The app's resources: ids and names from Caltevia.Droid.Resource (reflection), values from
    /// Resources/values/*.xml, layout and menu files from Resources/, beside the app's assembly.
    /// </summary>
    public class ResourceTable
    {
        readonly Dictionary<int, (string Kind, string Name)> names = new Dictionary<int, (string, string)>();
        readonly Dictionary<(string Kind, string Name), int> ids = new Dictionary<(string, string), int>();
        readonly Dictionary<(string Kind, string Name), string> values = new Dictionary<(string, string), string>();

        public ResourceTable(Assembly app)
        {
            var resource = app.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType("Id") != null);
            foreach (var kind in resource.GetNestedTypes())
            {
                foreach (var field in kind.GetFields().Where(f => f.IsLiteral && f.FieldType == typeof(int)))
                {
                    var id = (int)field.GetRawConstantValue();
                    names[id] = (kind.Name, field.Name);
                    ids[(kind.Name, field.Name)] = id;
                }
            }
            Folder = Path.Combine(Path.GetDirectoryName(app.Location), "Resources");
            // Only the unqualified values folder is read, so folders such as values-fr or
            // values-night never apply, whereas Android picks them by the device's configuration.
            foreach (var file in Directory.GetFiles(Path.Combine(Folder, "values"), "*.xml"))
            {
                foreach (var element in XDocument.Load(file).Root.Elements())
                {
                    var kind = element.Name.LocalName == "item" ? (string)element.Attribute("type") : element.Name.LocalName;
                    values[(KindOf(kind), (string)element.Attribute("name"))] = element.Value;
                }
            }
        }

        public string Folder { get; }

        /// <summary>
        /// Xamarin's nested class name for an XML resource kind ("bool" gives "Boolean").
        /// </summary>
        public static string KindOf(string xmlKind)
        {
            switch (xmlKind)
            {
                case "bool":
                    return "Boolean";
                case "dimen":
                    return "Dimension";
                case "attr":
                    return "Attribute";
                default:
                    return char.ToUpperInvariant(xmlKind[0]) + xmlKind.Substring(1);
            }
        }

        public string Name(int id)
        {
            return names.TryGetValue(id, out var entry) ? entry.Name : null;
        }

        public string Kind(int id)
        {
            return names.TryGetValue(id, out var entry) ? entry.Kind : null;
        }

        public int Id(string kind, string name)
        {
            return ids.TryGetValue((kind, name), out var id) ? id : 0;
        }

        /// <summary>
        /// The raw text of a value resource, following @kind/name references.
        /// </summary>
        public string Value(int id)
        {
            if (!names.TryGetValue(id, out var entry) || !values.TryGetValue(entry, out var value))
            {
                throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
            }
            return value.StartsWith("@") ? Value(Reference(value)) : value;
        }

        /// <summary>
        /// The id of "@kind/name" or "@+id/name".
        /// </summary>
        public int Reference(string reference)
        {
            var parts = reference.TrimStart('@', '+').Split('/');
            return Id(KindOf(parts[0]), parts[1]);
        }

        /// <summary>
        /// An attribute's text: a @string reference read as that string, else the literal.
        /// </summary>
        public string Text(string attribute)
        {
            if (attribute == null || !attribute.StartsWith("@string/"))
            {
                return attribute?.Replace("\\'", "'");
            }
            return StringValue(Reference(attribute));
        }

        public string StringValue(int id)
        {
            var text = Value(id).Trim();
            text = text.Length > 1 && text.StartsWith("\"") && text.EndsWith("\"")
                ? text.Substring(1, text.Length - 2)
                : string.Join(" ", text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            return text.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\@", "@");
        }

        public string File(string folder, int id)
        {
            return Path.Combine(Folder, folder, Name(id) + ".xml");
        }
    }
}
