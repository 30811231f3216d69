/*
 * Centralizes the user-facing text. General error and button labels sit at the top level, and
 * nested static classes group strings by screen, such as page titles, welcome, tasks, education
 * and chat. Each entry is a get-only auto-property initialized once when the class is first used,
 * so values stay fixed for the app's lifetime. Several groups also supply HTML prefix and suffix
 * pairs that wrap fetched content into a full page linking a screen-specific stylesheet.
 */
using System;
using System.Collections.Generic;

namespace Caltevia.Helpers
{
    public static class CalteviaContent
    {
        //General Error
        public static string NoMessage { get; } = "No message";
        public static string Error { get; } = "Error";
        public static string LoadingErrorMessage { get; } = "Error in loading data. Please reload.";
        public static string PostErrorMessage { get; } = "Error in message post. Please try again.";
        /// <summary>
        /// CheckConnectionError and NoInternetConnectionError hold the same text but are separate
        /// properties, so editing one leaves the other unchanged; Utility's status-code mappers use
        /// CheckConnectionError.
        /// </summary>
        public static string CheckConnectionError { get; } = "No internet connection. Please try again.";
        public static string NoInternetConnectionError { get; } = "No internet connection. Please try again.";
        /// <summary>
        /// SomethingWrongError differs from SomethingWentWrong only by punctuation; Utility's
        /// status-code mappers return SomethingWentWrong.
        /// </summary>
        public static string SomethingWrongError { get; } = "Something went wrong. Please try again.";
        /// <summary>
        /// Returned by Utility.GetMessageforStatusCode for HTTP 401.
        /// </summary>
        public static string UnauthorizedError { get; } = "Authorization error.";
        public static string TryAgain { get; } = "Try again";
        public static string Reload { get; } = "Reload";
        public static string OK { get; } = "Ok";
        public static string Open { get; } = "Open";
        public static string Cancel { get; } = "Cancel";
        public static string Logout { get; } = "Log out";
        public static string Status { get; } = "Status";
        public static string SomethingWentWrong { get; } = "Something went wrong, please try again.";

        //Page Header Title
        public static class PageTitle
        {
            public static string PropertyList { get; } = "Property List";
            public static string Tasks { get; } = "Tasks";
            public static string PropertyFeed { get; } = "Feed";
            public static string Education { get; } = "Guide";
            public static string PropertyChain { get; } = "Property Chain";
            public static string Chain { get; } = "Chain";
            public static string EducationArticle { get; } = "Guide Article";
            public static string Messages { get; } = "Messages";
            public static string More { get; } = "More";
        }

        public static class Property
        {
            public static string Tasks { get; } = "Tasks";
            public static string Messages { get; } = "Messages";

            public static string Address { get; } = "Address....";
			public static string ChooseAProperty { get; } = "Choose a Property";
            public static string ChooseAPropertyTransaction { get; } = "Please choose the property transaction details you wish to view."; 
            public static string NoPropertyTransactionToChoose { get; } = "You are not currently linked with any properties on caltevia. Please ask your estate agent for more information.";
        }

        //Push Notification Header
        public static class PushNotification
        {
            public static string HeaderTitle { get; } = "Enable notifications";
            public static string Message { get; } = "We would like to inform you when you receive updates from caltevia";
            public static string Enable { get; } = "Enable";
            public static string NotNow { get; } = "Not now";
        }

        //Welcome Screen
        public static class Welcome
        {
            public static string Message { get; } = "Registered before? Please log in";
            public static string Login { get; } = "Login";
            public static string Register { get; } = "Register";
            public static string NotNow { get; } = "Not now";
            public static string Email { get; } = "Email";
            public static string Password { get; } = "Password";
            public static string ConfirmPassword { get; } = "Confirm password";
            public static string PostCode { get; } = "PostCode";
        }

        public static class PropertyFeed
        {
            public static string Congratulation { get; } = "CONGRATULATIONS";
            /// <summary>
            /// NewStage and CompletedStage end in a colon and a space, so a stage name can be
            /// appended directly: NewStage + "Exchange" gives "NEW STAGE: Exchange".
            /// </summary>
            public static string NewStage { get; } = "NEW STAGE: ";
            public static string CompletedStage { get; } = "COMPLETED STAGE: ";
            /// <summary>
            /// The prefix opens html, head and body and links PropertyFeedListItemEducation.css by
            /// a relative href, so the stylesheet is found only if the page is loaded with a base
            /// location holding that file. The suffix closes body and html, and content goes
            /// between them: prefix + "&lt;p&gt;Hi&lt;/p&gt;" + suffix forms a complete page.
            /// </summary>
            public static string EducationListItemHtmlPrefix { get; } = "<html><head> <title>Education</title> <link href=\"PropertyFeedListItemEducation.css\" rel=\"stylesheet\" type=\"text/css\"/></head><body>";
            public static string EducationListItemHtmlSuffix { get; } = "</body></html>";
        }

