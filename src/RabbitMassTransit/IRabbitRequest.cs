using System.Collections.Generic;

namespace JalviNo.RabbitMassTransit
{
    /// <summary>
    /// The message that RabbitMqManager sends to the queue named RouteId.
    /// </summary>
    public interface IRabbitRequest
    {
        string RouteId { get; }
        string VirtualHost { get; }
        /// <summary>
        /// The binary-serialized interface type that declares Method.
        /// </summary>
        byte[] TypeData { get; }
        string Method { get; }
        IList<InvokeArgument> Arguments { get; }
        /// <summary>
        /// Seconds to wait for the reply.
        /// </summary>
        int TimeOut { get; }
    }
}
