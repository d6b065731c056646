/*
 * Exception that carries an HTTP status code; its message is the status code's name unless an
 * explicit error text is given.
 */
using System.Net;

namespace SelreDex.Crypto.Http
{
    public partial class HttpResponseException : ApplicationException
    {
        public HttpResponseException(HttpStatusCode statusCode)
            : base(statusCode.ToString())
        {
            // Both properties receive the same code in every constructor.
            StatusCode = statusCode;
            HttpStatusCode = statusCode;
        }

        public HttpResponseException(HttpStatusCode statusCode, Exception innerException)
            : base(statusCode.ToString(), innerException)
        {
            this.StatusCode = statusCode;
            this.HttpStatusCode = statusCode;
        }

        public HttpResponseException(HttpStatusCode statusCode, string error, Exception innerException)
            : base(error, innerException)
        {
            this.StatusCode = statusCode;
            this.HttpStatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; private set; }
    }
}