        //Tasks list view
        public static class TasksList
        {
            public static string HeaderDescription { get; } = "Here is a list of the things you will need to do to complete your move, and when you will need to do them.";
            /// <summary>
            /// Uses typographic quotes around the status names, so the string contains non-ASCII
            /// characters.
            /// </summary>
            public static string HeaderDescriptionNoData { get; } = "There are currently no tasks for you to complete whilst the property is “For Sale”. Upon reaching a “Sale Agreed”, certain tasks will appear for you to action.";
            /// <summary>
            /// ShowAll and ShowLess are already upper case in the strings themselves.
            /// </summary>
            public static string ShowAll { get; } = "SHOW ALL";
            public static string ShowLess { get; } = "SHOW LESS";
            public static string Completed { get; } = "Completed";
            public static string Due { get; } = "Due";
        }

        //Task Information View
        public static class Task
        {
            /// <summary>
            /// Inside CalteviaContent the name Task refers to this nested class and hides other
            /// Task types, so code added here must write System.Threading.Tasks.Task in full.
            /// </summary>
            public static string TaskInformation { get; } = "Task Information";
            public static string MarkAsIncomplete { get; } = "Mark as incomplete";
            public static string MarkAsComplete { get; } = "Mark as complete";
            public static string DateCompleted { get; } = "Date Completed";
            public static string StatusCompleted { get; } = "Completed";
            public static string StatusPending { get; } = "Pending";
            /// <summary>
            /// ClearMilestoneError and CompleteMilestoneError share one text;
            /// Utility.GetTaskErrorMessageforStatusCode returns CompleteMilestoneError for every
            /// failing status except 503.
            /// </summary>
            public static string ClearMilestoneError { get; } = "Error in updating data. Please retry.";
            public static string CompleteMilestoneError { get; } = "Error in updating data. Please retry.";
            public static string NoFutureDate { get; } = "You may not select a future date.";
        }

        //Education View
        public static class Education
        {
            public static string ListHeaderContent { get; } = "This area contains lots of helpful information to help you through the process. Click on a subject to find out more information.";
            public static string ReadMore { get; } = "Read More";
            /// <summary>
            /// Same wrapping pattern as the feed item, but linking EducationDetail.css; prefix and
            /// suffix must be used together or the markup is left unclosed.
            /// </summary>
            public static string DetailHtmlPrefix { get; } = "<html><head> <title>Education</title> <link href=\"EducationDetail.css\" rel=\"stylesheet\" type=\"text/css\"/></head><body>";
            public static string DetailHtmlSuffix { get; } = "</body></html>";
        }

        public static class EducationArticle
        {
            /// <summary>
            /// The matching suffix is named ArticleDetailHtmlSuffix, not ArticleHtmlSuffix, and
            /// this prefix links EducationArticle.css.
            /// </summary>
            public static string ArticleHtmlPrefix { get; } = "<html><head> <title>Education</title> <link href=\"EducationArticle.css\" rel=\"stylesheet\" type=\"text/css\"/></head><body>";
            public static string ArticleDetailHtmlSuffix { get; } = "</body></html>";
        }

        //Setting View
        public static class ChangePassword
        {
            public static string Title { get; } = "Change Password";
            public static string ChangePasswordSuccess { get; } = "Your password has been changed successfully!";
        }

        public static class ChangeEmail
        {
            public static string Title { get; } = "Change Email";
            public static string ChangeEmailSuccess { get; } = "Almost Done. You will receive an email with a link to confirm update.";
        }

        public static class PropertyChain
        {
            /// <summary>
            /// Besides its stylesheet, this prefix loads PropertyChainSvg.js and calls
            /// addSvgAttributes() on body load, so that script must define the function or the call
            /// fails when the page loads.
            /// </summary>
            public static string SvgHtmlPrefix { get; } = "<html><head><title>Property Chain</title><link href=\"PropertyChainSvg.css\" rel=\"stylesheet\" type=\"text/css\"/><script type=\"text/javascript\" src=\"PropertyChainSvg.js\"></script></head><body onload=\"addSvgAttributes()\">";
            public static string SvgHtmlSuffix { get; } = "</body></html>";
        }

        public static class Conversation
        {
            public static string SelectConversation { get; } = "Select the conversation that you wish to view.";
            public static string NoConversationSetup { get; } = "You do not have any group set up for the conversation.";
            public static string TypeYourMessageHere { get; } = "Type your message here...";
        }
    }
}
