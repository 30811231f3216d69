// Stand-in for Microsoft.AppCenter, Microsoft.AppCenter.Analytics and Microsoft.AppCenter.Crashes
// (an analytics service, not rebuilt): Start and TrackEvent write to the console.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// appSecret is ignored in this stub; the real AppCenter.Start uses it to identify the app.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            Console.WriteLine($"[AppCenter] started with {string.Join(", ", services.Select(s => s.Name))}");
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var text = properties == null ? string.Empty : string.Join(", ", properties.Select(p => $"{p.Key}: {p.Value}"));
            Console.WriteLine($"[Analytics] {name} {text}");
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
    }
}
