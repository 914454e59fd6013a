using System;
using System.Collections.Generic;

namespace JalviNo.RabbitMassTransit
{
    public interface IRabbitResponse<T>
    {
        T Data { get; }
        Exception Error { get; }
        /// <summary>
        /// The values of the ref and out parameters, in parameter order.
        /// </summary>
        IList<string> Args { get; }
    }
}
