namespace Caltevia.Droid.Interfaces
{
    /// <summary>
    /// Taps on a property row: the row itself, its messages count or its tasks count.
    /// </summary>
    public interface IPropertyListItemInteraction
    {
        void PropertyViewClick(int position);
        void MessageViewClick(int position);
        void TaskViewClick(int position);
    }
}
