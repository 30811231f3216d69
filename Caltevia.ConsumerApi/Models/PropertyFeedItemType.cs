/*
 * Lists the kinds of property feed item as fixed integer codes 1 through 9, keeping None at -1 so
 * no real kind is mistaken for it.
 */
using System.Net.Http;

namespace Caltevia.ConsumerApi.Models
{
    /// <summary>
    /// This should match with DocType id in db
    /// </summary>
    public enum PropertyFeedItemType
    {
        None = -1,
        WelcomePropertyFeed = 1,
        ChatMessageCountPropertyFeed = 2,
        EducationPropertyFeed = 3,
        MilestoneCompletePropertyFeed = 4,
        MilestoneStageCompletePropertyFeed = 5,
        MilestoneDuePropertyFeed = 6,
        MilestoneOverduePropertyFeed = 7,
        ContactCare = 8,
        ContactCareDormant = 9,
    }
}
