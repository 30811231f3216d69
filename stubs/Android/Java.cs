// Stand-in for Xamarin.Android's Java.Lang, Java.Util and Android.Runtime types: plain .NET
// objects, no Java VM behind them.
using System;

namespace Java.Lang
{
    /// <summary>
    /// Base of every platform object; the handle constructor exists for the app's
    /// (IntPtr, JniHandleOwnership) constructors and ignores its arguments.
    /// </summary>
    public class Object : IDisposable
    {
        public Object()
        {
        }

        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>
    /// Java's CharSequence; the stand-in's own values wrap a string.
    /// </summary>
    public interface ICharSequence
    {
    }
}

namespace Java.Util
{
    /// <summary>
    /// java.util.Calendar: only the current time.
    /// </summary>
    public class Calendar : Java.Lang.Object
    {
        public static Calendar Instance => new Calendar();

        public long TimeInMillis { get; set; } = DateTimeOffset.Now.ToUnixTimeMilliseconds();
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    /// <summary>
    /// Marks enum parameters that the Xamarin bindings generated.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }
}
