using System.Net;

namespace SelreDex.Crypto.Http
{
    public class HttpResponseException : ApplicationException
    {
        /// <summary>
        /// This constructor carries the error with status OK.
        /// </summary>
        public HttpResponseException(string error)
            : this(HttpStatusCode.OK, error)
        {
        }

        /// <summary>
        /// The message is the enum name, so NotFound gives "NotFound".
        /// </summary>
        public HttpResponseException(HttpStatusCode statusCode)
            : base(statusCode.ToString())
        {
            StatusCode = statusCode;
        }

        public HttpResponseException(HttpStatusCode statusCode, Exception innerException)
            : base(statusCode.ToString(), innerException)
        {
            this.StatusCode = statusCode;
        }

        public HttpResponseException(HttpStatusCode statusCode, string error)
            : base(error)
        {
            this.StatusCode = statusCode;
        }

        public HttpResponseException(HttpStatusCode statusCode, string error, Exception innerException)
            : base(error, innerException)
        {
            this.StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; private set; }
    }
}
