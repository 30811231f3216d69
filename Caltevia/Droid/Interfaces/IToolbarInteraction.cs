namespace Caltevia.Droid.Interfaces
{
    /// <summary>
    /// The host's toolbar and bottom navigation bar, reached by fragments.
    /// </summary>
    public interface IToolbarInteraction
    {
        void SetToolbarTitle(string title);
        void SetToolbarRightIcon(int? resId);
        void SetToolbarRightText(string resText);
        void DisplayBottomNavMenuBar(bool isVisible);
        void DisplayToolBarBackButton(bool isVisible);
    }
}
