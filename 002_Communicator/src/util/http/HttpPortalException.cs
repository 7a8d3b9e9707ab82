/*
 * Exception that carries a response string and a header collection along with its message; both
 * stay settable after construction.
 */
using System;
using System.Net;

namespace MelveLin.network
{
    public class HttpPortalException : Exception
    {
        public string PortalResponse { get; set; }

        public WebHeaderCollection Headers { get; set; }

        public HttpPortalException(string message, string portalResponse, WebHeaderCollection headers)
            : base(message)
        {
            PortalResponse = portalResponse;
            Headers = headers;
        }
    }
}
