/*
 * Tests the RabbitMQ proxy against a live broker, whose settings come from environment variables
 * with local fallbacks. The round-trip test creates the client bus and a serving bus on
 * "calculator", calls through the proxy, and stops both buses in finally. The remaining tests need
 * no bus: they cover argument validation, the hook that sees each request before it is sent, and
 * the refusal of stream types.
 */
using System;
using System.IO;
using JalviNo.Common;
using JalviNo.Common.RabbitMq;
using JalviNo.RabbitMassTransit;
using MassTransit;
using MassTransit.RabbitMqTransport;
using Example;
using Stubs;
using Xunit;

namespace BackEnd.Tests
{
    public class RabbitProxyTests
    {
        /// <summary>
        /// Returns and accepts a stream, to check that the proxy refuses stream types in either
        /// position.
        /// </summary>
        public interface IFiles
        {
            MemoryStream Open();
            void Save(MemoryStream stream);
        }

        // Settings that point at this machine's RabbitMQ; tests/run sets them.
        private static string Setting(string name, string fallback)
        {
            // The environment variable wins; the fallback applies only when it is unset.
            return Environment.GetEnvironmentVariable(name) ?? fallback;
        }

        [Fact]
        public void CallsAnInterfaceMethodOnTheRemoteService()
        {
            string address = Setting("RABBITMQ_ADDRESS", "localhost"), vhost = Setting("RABBITMQ_VHOST", "backend-tests");
            string uid = Setting("RABBITMQ_USER", "guest"), pwd = Setting("RABBITMQ_PASSWORD", "guest");
            RabbitMqManager.CreateRabbitMqBus(address, vhost, uid, pwd);
            var service = RemoteService.Start(address, vhost, uid, pwd, "calculator", new Calculator());
            try
            {
                var calculator = RabbitProxy.CreateProxyAgent<ICalculator>(vhost, "calculator");
                // 7 divided by 2 gives quotient 3, and remainder 1 comes back through the out
                // parameter.
                Assert.Equal(3, calculator.Divide(7, 2, out var remainder));
                Assert.Equal(1, remainder);

                // The remote DivideByZeroException is expected back as a CustomException whose
                // CustomMessage holds that exception.
                var error = Assert.Throws<CustomException>(() => calculator.Divide(1, 0, out remainder));
                Assert.Contains("divide by zero", Assert.IsAssignableFrom<Exception>(error.CustomMessage).Message);
            }
            finally
            {
                RabbitMqManager.StopRabbitMqlBus();
                service.Stop(TimeSpan.FromSeconds(10));
            }
        }

        [Fact]
        public void CreateRabbitMqBusThrowsWhenTheBrokerRefusesTheUser()
        {
            string address = Setting("RABBITMQ_ADDRESS", "localhost"), vhost = Setting("RABBITMQ_VHOST", "backend-tests");
            Assert.ThrowsAny<RabbitMqConnectionException>(() => RabbitMqManager.CreateRabbitMqBus(address, vhost, "no-such-user", "wrong"));
        }

        [Fact]
        public void RefusesAProxyWithoutRouteOrChannel()
        {
            // An empty route and an empty channel each fail when the proxy is created.
            Assert.Throws<ArgumentNullException>(() => RabbitProxy.CreateProxyAgent<ICalculator>("channel", ""));
            Assert.Throws<ArgumentNullException>(() => RabbitProxy.CreateProxyAgent<ICalculator>("", "calculator"));
        }

        [Fact]
        public void ShowsTheRequestToBeforeInvokeActionAndFailsWithoutABus()
        {
            RabbitRequest seen = null;
            // The callback already holds the request when the call fails, so it runs before the
            // send.
            var calculator = RabbitProxy.CreateProxyAgent<ICalculator>("no-bus", "calculator", request => seen = request);
            Assert.Throws<CustomException>(() => calculator.Divide(7, 2, out _));
            Assert.Equal("Divide", seen.Method);
            Assert.Equal("no-bus", seen.VirtualHost);
        }

        [Fact]
        public void RefusesStreamTypes()
        {
            var files = RabbitProxy.CreateProxyAgent<IFiles>("no-bus", "files");
            // Refusal happens at call time, both for a stream return and for a stream parameter.
            Assert.Throws<ArgumentException>(() => files.Open());
            Assert.Throws<ArgumentException>(() => files.Save(new MemoryStream()));
        }
    }
}
