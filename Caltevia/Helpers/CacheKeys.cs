/*
 * Holds the string keys under which cached results are stored, one constant per list or count,
 * each value prefixed with Caltevia.
 */
namespace Caltevia.Helpers
{
    public class CacheKeys
    {
        /// <summary>
        /// Keys are matched by their string value, so every value must stay unique; renaming a
        /// constant is harmless, but changing its string makes lookups miss entries stored under
        /// the old one.
        /// </summary>
        public const string GETCONSUMERCHATGROUPS = "CalteviaGetConsumerChatGroups";
        public const string GETEDUCATIONSECTIONS = "CalteviaGetEducationSections";
        public const string GETEDUCATIONPAGECONTENT = "CalteviaGetEducationPageContent";
        public const string GETCHAT = "CalteviaGetChat";
        public const string GETCHATUSERID = "CalteviaChatUserId";
        public const string GETCONSUMERCHAINSVG = "CalteviaGetConsumerChainSvg";
        public const string GETPROPERTYFEED = "CalteviaGetPropertyFeed";
        public const string GETPROPERTYLIST = "CalteviaPropertyList";
        public const string GETTASKLIST = "CalteviaTaskList";
        public const string GETPENDINGTASKLIST = "CalteviaPendingTaskList";
        public const string GETCOMPLETEDTASKLIST = "CalteviaCompletedTaskList";
        public const string GETUNREADMESSAGECOUNT = "CalteviaUnreadMessageCount";
        public const string GETUNREADPROPERTYFEEDMESSAGECOUNT = "CalteviaUnreadPropertyFeedMessageCount";
        public const string GETUNREADNOTIFICATIONCOUNT = "CalteviaUnreadNotificationCount";
        public const string GETPENDINGTASKCOUNT = "CalteviaPendindTaskCount";
    }
}
