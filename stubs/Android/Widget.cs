// Stand-in for the Android platform (Xamarin.Android): Android.Widget (layouts, text and image
// views, lists that build their rows through the app's adapters, the calendar, toasts) and
// Android.Webkit (a web view that keeps the page it was given).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Database;
using Android.StandIn;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }
    }

    /// <summary>
    /// android.widget.TextView: text, hint and the editor action (IME) event.
    /// </summary>
    public class TextView : View
    {
        string text = string.Empty;

        public TextView(Context context) : base(context)
        {
        }

        public string Text
        {
            get { return text; }
            set { text = value ?? string.Empty; }
        }

        public string Hint { get; set; }

        public ImeAction ImeOptions { get; set; }

        public event EventHandler<EditorActionEventArgs> EditorAction;

        internal void OnEditorAction(ImeAction action)
        {
            EditorAction?.Invoke(this, new EditorActionEventArgs(false, action, null));
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e)
            {
                Handled = handled;
                ActionId = actionId;
                Event = e;
            }

            public bool Handled { get; set; }

            public ImeAction ActionId { get; }

            public KeyEvent Event { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    /// <summary>
    /// android.widget.ImageView: remembers which image it shows (a drawable's name).
    /// </summary>
    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        internal string Image { get; set; }

        /// <summary>
        /// The text of an image loaded with FFImageLoading's ImageService.LoadString.
        /// </summary>
        internal string Source { get; set; }

        public void SetImageResource(int resId)
        {
            Image = AndroidDevice.Current.ResourceTable.Name(resId) ?? resId.ToString();
            Source = null;
        }
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        internal bool HasItemClick => ItemClick != null;

        internal void OnItemClick(View view, int position, long id)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }
    }

    public enum ScrollState
    {
        Idle = 0,
        TouchScroll = 1
    }

    /// <summary>
    /// A row that a list built: header, item, footer, or an expandable list's group or child.
    /// </summary>
    internal class ListRow
    {
        internal string Kind { get; set; }

        internal int Index { get; set; }

        internal int Child { get; set; }

        internal long Id { get; set; }

        internal int Type { get; set; }

        internal View View { get; set; }
    }

    /// <summary>
    /// android.widget.AbsListView: the rows are the list's children, built when the device lays
    /// the screen out after the list changed (the adapter's data, headers, footers, expansion).
    /// </summary>
    public abstract class AbsListView : AdapterView
    {
        IOnScrollListener scrollListener;

        protected AbsListView(Context context) : base(context)
        {
        }

        internal List<ListRow> Rows { get; private set; } = new List<ListRow>();

        internal bool Dirty { get; set; }

        public void SetOnScrollListener(IOnScrollListener listener)
        {
            scrollListener = listener;
        }

        /// <summary>
        /// Every row the adapter gives becomes a child, unlike Android, which creates views only
        /// for the rows on screen.
        /// </summary>
        internal bool LayoutRows()
        {
            if (!Dirty)
            {
                return false;
            }
            Dirty = false;
            var old = Rows;
            RemoveAllViews();
            Rows = BuildRows(row => old.FirstOrDefault(o => o.Kind == row.Kind && o.Index == row.Index && o.Child == row.Child && o.Type == row.Type)?.View);
            Rows.ForEach(r => AddView(r.View));
            return true;
        }

        internal abstract List<ListRow> BuildRows(Func<ListRow, View> convertView);

        /// <summary>
        /// Scrolls to the end: the scroll listener hears that the last row is visible.
        /// </summary>
        internal void ScrollToEnd()
        {
            scrollListener?.OnScrollStateChanged(this, ScrollState.TouchScroll);
            scrollListener?.OnScroll(this, 0, Rows.Count, Rows.Count);
            scrollListener?.OnScrollStateChanged(this, ScrollState.Idle);
        }

        internal class Observer : DataSetObserver
        {
            readonly AbsListView list;

            internal Observer(AbsListView list)
            {
                this.list = list;
            }

            public override void OnChanged() => list.Dirty = true;
        }

        public interface IOnScrollListener
        {
            void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount);

            void OnScrollStateChanged(AbsListView view, [Android.Runtime.GeneratedEnum] ScrollState scrollState);
        }
    }

    /// <summary>
    /// android.widget.ListView: header rows, the adapter's rows, footer rows; header and footer
    /// rows have id -1.
    /// </summary>
    public class ListView : AbsListView
    {
        readonly List<View> headers = new List<View>();
        readonly List<View> footers = new List<View>();
        readonly Observer observer;
        IListAdapter adapter;

        public ListView(Context context) : base(context)
        {
            observer = new Observer(this);
        }

        public IListAdapter Adapter
        {
            get
            {
                return adapter;
            }
            set
            {
                adapter?.UnregisterDataSetObserver(observer);
                adapter = value;
                adapter?.RegisterDataSetObserver(observer);
                Dirty = true;
            }
        }

        public int HeaderViewsCount => headers.Count;

        public int FooterViewsCount => footers.Count;

        public void AddHeaderView(View v)
        {
            headers.Add(v);
            Dirty = true;
        }

        public bool RemoveHeaderView(View v)
        {
            RemoveView(v);
            Dirty = true;
            return headers.Remove(v);
        }

        public void AddFooterView(View v)
        {
            footers.Add(v);
            Dirty = true;
        }

        public bool RemoveFooterView(View v)
        {
            RemoveView(v);
            Dirty = true;
            return footers.Remove(v);
        }

        public void SetSelection(int position)
        {
        }

        internal override List<ListRow> BuildRows(Func<ListRow, View> convertView)
        {
            var rows = headers.Select(h => new ListRow { Kind = "header", Id = -1, View = h }).ToList();
            rows.AddRange(BuildItemRows(convertView));
            rows.AddRange(footers.Select(f => new ListRow { Kind = "footer", Id = -1, View = f }));
            return rows;
        }

        internal virtual IEnumerable<ListRow> BuildItemRows(Func<ListRow, View> convertView)
        {
            for (int i = 0; i < (adapter?.Count ?? 0); i++)
            {
                var row = new ListRow { Kind = "item", Index = i, Id = adapter.GetItemId(i), Type = adapter.GetItemViewType(i) };
                row.View = adapter.GetView(i, convertView(row), this);
                yield return row;
            }
        }
    }

    /// <summary>
    /// android.widget.ExpandableListView: group rows, each followed by its child rows while the
    /// group is expanded.
    /// </summary>
    public class ExpandableListView : ListView
    {
        readonly HashSet<int> expanded = new HashSet<int>();
        readonly Observer observer;
        IExpandableListAdapter adapter;
        IOnGroupClickListener groupClickListener;

        public ExpandableListView(Context context) : base(context)
        {
            observer = new Observer(this);
        }

        public event EventHandler<ChildClickEventArgs> ChildClick;

        public void SetAdapter(IExpandableListAdapter adapter)
        {
            this.adapter?.UnregisterDataSetObserver(observer);
            this.adapter = adapter;
            adapter?.RegisterDataSetObserver(observer);
            Dirty = true;
        }

        public void SetOnGroupClickListener(IOnGroupClickListener onGroupClickListener)
        {
            groupClickListener = onGroupClickListener;
        }

        public bool ExpandGroup(int groupPos)
        {
            Dirty = true;
            return expanded.Add(groupPos);
        }

        public bool CollapseGroup(int groupPos)
        {
            Dirty = true;
            return expanded.Remove(groupPos);
        }

        internal override IEnumerable<ListRow> BuildItemRows(Func<ListRow, View> convertView)
        {
            var typed = adapter as BaseExpandableListAdapter;
            for (int g = 0; g < (adapter?.GroupCount ?? 0); g++)
            {
                var group = new ListRow { Kind = "group", Index = g, Id = adapter.GetGroupId(g), Type = typed?.GetGroupType(g) ?? 0 };
                group.View = adapter.GetGroupView(g, expanded.Contains(g), convertView(group), this);
                yield return group;
                int count = expanded.Contains(g) ? adapter.GetChildrenCount(g) : 0;
                for (int c = 0; c < count; c++)
                {
                    var child = new ListRow { Kind = "child", Index = g, Child = c, Id = adapter.GetChildId(g, c), Type = typed?.GetChildType(g, c) ?? 0 };
                    child.View = adapter.GetChildView(g, c, c == count - 1, convertView(child), this);
                    yield return child;
                }
            }
        }

        /// <summary>
        /// A tap on a group row: the group click listener, else expand or collapse.
        /// </summary>
        internal void ClickGroup(ListRow row)
        {
            if (groupClickListener != null && groupClickListener.OnGroupClick(this, row.View, row.Index, row.Id))
            {
                return;
            }
            if (!CollapseGroup(row.Index))
            {
                ExpandGroup(row.Index);
            }
        }

        internal void ClickChild(ListRow row)
        {
            ChildClick?.Invoke(this, new ChildClickEventArgs(false, this, row.View, row.Index, row.Child, row.Id));
        }

        public interface IOnGroupClickListener
        {
            bool OnGroupClick(ExpandableListView parent, View clickedView, int groupPosition, long id);
        }

        public class ChildClickEventArgs : EventArgs
        {
            public ChildClickEventArgs(bool handled, ExpandableListView parent, View clickedView, int groupPosition, int childPosition, long id)
            {
                Handled = handled;
                Parent = parent;
                ClickedView = clickedView;
                GroupPosition = groupPosition;
                ChildPosition = childPosition;
                Id = id;
            }

            public bool Handled { get; set; }

            public ExpandableListView Parent { get; }

            public View ClickedView { get; }

            public int GroupPosition { get; }

            public int ChildPosition { get; }

            public long Id { get; }
        }
    }

    public interface IListAdapter
    {
        int Count { get; }

        Java.Lang.Object GetItem(int position);

        long GetItemId(int position);

        int GetItemViewType(int position);

        View GetView(int position, View convertView, ViewGroup parent);

        void RegisterDataSetObserver(DataSetObserver observer);

        void UnregisterDataSetObserver(DataSetObserver observer);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        readonly List<DataSetObserver> observers = new List<DataSetObserver>();

        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual int GetItemViewType(int position) => 0;

        public virtual int ViewTypeCount => 1;

        public virtual bool HasStableIds => false;

        public virtual void NotifyDataSetChanged()
        {
            observers.ToList().ForEach(o => o.OnChanged());
        }

        /// <summary>
        /// Registering the same observer twice keeps both entries, and unregistering an unknown one
        /// is ignored, unlike Android, whose BaseAdapter throws IllegalStateException in both
        /// cases.
        /// </summary>
        public void RegisterDataSetObserver(DataSetObserver observer) => observers.Add(observer);

        public void UnregisterDataSetObserver(DataSetObserver observer) => observers.Remove(observer);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }

        public override Java.Lang.Object GetItem(int position) => this[position] as Java.Lang.Object;
    }

    public interface IExpandableListAdapter
    {
        int GroupCount { get; }

        bool HasStableIds { get; }

        int GetChildrenCount(int groupPosition);

        Java.Lang.Object GetGroup(int groupPosition);

        Java.Lang.Object GetChild(int groupPosition, int childPosition);

        long GetGroupId(int groupPosition);

        long GetChildId(int groupPosition, int childPosition);

        View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);

        View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);

        bool IsChildSelectable(int groupPosition, int childPosition);

        void RegisterDataSetObserver(DataSetObserver observer);

        void UnregisterDataSetObserver(DataSetObserver observer);
    }

    public abstract class BaseExpandableListAdapter : Java.Lang.Object, IExpandableListAdapter
    {
        readonly List<DataSetObserver> observers = new List<DataSetObserver>();

        public abstract int GroupCount { get; }

        public abstract bool HasStableIds { get; }

        public abstract int GetChildrenCount(int groupPosition);

        public abstract Java.Lang.Object GetGroup(int groupPosition);

        public abstract Java.Lang.Object GetChild(int groupPosition, int childPosition);

        public abstract long GetGroupId(int groupPosition);

        public abstract long GetChildId(int groupPosition, int childPosition);

        public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);

        public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);

        public abstract bool IsChildSelectable(int groupPosition, int childPosition);

        public virtual int GetGroupType(int groupPosition) => 0;

        public virtual int GetChildType(int groupPosition, int childPosition) => 0;

        public virtual void NotifyDataSetChanged()
        {
            observers.ToList().ForEach(o => o.OnChanged());
        }

        public void RegisterDataSetObserver(DataSetObserver observer) => observers.Add(observer);

        public void UnregisterDataSetObserver(DataSetObserver observer) => observers.Remove(observer);
    }

    /// <summary>
    /// android.widget.CalendarView: a picked date after MaxDate is refused.
    /// </summary>
    public class CalendarView : FrameLayout
    {
        public CalendarView(Context context) : base(context)
        {
        }

        public long MaxDate { get; set; } = new DateTimeOffset(2100, 12, 31, 0, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds();

        public long Date { get; set; } = DateTimeOffset.Now.ToUnixTimeMilliseconds();

        public event EventHandler<DateChangeEventArgs> DateChange;

        internal bool Pick(DateTime date)
        {
            if (date.Date > DateTimeOffset.FromUnixTimeMilliseconds(MaxDate).LocalDateTime.Date)
            {
                return false;
            }
            Date = new DateTimeOffset(date.Date).ToUnixTimeMilliseconds();
            DateChange?.Invoke(this, new DateChangeEventArgs(this, date.Year, date.Month - 1, date.Day));
            return true;
        }

        public class DateChangeEventArgs : EventArgs
        {
            public DateChangeEventArgs(CalendarView view, int year, int month, int dayOfMonth)
            {
                View = view;
                Year = year;
                Month = month;
                DayOfMonth = dayOfMonth;
            }

            public CalendarView View { get; }

            public int Year { get; }

            public int Month { get; }

            public int DayOfMonth { get; }
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    /// <summary>
    /// android.widget.Toast: the device remembers the last one shown.
    /// </summary>
    public class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// The duration and context are ignored.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        public static Toast MakeText(Context context, int resId, ToastLength duration)
        {
            return new Toast(context.GetString(resId));
        }

        public void Show()
        {
            AndroidDevice.Current.ShowToast(text);
        }
    }
}

namespace Android.Webkit
{
    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
    }

    /// <summary>
    /// android.webkit.WebView: keeps the HTML (or URL) it was given; nothing is rendered.
    /// </summary>
    public class WebView : Android.Widget.FrameLayout
    {
        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        internal string Html { get; private set; }

        /// <summary>
        /// Only data is kept, and baseUrl, mimeType, encoding and historyUrl are ignored, unlike
        /// Android, which resolves links against baseUrl and adds historyUrl to the back history.
        /// </summary>
        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            Html = data;
        }
    }
}
