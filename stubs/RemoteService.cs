// Stand-in for the remote service that answers RabbitProxy's calls, which is another program: a
// MassTransit receive endpoint on its own bus that invokes each requested method on the object it
// was given and replies with the JSON of the result and of the ref and out values, or the error.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using JalviNo.RabbitMassTransit;
using MassTransit;
using Newtonsoft.Json;

namespace Stubs
{
    public class RemoteService : IConsumer<IRabbitRequest>
    {
        private readonly object _service;

        public RemoteService(object service)
        {
            _service = service;
        }

        /// <summary>
        /// Starts a bus on rabbitmq://address/virtualHost that serves the queue routeId.
        /// </summary>
        public static IBusControl Start(string address, string virtualHost, string uid, string pwd, string routeId, object service)
        {
            var bus = Bus.Factory.CreateUsingRabbitMq(x =>
            {
                x.Host(new Uri($"rabbitmq://{address}/{virtualHost}"), h =>
                {
                    h.Username(uid);
                    h.Password(pwd);
                });
                x.ReceiveEndpoint(routeId, e => e.Consumer(() => new RemoteService(service)));
            });
            bus.Start();
            return bus;
        }

        public Task Consume(ConsumeContext<IRabbitRequest> context)
        {
            var request = context.Message;
            var formatter = new BinaryFormatter();
            var type = (Type)formatter.Deserialize(new MemoryStream(request.TypeData));
            var parameterTypes = request.Arguments.Select(a => (Type)formatter.Deserialize(new MemoryStream(a.ArgumentType))).ToArray();
            var values = request.Arguments.Select((a, i) => JsonConvert.DeserializeObject(a.ArgumentData, parameterTypes[i].IsByRef ? parameterTypes[i].GetElementType() : parameterTypes[i])).ToArray();
            string data = null;
            Exception error = null;
            try
            {
                data = JsonConvert.SerializeObject(type.GetMethod(request.Method, parameterTypes).Invoke(_service, values));
            }
            catch (Exception e)
            {
                error = (e as TargetInvocationException)?.InnerException ?? e;
            }
            var args = Enumerable.Range(0, values.Length).Where(i => parameterTypes[i].IsByRef).Select(i => JsonConvert.SerializeObject(values[i])).ToList();
            return context.RespondAsync<IRabbitResponse<string>>(new { Data = data, Error = error, Args = args });
        }
    }
}
