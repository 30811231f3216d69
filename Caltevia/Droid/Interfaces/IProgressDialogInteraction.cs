namespace Caltevia.Droid.Interfaces
{
    /// <summary>
    /// The host's progress indicator, reached by fragments.
    /// </summary>
    public interface IProgressDialogInteraction
    {
        void ShowProgressDialog(string message);
        void DismissProgressDialog();
    }
}
