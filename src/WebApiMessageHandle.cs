/*
 * Delegating handler that passes every request to the next handler unchanged and returns its
 * response. SendError builds a response with a plain-text body and a given status code.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace JalviNo.Common
{
    //消息处理拦截器
    public class WebApiMessageHandle : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            return await base.SendAsync(request, cancellationToken);
        }

        private HttpResponseMessage SendError(string error, HttpStatusCode code)
        {
            return new HttpResponseMessage
            {
                Content = new StringContent(error),
                StatusCode = code
            };
        }
    }
}
