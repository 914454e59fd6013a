/*
 * Holds a request message that is mutable once built, with defaults so that a parameterless call
 * needs only a route.
 */
using System.Collections.Generic;

namespace JalviNo.RabbitMassTransit
{
    public class RabbitRequest : IRabbitRequest
    {
        public RabbitRequest(string routeId)
        {
            RouteId = routeId;
        }

        public string RouteId { get; set; }
        public string VirtualHost { get; set; }
        public byte[] TypeData { get; set; }
        public string Method { get; set; }
        /// <summary>
        /// Starts empty, so a call without arguments sends an empty list rather than null.
        /// </summary>
        public IList<InvokeArgument> Arguments { get; set; } = new List<InvokeArgument>();
        /// <summary>
        /// Defaults to waiting 10 seconds for the reply.
        /// </summary>
        public int TimeOut { get; set; } = 10;
    }
}
