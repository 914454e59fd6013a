using JalviNo.RabbitMassTransit;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using MassTransit;

namespace JalviNo.Common.RabbitMq
{
    /// <summary>
    /// Static registry of one started bus per virtual host name; all members share the process-wide
    /// Hosts map.
    /// </summary>
    public class RabbitMqManager
    {
        static object _lock = new object();
        static ConcurrentDictionary<string, RabbitVirtualHost> Hosts = new ConcurrentDictionary<string, RabbitVirtualHost>();
        public static void CreateRabbitMqBus(string address,string virutalHost,string uid,string pwd)
        {
            var realRabbitMQHost = string.IsNullOrEmpty(virutalHost) ? address : $"{address}/{virutalHost}";
            var vHost = new RabbitVirtualHost()
            {
                Pwd = pwd,
                Uid = uid,
                VirutalHost = virutalHost,
            };

            // Repeated calls for an already registered virtual host do nothing, so new credentials
            // or addresses for that name are ignored.
            if (!Hosts.Keys.Contains(virutalHost))
            {
                realRabbitMQHost = $"rabbitmq://{realRabbitMQHost}";
                vHost.RabbitchannelUrl = realRabbitMQHost;
                var busControler = Bus.Factory.CreateUsingRabbitMq(x =>
                {
                    x.Host(new Uri(realRabbitMQHost), h =>
                    {
                        h.Username(uid);
                        h.Password(pwd);
                    });
                });

                // If Start throws, the host is not added and the caller gets the error.
                busControler.Start();
                vHost.BusControler = busControler;
                // The map key is the virtual host name, which CreateRequestClient matches
                // against VirutalHost.
                Hosts.TryAdd(virutalHost, vHost);

            }
       

        }
        internal static IRequestClient<IRabbitRequest> CreateRequestClient(string virtualName, string queueId, int timespan)
        {
            lock (_lock)
            {
                // Lookup scans values by VirutalHost rather than indexing by key.
                var div = Hosts.Values.FirstOrDefault(f => f.VirutalHost == virtualName);
                if(div==null)
                    throw new NotImplementedException("Rabbit请求服务创建失败");
                if(string.IsNullOrEmpty(queueId))
                    throw new ArgumentNullException("Rabbit请求信道不允许为空");

                var sendUri = new Uri((div.RabbitchannelUrl.EndsWith("/") ? div.RabbitchannelUrl : div.RabbitchannelUrl + "/") + queueId);
                // The timeout is in seconds.
                return div.BusControler.CreateRequestClient<IRabbitRequest>(sendUri, TimeSpan.FromSeconds(timespan));
            }
          
        }

        internal static IRabbitResponse<string> PostRabbitRequest(IRabbitRequest reqData,int timeSpan=10)
        {
            var client = CreateRequestClient(reqData.VirtualHost, reqData.RouteId, timeSpan);
            // Blocks the calling thread until the reply arrives or the request times out.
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
                // Each bus gets up to ten seconds to stop; a failing stop does not prevent the
                // others.
                Hosts.Values.ToList().ForEach(host => {

                    if (host.BusControler!=null)
                    {
                        try
                        {
                            host.BusControler.Stop(TimeSpan.FromSeconds(10));
                        }
                        catch(Exception ex)
                        { }
                    }
                });
                // Clearing lets CreateRabbitMqBus start fresh buses for the same names afterwards.
                Hosts.Clear();
            }

        }
    }

    internal class RabbitVirtualHost
    {
        public string VirutalHost { get; set; }
        public string Uid { get; set; }
        public string Pwd { get; set; }
        public IBusControl BusControler { get; set; }
        public string RabbitchannelUrl { get; set; }
    }
}
