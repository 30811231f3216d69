namespace Caltevia.DataObjects
{
    /// <summary>
    /// The user's answer to the notification opt-in page, stored as an int in the settings.
    /// SendTokenOnServerAsync registers only in state 0, so Enabled must stay 0; Unknown is the
    /// stored default and opens the opt-in page.
    /// </summary>
    public enum PushNotificationState
    {
        Enabled = 0,
        Disabled = 1,
        Unknown = 2
    }
}
