// Stand-in for the phone's screen and touch: drives the app on the Android stand-in for the
// device console and for tests (what a person sees and does on the phone).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.StandIn;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Caltevia.Droid;
using Plugin.Connectivity;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace Device
{
    /// <summary>
    /// One phone running the app: starts it with a data folder (settings, cache, push token), acts
    /// on console commands, runs the looper until idle and describes the screen.
    /// </summary>
    public class DeviceSession
    {
        public const string Help = "commands: tap <id> [n] | row [list-id] <index> | child <group> <child> | type <id> <text...> | "
            + "date <yyyy-MM-dd> | nav <tasks|messages|feed|chain|more|index> | refresh | scroll [list-id] | back | up | "
            + "offline | online | push key=value... [title=...] [body=...] | open <n> | button <positive|negative|text> | wait | help | quit "
            + "(n and indexes count from 0)";

        int crashesShown;
        int toastsShown;
        int snackbarsShown;

        /// <summary>
        /// Sets XDG_DATA_HOME to the data folder, the network switch from it and the current
        /// directory to the app's folder, launches the app and runs until idle.
        /// </summary>
        public DeviceSession(string dataDir, double idleSeconds = 15)
        {
            DataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(DataDir);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataDir);
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            IdleLimit = TimeSpan.FromSeconds(idleSeconds);
            // The network switch is the phone's own, so it stays off across a restart.
            CrossConnectivity.Current.IsConnected = !File.Exists(Path.Combine(DataDir, "offline"));
            Device = new AndroidDevice(typeof(CalteviaApplication).Assembly, DataDir);
            Device.Start();
            Idle = Device.RunUntilIdle(IdleLimit);
        }

        public string DataDir { get; }

        public AndroidDevice Device { get; }

        public TimeSpan IdleLimit { get; set; }

        /// <summary>
        /// Whether the last step ended with the app idle (false: the time limit passed first).
        /// </summary>
        public bool Idle { get; private set; }

        public Activity TopActivity => Device.TopActivity;

        public string TopActivityName => TopActivity?.GetType().Name;

        public string LastToast => Device.LastToast;

        public string Snackbar => TopActivity?.Snackbar;

        public string BrowserUrl => Device.BrowserUrl;

        public IReadOnlyList<(string Title, string Body)> Notifications =>
            Device.Notifications.Select(n => (n.Notification.Title, n.Notification.Text)).ToList();

        public IReadOnlyList<Exception> Crashes => Device.Looper.Crashes;

        /// <summary>
        /// Acts on one console command, runs until idle and returns the screen.
        /// </summary>
        public string Run(string command)
        {
            string message = null;
            try
            {
                message = Device.Looper.Invoke(() => Act(command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries)));
            }
            catch (CommandException e)
            {
                message = "? " + e.Message;
            }
            catch (Exception e)
            {
                Device.Looper.Crash(e);
            }
            Idle = Device.RunUntilIdle(IdleLimit);
            return (message != null ? message + "\n" : "") + Screen();
        }

        /// <summary>
        /// The n-th view (from 0) with this id name on the top screen (its top dialog, else the
        /// activity), visible or not; null when there is none.
        /// </summary>
        public View Find(string id, int n = 0)
        {
            return Device.Looper.Invoke(() => Walk(TouchRoot(), 0, false).Select(v => v.View).Where(v => IdName(v) == id).Skip(n).FirstOrDefault());
        }

        public T Find<T>(string id, int n = 0) where T : View
        {
            return (T)Find(id, n);
        }

        /// <summary>
        /// Whether the view and all its parents are visible.
        /// </summary>
        public bool IsShown(View view)
        {
            for (var v = view; v != null; v = v.Parent as View)
            {
                if (v.Visibility != ViewStates.Visible)
                {
                    return false;
                }
            }
            return view != null;
        }

        public string Text(string id, int n = 0)
        {
            return (Find(id, n) as TextView)?.Text;
        }

        public string Html(string id)
        {
            return Find<WebView>(id)?.Html;
        }

        public string Image(string id, int n = 0)
        {
            var image = Find<ImageView>(id, n);
            return image?.Source ?? image?.Image;
        }

        /// <summary>
        /// The screen as text: top activity, its visible views with an id or text, list rows,
        /// dialogs, snackbar, new toast, notifications, browser, network and new crashes.
        /// </summary>
        public string Screen()
        {
            return Device.Looper.Invoke(() =>
            {
                var screen = new StringBuilder();
                var top = TopActivity;
                screen.AppendLine("== " + (top?.GetType().Name ?? "(no activity)") + " ==");
                if (top != null)
                {
                    Describe(top.Decor, 1, screen);
                }
                foreach (var dialog in Device.Dialogs.Where(d => d.Context == top))
                {
                    screen.AppendLine("-- dialog " + dialog.GetType().Name + " --");
                    if (dialog is Android.App.AlertDialog alert)
                    {
                        screen.AppendLine(Indent(1) + "title: " + Quote(alert.Title));
                        screen.AppendLine(Indent(1) + "message: " + Quote(alert.Message));
                        screen.AppendLine(Indent(1) + "buttons: " + string.Join("  ", alert.Buttons.Select(b => (b.Which == -1 ? "[positive] " : "[negative] ") + b.Text)));
                    }
                    Describe(dialog.Decor, 1, screen);
                }
                if (Device.SnackbarCount != snackbarsShown)
                {
                    snackbarsShown = Device.SnackbarCount;
                    screen.AppendLine("snackbar: " + Quote(top?.Snackbar));
                }
                if (Device.ToastCount != toastsShown)
                {
                    toastsShown = Device.ToastCount;
                    screen.AppendLine("toast: " + Quote(Device.LastToast));
                }
                for (int i = 0; i < Device.Notifications.Count; i++)
                {
                    var notification = Device.Notifications[i].Notification;
                    screen.AppendLine("notification " + i + ": " + Quote(notification.Title) + " " + Quote(notification.Text));
                }
                if (Device.BrowserUrl != null)
                {
                    screen.AppendLine("browser" + (Device.BrowserOpen ? " (open)" : "") + ": " + Shorten(Device.BrowserUrl, 100) + " - " + Shorten(Device.BrowserStatus, 100));
                }
                if (!CrossConnectivity.Current.IsConnected)
                {
                    screen.AppendLine("network: offline");
                }
                lock (Device.Looper.Crashes)
                {
                    foreach (var crash in Device.Looper.Crashes.Skip(crashesShown))
                    {
                        screen.AppendLine("crash: " + crash.GetType().Name + ": " + crash.Message);
                    }
                    crashesShown = Device.Looper.Crashes.Count;
                }
                if (!Idle)
                {
                    screen.AppendLine("(still busy after " + IdleLimit.TotalSeconds + "s)");
                }
                return screen.ToString().TrimEnd();
            });
        }

        void Describe(View view, int depth, StringBuilder screen)
        {
            if (view.Visibility != ViewStates.Visible)
            {
                return;
            }
            var line = Line(view);
            if (line != null)
            {
                screen.AppendLine(Indent(depth) + line);
                depth++;
            }
            if (view is AbsListView list)
            {
                for (int i = 0; i < list.Rows.Count; i++)
                {
                    var row = list.Rows[i];
                    var kind = row.Kind == "item" ? "" : row.Kind == "group" ? " group " + row.Index : row.Kind == "child" ? " child " + row.Index + " " + row.Child : " (" + row.Kind + ")";
                    screen.AppendLine(Indent(depth) + "row " + i + kind);
                    Describe(row.View, depth + 1, screen);
                }
            }
            else if (view is ViewGroup group)
            {
                for (int i = 0; i < group.ChildCount; i++)
                {
                    Describe(group.GetChildAt(i), depth, screen);
                }
            }
        }

        string Line(View view)
        {
            var id = IdName(view);
            var parts = new List<string>();
            if (id != null)
            {
                parts.Add(id);
            }
            switch (view)
            {
                case EditText edit:
                    parts.Add("[edit] " + Quote(edit.Text) + (string.IsNullOrEmpty(edit.Text) && edit.Hint != null ? " hint " + Quote(edit.Hint) : ""));
                    break;
                case TextView text when text.Text.Length > 0:
                    parts.Add(Quote(text.Text));
                    break;
                case ImageView image when image.Source != null:
                    parts.Add("[image source: " + Shorten(image.Source, 40) + " (" + image.Source.Length + " chars)]");
                    break;
                case ImageView image when image.Image != null:
                    parts.Add("[image " + image.Image + "]");
                    break;
                case WebView web when web.Html != null:
                    parts.Add("[web " + Shorten(web.Html, 200) + "]");
                    break;
                case CalendarView calendar:
                    parts.Add("[calendar " + Day(calendar.Date) + ", max " + Day(calendar.MaxDate) + "]");
                    break;
                case Toolbar toolbar when toolbar.UpShown || toolbar.Title != null:
                    parts.Add(((toolbar.UpShown ? "[up] " : "") + (toolbar.Title != null ? Quote(toolbar.Title) : "")).Trim());
                    break;
                case BottomNavigationView navigation:
                    var items = Enumerable.Range(0, navigation.Menu.Size()).Select(i => navigation.Menu.GetItem(i));
                    parts.Add(string.Join(" | ", items.Select(i => i.IsChecked ? "[" + i.TitleFormatted + "]" : i.TitleFormatted.ToString())));
                    break;
                case Android.Support.V4.Widget.SwipeRefreshLayout refresh when refresh.Refreshing:
                    parts.Add("(refreshing)");
                    break;
                case ProgressBar _ when id != null:
                    parts.Add("(progress)");
                    break;
            }
            return parts.Count > 0 ? string.Join(" ", parts) : null;
        }

        static string Day(long millis)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(millis).LocalDateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        static string Indent(int depth)
        {
            return new string(' ', depth * 2);
        }

        static string Quote(string text)
        {
            return text == null ? "-" : "\"" + Shorten(text, 120) + "\"";
        }

        static string Shorten(string text, int length)
        {
            text = string.Join(" ", text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            return text.Length > length ? text.Substring(0, length) + "..." : text;
        }

        string IdName(View view)
        {
            return view.Id == View.NoId ? null : Device.ResourceTable.Name(view.Id);
        }

        /// <summary>
        /// Where touches go: the top dialog, else the top activity.
        /// </summary>
        View TouchRoot()
        {
            var top = TopActivity ?? throw new CommandException("no activity on screen");
            return (View)Device.Dialogs.LastOrDefault(d => d.Context == top)?.Decor ?? top.Decor;
        }

        static IEnumerable<(View View, int Depth)> Walk(View view, int depth, bool visibleOnly)
        {
            if (visibleOnly && view.Visibility != ViewStates.Visible)
            {
                yield break;
            }
            yield return (view, depth);
            if (view is ViewGroup group)
            {
                for (int i = 0; i < group.ChildCount; i++)
                {
                    foreach (var child in Walk(group.GetChildAt(i), depth + 1, visibleOnly))
                    {
                        yield return child;
                    }
                }
            }
        }

        IEnumerable<View> Visible()
        {
            return Walk(TouchRoot(), 0, true).Select(v => v.View);
        }

        View Visible(string id, int n)
        {
            return Visible().Where(v => IdName(v) == id).Skip(n).FirstOrDefault()
                ?? throw new CommandException("no visible view " + id + (n > 0 ? " #" + n : ""));
        }

        T Visible<T>(string id) where T : class
        {
            var views = Visible().OfType<T>().Where(v => id == null || IdName((View)(object)v) == id).ToList();
            if (views.Count == 0)
            {
                throw new CommandException("no visible " + typeof(T).Name + (id != null ? " " + id : ""));
            }
            return views[0];
        }

        static int Number(string text)
        {
            return int.TryParse(text, out var n) ? n : throw new CommandException("not a number: " + text);
        }

        string Act(string[] words)
        {
            string Arg(int i) => words.Length > i ? words[i] : throw new CommandException("missing argument; " + Help);
            switch (words[0])
            {
                case "help":
                    return Help;
                case "wait":
                    return null;
                case "tap":
                    return Tap(Visible(Arg(1), words.Length > 2 ? Number(words[2]) : 0));
                case "row":
                    var list = Visible<AbsListView>(words.Length > 2 ? Arg(1) : null);
                    int index = Number(words[words.Length > 2 ? 2 : 1]);
                    return ClickRow(list, list.Rows.ElementAtOrDefault(index) ?? throw new CommandException("no row " + index));
                case "child":
                    var expandable = Visible<ExpandableListView>(null);
                    var child = expandable.Rows.FirstOrDefault(r => r.Kind == "child" && r.Index == Number(Arg(1)) && r.Child == Number(Arg(2)));
                    return ClickRow(expandable, child ?? throw new CommandException("no child " + Arg(1) + " " + Arg(2)));
                case "type":
                    var field = Visible(Arg(1), 0) as TextView ?? throw new CommandException(Arg(1) + " takes no text");
                    // The whole text is replaced at once, unlike typing on a phone, which inserts
                    // characters one at a time at the cursor.
                    field.Text = string.Join(" ", words.Skip(2));
                    TopActivity.CurrentFocus = field;
                    // The editor action always fires right after the text is set, unlike a phone,
                    // where it fires only when the keyboard's action key is pressed; Unspecified
                    // is sent as Done.
                    field.OnEditorAction(field.ImeOptions == Android.Views.InputMethods.ImeAction.Unspecified ? Android.Views.InputMethods.ImeAction.Done : field.ImeOptions);
                    return null;
                case "date":
                    var date = DateTime.ParseExact(Arg(1), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    return Visible<CalendarView>(null).Pick(date) ? null : "? the calendar refuses " + Arg(1);
                case "nav":
                    var navigation = Visible<BottomNavigationView>(null);
                    var items = Enumerable.Range(0, navigation.Menu.Size()).Select(i => navigation.Menu.GetItem(i)).ToList();
                    var item = int.TryParse(Arg(1), out var n) ? items.ElementAtOrDefault(n)
                        : items.FirstOrDefault(i => i.TitleFormatted.ToString().StartsWith(Arg(1), StringComparison.OrdinalIgnoreCase));
                    navigation.Select((item ?? throw new CommandException("no navigation item " + Arg(1))).ItemId);
                    return null;
                case "refresh":
                    Visible<IPullToRefresh>(null).Pull();
                    return null;
                case "scroll":
                    Visible<AbsListView>(words.Length > 1 ? words[1] : null).ScrollToEnd();
                    return null;
                case "back":
                    Device.Back();
                    return null;
                case "up":
                    (TopActivity as AppCompatActivity ?? throw new CommandException("no action bar")).OnSupportNavigateUp();
                    return null;
                case "offline":
                case "online":
                    CrossConnectivity.Current.IsConnected = words[0] == "online";
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        File.Delete(Path.Combine(DataDir, "offline"));
                    }
                    else
                    {
                        File.WriteAllText(Path.Combine(DataDir, "offline"), "");
                    }
                    return null;
                case "push":
                    var pairs = words.Skip(1).Select(w => w.Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
                    pairs.Remove("title", out var title);
                    pairs.Remove("body", out var body);
                    Device.Push(pairs, title, body);
                    return null;
                case "open":
                    int number = Number(Arg(1));
                    if (number < 0 || number >= Device.Notifications.Count)
                    {
                        throw new CommandException("no notification " + number);
                    }
                    Device.OpenNotification(number);
                    return null;
                case "button":
                    var alert = Device.Dialogs.LastOrDefault(d => d.Context == TopActivity) as Android.App.AlertDialog
                        ?? throw new CommandException("no dialog with buttons");
                    var name = string.Join(" ", words.Skip(1));
                    var button = alert.Buttons.FirstOrDefault(b => (name == "positive" && b.Which == -1) || (name == "negative" && b.Which == -2)
                        || string.Equals(b.Text, name, StringComparison.OrdinalIgnoreCase));
                    alert.Press(button.Text != null ? button.Which : throw new CommandException("no button " + name));
                    return null;
                default:
                    throw new CommandException("unknown command " + words[0] + "; " + Help);
            }
        }

        /// <summary>
        /// A tap goes to the first view up from the touched one that has a click handler; reaching a
        /// list row first clicks that row.
        /// </summary>
        string Tap(View view)
        {
            if (!view.Enabled)
            {
                return "? " + IdName(view) + " is disabled";
            }
            for (var v = view; v != null; v = v.Parent as View)
            {
                if (v.HasOnClickListeners)
                {
                    v.PerformClick();
                    return null;
                }
                if (v.Parent is AbsListView list)
                {
                    return ClickRow(list, list.Rows.First(r => r.View == v));
                }
            }
            return "? " + IdName(view) + " does not respond to taps";
        }

        string ClickRow(AbsListView list, ListRow row)
        {
            var expandable = list as ExpandableListView;
            if (expandable != null && row.Kind == "group")
            {
                expandable.ClickGroup(row);
            }
            else if (expandable != null && row.Kind == "child")
            {
                expandable.ClickChild(row);
            }
            else if (list.HasItemClick)
            {
                list.OnItemClick(row.View, list.Rows.IndexOf(row), row.Id);
            }
            else
            {
                // Without an item click handler the tap lands on the row's first clickable view.
                var clickable = Walk(row.View, 0, true).Select(v => v.View).FirstOrDefault(v => v.HasOnClickListeners);
                return clickable != null ? Tap(clickable) : "? row " + list.Rows.IndexOf(row) + " does not respond to taps";
            }
            return null;
        }

        /// <summary>
        /// A console command that cannot be carried out (no such view, bad argument).
        /// </summary>
        class CommandException : Exception
        {
            public CommandException(string message) : base(message)
            {
            }
        }
    }
}
