/*
 * Builds interface proxies with no target, where every call goes through a new
 * RabbitMqInvokerInterceptor bound to one route id and virtual host. The static ProxyGenerator is
 * reused for every proxy.
 */
using System;
using Castle.DynamicProxy;
using JalviNo.Common.RabbitMq;
using JalviNo.RabbitMassTransit;

namespace JalviNo.Common
{
    public static class RabbitProxy
    {
        private static readonly ProxyGenerator _generator = new ProxyGenerator();

        /// <summary>
        /// T must be an interface, because the proxy is created without a target; routeId and
        /// virtualChannel must both be non-empty.
        /// </summary>
        public static T CreateProxyAgent<T>(String virtualChannel, String routeId, Action<RabbitRequest> paramInvoke = null) where T : class
        {
            if (String.IsNullOrEmpty(routeId))
            {
                throw new ArgumentNullException("QueueID is null 无法创建代理");
            }
            if (String.IsNullOrEmpty(virtualChannel))
            {
                throw new ArgumentNullException("Channel is null 无法创建代理");
            }
            var rpcInterceptor = new RabbitMqInvokerInterceptor(routeId, virtualChannel)
            {
                BeforeInvokeAction = paramInvoke
            };
            var interceptors = new IInterceptor[] {rpcInterceptor};

            var instance = _generator.CreateInterfaceProxyWithoutTarget(typeof(T), interceptors) as T;
            if (instance == null)
            {
                throw new InvalidOperationException("本地服务创建远程Rabbit代理失败!");
            }
            return instance;
        }

        public static T CreateProxyAgent<T>(String virtualChannel, Func<String> func) where T : class
        {
            // The route id is computed once, when the proxy is created; this overload sets no
            // BeforeInvokeAction.
            var routeId = func();
            return CreateProxyAgent<T>(virtualChannel, routeId);
        }
    }
}
