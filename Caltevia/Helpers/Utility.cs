/*
 * Turns request timings and HTTP status codes into text and colours for the UI. The status mappers
 * share one shape: OK gives an empty message or white, and ServiceUnavailable gives the connection
 * message or light grey. Every other code falls to a screen-specific failure text or red.
 * GetMessageforStatusCode alone names individual codes.
 */
using System;
using System.Net;

namespace Caltevia.Helpers
{
    public static class Utility
    {
        public const float ErrorLabelHeight = 25f;

        /// <summary>
        /// Truncates to whole seconds, and under one second reports milliseconds instead: 2.7 s ago
        /// gives "2 Second(s)", 0.45 s gives "450 Milliseconds".
        /// </summary>
        public static string TimeTaken(DateTime startTime)
        {
            var timeDiff = (int)(DateTime.Now - startTime).TotalSeconds;
            var timetaken = $"{timeDiff} Second(s)";
            if (timeDiff < 1)
            {
                // The clock is read again here, so the millisecond figure can be slightly larger
                // than the interval tested above; a start time in the future yields a negative
                // count.
                timetaken = $"{(int)(DateTime.Now - startTime).TotalMilliseconds} Milliseconds";
            }
            return timetaken;
        }

        /// <summary>
        /// Covers seven codes with fixed text, taking only the 401 text from CalteviaContent; any
        /// other code, including 404, returns "Unknown error.".
        /// </summary>
        public static string GetMessageforStatusCode(HttpStatusCode statusCode)
        {
            string message;
            switch (statusCode)
            {
                case HttpStatusCode.OK:
                    message = "Ok";
                    break;
                case HttpStatusCode.Unauthorized:
                    message = CalteviaContent.UnauthorizedError;
                    break;
                case HttpStatusCode.BadRequest:
                    message = "BadRequest: Please provide request parameters.";
                    break;
                case HttpStatusCode.InternalServerError:
                    message = "Internal server error.";
                    break;
                case HttpStatusCode.RequestTimeout:
                    message = "Connection timed out";
                    break;
                case HttpStatusCode.ServiceUnavailable:
                    message = "Connection error";
                    break;
                case HttpStatusCode.NoContent:
                    message = "No content";
                    break;
                default:
                    message = "Unknown error.";
                    break;
            }

            return message;
        }

        /// <summary>
        /// Unlike GetMessageforStatusCode, 401 and timeouts get the generic SomethingWentWrong text
        /// here; only 503 has its own connection message.
        /// </summary>
        public static string GetErrorMessageforStatusCode(HttpStatusCode statusCode)
        {
            string message;
            switch (statusCode)
            {
                case HttpStatusCode.OK:
                    message = string.Empty;
                    break;
                case HttpStatusCode.ServiceUnavailable:
                    message = CalteviaContent.CheckConnectionError;
                    break;
                default:
                    message =  CalteviaContent.SomethingWentWrong;
                    break;
            }

            return message;
        }

        /// <summary>
        /// Same mapping with LoadingErrorMessage as the fallback; GetPostErrorMessageforStatusCode
        /// does the same with PostErrorMessage.
        /// </summary>
        public static string GetLoadingErrorMessageforStatusCode(HttpStatusCode statusCode)
        {
            string message;
            switch (statusCode)
            {
                case HttpStatusCode.OK:
                    message = string.Empty;
                    break;
                case HttpStatusCode.ServiceUnavailable:
                    message = CalteviaContent.CheckConnectionError;
                    break;
                default:
                    message = CalteviaContent.LoadingErrorMessage;
                    break;
            }

            return message;
        }

        public static string GetPostErrorMessageforStatusCode(HttpStatusCode statusCode)
        {
            string message;
            switch (statusCode)
            {
                case HttpStatusCode.OK:
                    message = string.Empty;
                    break;
                case HttpStatusCode.ServiceUnavailable:
                    message = CalteviaContent.CheckConnectionError;
                    break;
                default:
                    message = CalteviaContent.PostErrorMessage;
                    break;
            }

            return message;
        }

        public static string GetTaskErrorMessageforStatusCode(HttpStatusCode statusCode)
        {
            string message;
            switch (statusCode)
            {
                case HttpStatusCode.OK:
                    message = string.Empty;
                    break;
                case HttpStatusCode.ServiceUnavailable:
                    message = CalteviaContent.CheckConnectionError;
                    break;
                default:
                    message = CalteviaContent.Task.CompleteMilestoneError;
                    break;
            }

            return message;
        }

        /// <summary>
        /// Pairs with the message mappers: a 503 shows the connection text on light grey, other
        /// failures show red, and OK gives white.
        /// </summary>
        public static Color GetErrorBGColorforStatusCode(HttpStatusCode statusCode)
        {
            Color color;
            switch (statusCode)
            {
                case HttpStatusCode.OK:
                    color = CalteviaColor.WHITE;
                    break;
                case HttpStatusCode.ServiceUnavailable:
                    color = CalteviaColor.LIGHTGREY;
                    break;
                default:
                    color = CalteviaColor.RED;
                    break;
            }

            return color;
        }
    }
}
