using System;
using System.Net;
using Caltevia.ConsumerApi;
using Caltevia.ConsumerApi.Models;

namespace Caltevia
{
    /// <summary>
    /// Base of every view model: the data store registered by App.Initialize, the busy flag and the
    /// title, and the event arguments that the view models raise.
    /// </summary>
    public class BaseViewModel
    {
        /// <summary>
        /// Resolved from the service locator on every read rather than held in a field, so it
        /// always returns whatever is registered at that moment.
        /// </summary>
        public IDataStore DataStore => ServiceLocator.Instance.Get<IDataStore>();

        public bool IsBusy { get; set; }

        /// <summary>
        /// Starts as an empty string so a title read before any assignment is never null.
        /// </summary>
        public string Title { get; set; } = string.Empty;

        /// <summary>
        /// Count alone cannot tell an empty result from a failed load; StatusCode carries the
        /// outcome of the request.
        /// </summary>
        public class ItemLoadCompleteEventArgs : EventArgs
        {
            public ItemLoadCompleteEventArgs(int count, HttpStatusCode statusCode)
            {
                Count = count;
                StatusCode = statusCode;
            }

            public int Count { get; }
            public HttpStatusCode StatusCode { get; }
        }

        public class FeedItemLoadCompleteEventArgs : ItemLoadCompleteEventArgs
        {
            public FeedItemLoadCompleteEventArgs(int count, int newSection, HttpStatusCode statusCode) : base(count, statusCode)
            {
                NewSection = newSection;
            }

            public int NewSection { get; }
        }

        public class ItemPostCompleteEventArgs : EventArgs
        {
            public ItemPostCompleteEventArgs(HttpStatusCode statusCode)
            {
                StatusCode = statusCode;
            }

            public HttpStatusCode StatusCode { get; }
        }

        /// <summary>
        /// Adds nothing to its base; the separate type lets a handler tell which milestone call
        /// finished.
        /// </summary>
        public class MilestoneClearEventArgs : ItemPostCompleteEventArgs
        {
            public MilestoneClearEventArgs(HttpStatusCode statusCode) : base(statusCode)
            {
            }
        }

        public class MilestoneCompleteEventArgs : ItemPostCompleteEventArgs
        {
            public MilestoneCompleteEventArgs(HttpStatusCode statusCode) : base(statusCode)
            {
            }
        }

        public class RegisterDeviceForPNCompleteEventArgs : ItemPostCompleteEventArgs
        {
            /// <summary>
            /// Success is reported apart from the status code, so a handler reads the two
            /// separately.
            /// </summary>
            public RegisterDeviceForPNCompleteEventArgs(bool isSuccess, HttpStatusCode statusCode) : base(statusCode)
            {
                IsSuccess = isSuccess;
            }

            public bool IsSuccess { get; }
        }

        public class EducationDetailCompleteEventArgs : ItemPostCompleteEventArgs
        {
            public EducationDetailCompleteEventArgs(HttpStatusCode statusCode, EducationPageContent educationPageContent) : base(statusCode)
            {
                EducationPageContent = educationPageContent;
            }

            public EducationPageContent EducationPageContent { get; }
        }

        public class PropertyChainSvgCompleteEventArgs : ItemPostCompleteEventArgs
        {
            public PropertyChainSvgCompleteEventArgs(HttpStatusCode statusCode, string svg) : base(statusCode)
            {
                Svg = svg;
            }

            public string Svg { get; }
        }
    }
}
