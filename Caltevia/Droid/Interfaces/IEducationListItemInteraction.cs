namespace Caltevia.Droid.Interfaces
{
    /// <summary>
    /// Read More on a guide section row.
    /// </summary>
    public interface IEducationListItemInteraction
    {
        void ReadMoreClick(int position);
    }
}
