// Stand-in for the Android platform (Xamarin.Android): Android.Views (views, view groups, the
// layout inflater over the app's layout XML, menus) and Android.Views.InputMethods. No pixels or
// measuring: sizes are 0.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Widget;

namespace Android.Views
{
    public class ContextThemeWrapper : ContextWrapper
    {
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public interface IViewParent
    {
        IViewParent Parent { get; }
    }

    /// <summary>
    /// android.view.View: id, visibility, tag and click; a tap from the device calls PerformClick.
    /// </summary>
    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        IOnClickListener clickListener;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public int Id { get; set; } = NoId;

        public ViewStates Visibility { get; set; }

        public IViewParent Parent { get; internal set; }

        public Java.Lang.Object Tag { get; set; }

        public bool Enabled { get; set; } = true;

        public int Height => 0;

        public IBinder WindowToken => null;

        internal int BackgroundResource { get; private set; }

        public event EventHandler Click;

        public bool HasOnClickListeners => clickListener != null || Click != null;

        public void SetOnClickListener(IOnClickListener listener)
        {
            clickListener = listener;
        }

        public bool PerformClick()
        {
            if (clickListener != null)
            {
                clickListener.OnClick(this);
            }
            else if (Click != null)
            {
                Click(this, EventArgs.Empty);
            }
            else
            {
                return false;
            }
            return true;
        }

        public View FindViewById(int id)
        {
            // Looking up NoId here returns the first view in the tree whose Id is still NoId,
            // unlike Android, where FindViewById(NoId) gives null.
            return Find(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)Find(id);
        }

        internal virtual View Find(int id)
        {
            return Id == id ? this : null;
        }

        public void SetBackgroundResource(int resid)
        {
            BackgroundResource = resid;
        }

        public void RequestLayout()
        {
        }

        public interface IOnClickListener
        {
            void OnClick(View v);
        }
    }

