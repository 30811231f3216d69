/*
 * Holds an HTTP status code and a typed result, read-only to callers, and derives a short readable
 * message from the status once at construction.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Caltevia.ConsumerApi
{
    public class WebServiceResponse<T>
    {
        public WebServiceResponse(HttpStatusCode statusCode, T result)
        {
            this.StatusCode = statusCode;
            this.Result = result;
            // The message is computed once here, and no other member sets it, so it stays in step
            // with StatusCode.
            this.StatusCodeMessage = this.GetMessageforStatusCode(statusCode);
        }

        public HttpStatusCode StatusCode
        {
            get; private set;
        }

        public string StatusCodeMessage
        {
            get; private set;
        }

        public T Result
        {
            get; private set;
        }

        /// <summary>
        /// Maps seven specific codes to fixed text and reads no instance state.
        /// </summary>
        public string GetMessageforStatusCode (HttpStatusCode statusCode)
        {
            switch (statusCode)
            {
                case HttpStatusCode.OK:
                    return "Ok";

                case HttpStatusCode.Unauthorized:
                    return "Authorization error.";

                case HttpStatusCode.BadRequest:
                    return "BadRequest: Please provide request parameters.";

                case HttpStatusCode.InternalServerError:
                    return "Internal Server error.";

                case HttpStatusCode.RequestTimeout:
                    return "Connection timed out";

                case HttpStatusCode.ServiceUnavailable:
                    return "Connection error";    

                case HttpStatusCode.NoContent:
                    return "No Content";       

                // Any other code lands here: 404 NotFound, and even 201 Created, yields "Unknown
                // error."
                default:
                    return "Unknown error.";     
            }
        }
    }

    
}
