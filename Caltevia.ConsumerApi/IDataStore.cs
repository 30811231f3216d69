using Caltevia.ConsumerApi.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Caltevia.ConsumerApi
{
    /// <summary>
    /// Contract for every call the app makes to the consumer API. Results come wrapped in
    /// WebServiceResponse, so callers check that wrapper rather than expecting exceptions.
    /// </summary>
    public interface IDataStore
    {
        /// <summary>
        /// set access token
        /// </summary>
        /// <param name="acessToken">the acess token</param>
        void SetAccessToken(string acessToken);

        /// <summary>
        /// Get Consumer Properties
        /// </summary>
        /// <returns></returns>
        Task<WebServiceResponse<List<ConsumerProperty>>> GetConsumerProperties();

        /// <summary>
        /// Get Consumer chat group
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns></returns>
        Task<WebServiceResponse<List<ChatGroup>>> GetConsumerChatGroups(int projectId);

        /// <summary>
        /// Get Consumer chat group given group id
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="groupId"></param>
        /// <returns></returns>
        Task<WebServiceResponse<ChatGroup>> GetConsumerChatGroups(int projectId, int groupId);

        /// <summary>
        /// Get Chat
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="groupId"></param>
        /// <param name="unreadOnly"></param>
        /// <returns></returns>
        Task<WebServiceResponse<ChatDetail>> GetChat(int projectId, int groupId, bool unreadOnly);

        /// <summary>
        /// Get Pending Task Count
        /// </summary>
        /// <returns></returns>
        Task<WebServiceResponse<List<PendingTaskCount>>> GetPendingTaskCount();
        /// <summary>
        /// Same count narrowed to one project, returned as a single item instead of a list.
        /// </summary>
        Task<WebServiceResponse<PendingTaskCount>> GetPendingTaskCount(int projectId);

        /// <summary>
        /// Get Unread Message Count
        /// </summary>
        /// <returns></returns>
        Task<WebServiceResponse<List<UnreadMessageCount>>> GetUnreadMessageCount();
        /// <summary>
        /// Single-project overload; the parameterless version returns one entry per project.
        /// </summary>
        Task<WebServiceResponse<UnreadMessageCount>> GetUnreadMessageCount(int projectId);

        /// <summary>
        /// Get Unread Property Feed Message Count
        /// </summary>
        /// <returns></returns>
        Task<WebServiceResponse<List<UnreadPropertyFeedMessageCount>>> GetUnreadPropertyFeedMessageCount();
        /// <summary>
        /// Single-project overload of the feed unread count, returning one item rather than a list.
        /// </summary>
        Task<WebServiceResponse<UnreadPropertyFeedMessageCount>> GetUnreadPropertyFeedMessageCount(int projectId);

        /// <summary>
        /// Get Unread Notification Count
        /// </summary>
        /// <returns>unread notification count</returns>
        Task<WebServiceResponse<UnreadNotificationCount>> GetUnreadNotificationCount();

        /// <summary>
        /// Gets Consumr Chain as svg
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns></returns>
        Task<WebServiceResponse<string>> GetConsumerChainSvg(int projectId);

        /// <summary>
        /// Get Property Feed
        /// </summary>
        /// <param name="projectId">the project id</param>
        /// <returns>Returns the Property Feed or null for error</returns>
        Task<WebServiceResponse<PropertyFeed>> GetPropertyFeed(int projectId);

        /// <summary>
        /// Get Property Feed for range
        /// </summary>
        /// <param name="projectId">the project id</param>
        /// <param name="startDae">start date</param>
        /// <param name="endDate">end date</param>
        /// <returns>Returns the Property Feed or null for error</returns>
        Task<WebServiceResponse<PropertyFeed>> GetPropertyFeed(int projectId, string startDae, string endDate);

        /// <summary>
        /// Get education Sections
        /// </summary>
        /// <returns>Returns the education sections</returns>
        Task<WebServiceResponse<List<EducationSection>>> GetEducationSections();

        /// <summary>
        /// Gets a short version of the education page content
        /// </summary>
        /// <param name="pageId">the page id</param>
        /// <returns>Returns the an short education Page Content on success or null on error</returns>
        Task<WebServiceResponse<EducationPageContent>> GetEducationPageShortContent(string pageId);

        /// <summary>
        /// Gets the education page content
        /// </summary>
        /// <param name="pageId">the page id</param>
        /// <returns>Returns the an full education Page Content on success or null on error</returns>
        Task<WebServiceResponse<EducationPageContent>> GetEducationPageContent(string pageId);

        /// <summary>
        ///  Post Chat Message 
        /// </summary>
        /// <param name="postMessage">the message</param>
        /// <returns>true on pass </returns>
        Task<WebServiceResponse<bool>> PostChatMessage(PostMessage postMessage);

        /// <summary>
        /// Get Milestone Protgression Indicator
        /// </summary>
        Task<WebServiceResponse<List<MilestoneProgressionIndicator>>> GetMilestoneProgressionIndicator();
        /// <summary>
        /// Indicator for one project; the parameterless overload returns a list across projects.
        /// </summary>
        Task<WebServiceResponse<MilestoneProgressionIndicator>> GetMilestoneProgressionIndicator(int projectId);

        /// <summary>
        /// Get Milestones
        /// </summary>
        /// <returns></returns>
        Task<WebServiceResponse<Milestones>> GetMilestones(int projectId);

        /// <summary>
        /// Patch
        /// </summary>
        /// <param name="milestone"></param>
        /// <returns></returns>
        Task<WebServiceResponse<string>> PatchMilestones(MilestonesPatch milestone);

        /// <summary>
        /// Clear Milestone
        /// </summary>
        /// <param name="milestone"></param>
        /// <returns></returns>
        Task<WebServiceResponse<string>> ClearMilestone(CalteviaMilestoneClearUpdate milestone);

        /// <summary>
        /// Complete
        /// </summary>
        /// <param name="milestone"></param>
        /// <returns></returns>
        Task<WebServiceResponse<string>> CompleteMilestone(CalteviaMilestoneCompleteUpdate milestone);

        /// <summary>
        /// Register Token for Push Notifications
        /// </summary>
        /// <param name="registerForPushNotificationModel"></param>
        /// <returns></returns>
        Task<WebServiceResponse<bool>> RegisterDeviceForPushNotifications(RegisterForPushNotificationModel registerForPushNotificationModel);

        /// <summary>
        /// Deregister Token for Push Notifications
        /// </summary>
        /// <param name="registerForPushNotificationModel"></param>
        /// <returns></returns>
        Task<WebServiceResponse<bool>> DeregisterDeviceForPushNotifications(RegisterForPushNotificationModel registerForPushNotificationModel);
    }
}
