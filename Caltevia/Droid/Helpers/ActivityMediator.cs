using System;

namespace Caltevia.Droid.Helpers
{
    /// <summary>
    /// Hands the browser's redirect URI from IdentityServerCallBackActivity to whoever awaits it
    /// (ChromeCalteviaWebView).
    /// </summary>
    public class ActivityMediator
    {
        public event Action<string> ActivityMessageReceived;

        public void Send(string response)
        {
            ActivityMessageReceived?.Invoke(response);
        }
    }
}