    /// <summary>
    /// android.view.ViewGroup: an ordered list of children.
    /// </summary>
    public class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index)
        {
            return index >= 0 && index < children.Count ? children[index] : null;
        }

        public virtual void AddView(View child)
        {
            AddView(child, -1);
        }

        public virtual void AddView(View child, int index)
        {
            if (child.Parent != null)
            {
                // The stub throws InvalidOperationException, where Android throws
                // Java.Lang.IllegalStateException with this same message.
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }
            children.Insert(index < 0 ? children.Count : index, child);
            child.Parent = this;
        }

        public virtual void RemoveView(View view)
        {
            if (children.Remove(view))
            {
                view.Parent = null;
            }
        }

        public virtual void RemoveAllViews()
        {
            children.ForEach(c => c.Parent = null);
            children.Clear();
        }

        internal override View Find(int id)
        {
            return base.Find(id) ?? children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);
        }
    }

    public class KeyEvent : Java.Lang.Object
    {
    }

    /// <summary>
    /// android.view.LayoutInflater over Resources/layout: an element's last dotted name segment
    /// picks the view class of that name; android:id, text, hint, visibility and src are read;
    /// include and merge are followed.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static Dictionary<string, Type> viewTypes;

        LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var element = XDocument.Load(AndroidDevice.Current.ResourceTable.File("layout", resource)).Root;
            // A merge root is added to root even when attachToRoot is false, and a null root fails
            // with NullReferenceException, unlike Android, which throws InflateException unless
            // root is given and attachToRoot is true.
            if (element.Name.LocalName == "merge")
            {
                element.Elements().ToList().ForEach(e => root.AddView(Create(e)));
                return root;
            }
            var view = Create(element);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        View Create(XElement element)
        {
            var table = AndroidDevice.Current.ResourceTable;
            View view;
            if (element.Name.LocalName == "include")
            {
                view = Inflate(table.Reference((string)element.Attribute("layout")), null, false);
            }
            else
            {
                var name = element.Name.LocalName.Split('.').Last();
                // An element naming no known view class becomes a FrameLayout or a plain View in
                // this stub, unlike Android, which throws InflateException.
                var type = ViewType(name) ?? (element.HasElements ? typeof(FrameLayout) : typeof(View));
                view = (View)Activator.CreateInstance(type, Context);
                if (element.Attribute(AndroidNs + "text") != null && view is TextView text)
                {
                    text.Text = table.Text((string)element.Attribute(AndroidNs + "text"));
                }
                if (element.Attribute(AndroidNs + "hint") != null && view is TextView field)
                {
                    field.Hint = table.Text((string)element.Attribute(AndroidNs + "hint"));
                }
                if (element.Attribute(AndroidNs + "src") != null && view is ImageView image)
                {
                    image.SetImageResource(table.Reference((string)element.Attribute(AndroidNs + "src")));
                }
                if (view is ViewGroup group)
                {
                    element.Elements().ToList().ForEach(e => group.AddView(Create(e)));
                }
            }
            var id = (string)element.Attribute(AndroidNs + "id");
            if (id != null)
            {
                view.Id = table.Reference(id);
            }
            switch ((string)element.Attribute(AndroidNs + "visibility"))
            {
                case "invisible":
                    view.Visibility = ViewStates.Invisible;
                    break;
                case "gone":
                    view.Visibility = ViewStates.Gone;
                    break;
            }
            return view;
        }

        static Type ViewType(string name)
        {
            if (viewTypes == null)
            {
                viewTypes = new Dictionary<string, Type>();
                foreach (var type in typeof(View).Assembly.GetTypes().Concat(AndroidDevice.Current.AppAssembly.GetTypes()))
                {
                    if (typeof(View).IsAssignableFrom(type) && !type.IsAbstract)
                    {
                        viewTypes[type.Name] = type;
                    }
                }
            }
            return viewTypes.TryGetValue(name, out var found) ? found : null;
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }

        Java.Lang.ICharSequence TitleFormatted { get; }

        bool IsChecked { get; }

        IMenuItem SetChecked(bool @checked);
    }

    public interface IMenu
    {
        IMenuItem GetItem(int index);

        IMenuItem FindItem(int id);

        int Size();
    }

    /// <summary>
    /// A menu read from Resources/menu: its items' ids and titles.
    /// </summary>
    class Menu : Java.Lang.Object, IMenu
    {
        internal List<MenuItem> Items { get; } = new List<MenuItem>();

        internal static Menu Inflate(int menuRes)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var table = AndroidDevice.Current.ResourceTable;
            var menu = new Menu();
            // Only direct item children are read, unlike Android, which also reads items inside
            // group elements and nested submenus.
            foreach (var item in XDocument.Load(table.File("menu", menuRes)).Root.Elements("item"))
            {
                menu.Items.Add(new MenuItem(table.Reference((string)item.Attribute(android + "id")), table.Text((string)item.Attribute(android + "title"))));
            }
            return menu;
        }

        public IMenuItem GetItem(int index) => Items[index];

        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);

        public int Size() => Items.Count;
    }

    class MenuItem : Java.Lang.Object, IMenuItem
    {
        internal MenuItem(int id, string title)
        {
            ItemId = id;
            Title = title;
        }

        internal string Title { get; }

        public int ItemId { get; }

        public Java.Lang.ICharSequence TitleFormatted => new CharSequence(Title);

        public bool IsChecked { get; private set; }

        public IMenuItem SetChecked(bool @checked)
        {
            IsChecked = @checked;
            return this;
        }
    }

    class CharSequence : Java.Lang.Object, Java.Lang.ICharSequence
    {
        readonly string text;

        internal CharSequence(string text)
        {
            this.text = text;
        }

        public override string ToString() => text;
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Unspecified = 0,
        Done = 6
    }

    public enum HideSoftInputFlags
    {
        None = 0
    }

    /// <summary>
    /// There is no soft keyboard: hiding it does nothing.
    /// </summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            return false;
        }
    }
}
