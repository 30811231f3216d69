// Stand-in for the Android platform (Xamarin.Android): Android.Content, Android.Content.Res,
// Android.Content.PM, Android.OS, Android.Net and Android.Database.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.OS;
using Android.StandIn;

namespace Android.Content
{
    /// <summary>
    /// android.content.Context: resources, strings, system services and starting activities, all
    /// served by the device.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string NotificationService = "notification";

        public virtual Res.Resources Resources => AndroidDevice.Current.Resources;

        public string GetString(int resId)
        {
            return Resources.GetString(resId);
        }

        public virtual void StartActivity(Intent intent)
        {
            AndroidDevice.Current.StartActivity(intent);
        }

        /// <summary>
        /// Only the input method and notification names give a service in this stub, and each call
        /// builds a new manager; any other name gives null, whereas Android also serves its other
        /// system services.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case InputMethodService:
                    return new Android.Views.InputMethods.InputMethodManager();
                case NotificationService:
                    return new Android.App.NotificationManager();
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// android.content.ContextWrapper.
    /// </summary>
    public class ContextWrapper : Context
    {
        public ContextWrapper()
        {
        }

        /// <summary>
        /// Both handle arguments are ignored in this stub, whereas Xamarin.Android wraps the given
        /// Java object.
        /// </summary>
        public ContextWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTask = 0x8000,
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000
    }

    /// <summary>
    /// android.content.Intent: action, data, categories, flags, extras and (for explicit intents)
    /// the target activity type.
    /// </summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        readonly List<string> categories = new List<string>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>
        /// The context is ignored here and only the activity type is kept, whereas Android also
        /// takes the package name for the component from it.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        internal Type ComponentType { get; set; }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string DataString => Data?.ToString();

        public ActivityFlags Flags { get; set; }

        public Bundle Extras { get; private set; }

        public Intent AddCategory(string category)
        {
            categories.Add(category);
            return this;
        }

        public bool HasCategory(string category)
        {
            return categories.Contains(category);
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        Intent Put(string name, object value)
        {
            Extras = Extras ?? new Bundle();
            Extras.Values[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, int value) => Put(name, value);

        public Intent PutExtra(string name, bool value) => Put(name, value);

        public bool HasExtra(string name)
        {
            return Extras?.ContainsKey(name) == true;
        }

        public string GetStringExtra(string name)
        {
            return Extras?.GetString(name);
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return Extras?.GetInt(name, defaultValue) ?? defaultValue;
        }

        public bool GetBooleanExtra(string name, bool defaultValue)
        {
            return Extras?.GetBoolean(name, defaultValue) ?? defaultValue;
        }

        /// <summary>
        /// Categories, flags and extras are left out here and cmp shows only the type's name,
        /// whereas Android's text also lists categories and flags and names the component as
        /// package/class.
        /// </summary>
        public override string ToString()
        {
            return "Intent { " + (Action != null ? "act=" + Action + " " : "") + (Data != null ? "dat=" + Data + " " : "")
                + (ComponentType != null ? "cmp=" + ComponentType.Name + " " : "") + "}";
        }
    }

    /// <summary>
    /// android.content.IntentFilter: actions only.
    /// </summary>
    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> actions = new List<string>();

        public IntentFilter(string action)
        {
            actions.Add(action);
        }

        public bool HasAction(string action)
        {
            return actions.Contains(action);
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    public interface IDialogInterface
    {
        void Cancel();

        void Dismiss();
    }

    public interface IDialogInterfaceOnShowListener
    {
        void OnShow(IDialogInterface dialog);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// android.content.res.Resources over the app's Resources/values files.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        readonly ResourceTable table;

        internal Resources(ResourceTable table)
        {
            this.table = table;
        }

        public string GetString(int id)
        {
            return table.StringValue(id);
        }

        public bool GetBoolean(int id)
        {
            return bool.Parse(table.Value(id).Trim());
        }

        /// <summary>
        /// A color value (#RGB, #ARGB, #RRGGBB or #AARRGGBB) as an ARGB int.
        /// </summary>
        internal int GetColorValue(int id)
        {
            var hex = table.Value(id).Trim().TrimStart('#');
            if (hex.Length <= 4)
            {
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            }
            if (hex.Length == 6)
            {
                hex = "ff" + hex;
            }
            return (int)uint.Parse(hex, NumberStyles.HexNumber);
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }
}

namespace Android.OS
{
    /// <summary>
    /// android.os.Bundle: typed key/value pairs.
    /// </summary>
    public sealed class Bundle : Java.Lang.Object
    {
        internal Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public bool ContainsKey(string key) => Values.ContainsKey(key);

        public void PutString(string key, string value) => Values[key] = value;

        public string GetString(string key) => Values.TryGetValue(key, out var value) ? value as string : null;

        public void PutInt(string key, int value) => Values[key] = value;

        public int GetInt(string key) => GetInt(key, 0);

        public int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var value) && value is int i ? i : defaultValue;

        public bool GetBoolean(string key, bool defaultValue) => Values.TryGetValue(key, out var value) && value is bool b ? b : defaultValue;
    }

    public enum BuildVersionCodes
    {
        O = 26,
        P = 28
    }

    /// <summary>
    /// android.os.Build: the device runs Android P.
    /// </summary>
    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public interface IBinder
    {
    }
}

namespace Android.Net
{
    /// <summary>
    /// android.net.Uri: the text with its scheme and host.
    /// </summary>
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public string Scheme => text.Contains(':') ? text.Substring(0, text.IndexOf(':')) : null;

        public string Host
        {
            get
            {
                int start = text.IndexOf("://", StringComparison.Ordinal);
                if (start < 0)
                {
                    return null;
                }
                var rest = text.Substring(start + 3);
                int end = rest.IndexOfAny(new[] { '/', '?', '#', ':' });
                return end < 0 ? rest : rest.Substring(0, end);
            }
        }

        public override string ToString()
        {
            return text;
        }
    }
}

namespace Android.Database
{
    public class DataSetObserver : Java.Lang.Object
    {
        public virtual void OnChanged()
        {
        }
    }
}
