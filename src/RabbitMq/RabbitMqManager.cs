/*
 * Keeps one started MassTransit RabbitMQ bus per virtual host in a static concurrent map shared by
 * all callers. CreateRabbitMqBus must run for a virtual host before any request names it.
 * PostRabbitRequest then finds that host by the request's VirtualHost, sends to the host URL plus
 * the route id, and blocks until a reply arrives. StopRabbitMqlBus stops every bus and empties the
 * map, after which buses can be created again.
 */
using JalviNo.RabbitMassTransit;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using MassTransit;

namespace JalviNo.Common.RabbitMq
{
    public class RabbitMqManager
    {
        static object _lock = new object();
        static ConcurrentDictionary<string, RabbitVirtualHost> Hosts = new ConcurrentDictionary<string, RabbitVirtualHost>();
        public static void CreateRabbitMqBus(string address,string virtualHost,string uid,string pwd)
        {
            var realRabbitMQHost = string.IsNullOrEmpty(virtualHost) ? address : $"{address}/{virtualHost}";
            var vHost = new RabbitVirtualHost()
            {
                Pwd = pwd,
                Uid = uid,
                VirtualHost = virtualHost,
            };

            // A repeat call for a virtual host already present creates no bus, and the first
            // call's credentials stay in use.
            if (!Hosts.Keys.Contains(virtualHost))
            {
                realRabbitMQHost = $"rabbitmq://{realRabbitMQHost}";
                vHost.RabbitChannelUrl = realRabbitMQHost;
                var busControl = Bus.Factory.CreateUsingRabbitMq(x =>
                {
                    x.Host(new Uri(realRabbitMQHost), h =>
                    {
                        h.Username(uid);
                        h.Password(pwd);
                    });
                });

                // If Start throws, the host is not added and the caller gets the error.
                busControl.Start();
                vHost.BusControl = busControl;
                // The map key is the virtual host name, which CreateRequestClient matches
                // against VirtualHost.
                Hosts.TryAdd(virtualHost, vHost);

            }
       

        }
        internal static IRequestClient<IRabbitRequest> CreateRequestClient(string virtualName, string queueId, int timeoutSeconds)
        {
            lock (_lock)
            {
                // Lookup scans values by VirtualHost rather than indexing by key.
                var host = Hosts.Values.FirstOrDefault(f => f.VirtualHost == virtualName);
                // Raised when no bus was created for this virtual host name.
                if(host==null)
                    throw new NotImplementedException("Rabbit请求服务创建失败");
                if(string.IsNullOrEmpty(queueId))
                    throw new ArgumentNullException("Rabbit请求信道不允许为空");

                var sendUri = new Uri((host.RabbitChannelUrl.EndsWith("/") ? host.RabbitChannelUrl : host.RabbitChannelUrl + "/") + queueId);
                return host.BusControl.CreateRequestClient<IRabbitRequest>(sendUri, TimeSpan.FromSeconds(timeoutSeconds));
            }
          
        }

        internal static IRabbitResponse<string> PostRabbitRequest(IRabbitRequest reqData,int timeoutSeconds=10)
        {
            var client = CreateRequestClient(reqData.VirtualHost, reqData.RouteId, timeoutSeconds);
            // Blocks on the task with Result, so a timeout or a fault reaches the caller wrapped
            // in an AggregateException.
            var response = client.GetResponse<IRabbitResponse<string>>(reqData).Result;
            return response.Message;
        }


        /// <summary>
        /// 终止服务
        /// </summary>
        public static void StopRabbitMqlBus()
        {
            if (Hosts.Count > 0)
            {
                Hosts.Values.ToList().ForEach(host => {

                    if (host.BusControl!=null)
                    {
                        // Each bus gets up to 10 seconds to stop. Errors are swallowed so that the
                        // remaining buses are still stopped.
                        try
                        {
                            host.BusControl.Stop(TimeSpan.FromSeconds(10));
                        }
                        catch(Exception ex)
                        { }
                    }
                });
                // Emptying the map lets a later CreateRabbitMqBus build a fresh bus for the same
                // virtual host.
                Hosts.Clear();
            }

        }
    }

    /// <summary>
    /// Holds the connection details and the started bus for one virtual host.
    /// </summary>
    internal class RabbitVirtualHost
    {
        public string VirtualHost { get; set; }
        public string Uid { get; set; }
        public string Pwd { get; set; }
        public IBusControl BusControl { get; set; }
        public string RabbitChannelUrl { get; set; }
    }
}
