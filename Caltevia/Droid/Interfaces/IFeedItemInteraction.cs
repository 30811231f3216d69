namespace Caltevia.Droid.Interfaces
{
    /// <summary>
    /// Taps inside feed cards: an education card's Read More and a due milestone's info icon.
    /// </summary>
    public interface IFeedItemInteraction
    {
        void FeedEducationReadMoreClick(int groupPosition, int childPosition);
        void FeedMilestoneInfoClick(int groupPosition, int childPosition);
    }
}
