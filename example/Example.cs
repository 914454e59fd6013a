/*
 * Hosts an ASP.NET Web API application whose controllers are created by a Windsor container and
 * whose calculator calls go over RabbitMQ. At start, Configure wires the container, controller
 * activation, a message handler, the global exception handler and the route. Startup then reads
 * four RabbitMQ settings from AppSettings, creates the shared client bus that RabbitProxy uses,
 * and starts a serving bus that answers the "calculator" queue with a local Calculator.
 * Application_End stops both buses and disposes the container. Controllers either take a
 * container-resolved service, call a remote interface through a proxy, or throw exceptions that
 * the filter or the handler turns into responses.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web;
using System.Web.Http;
using System.Web.Http.Dependencies;
using System.Web.Http.Dispatcher;
using System.Web.Http.ExceptionHandling;
using JalviNo.Common;
using JalviNo.Common.RabbitMq;
using MassTransit;
using Stubs;

namespace Example
{
    public class Global : HttpApplication
    {
        /// <summary>
        /// Kept so that Application_End can stop the serving bus that RemoteService.Start returned.
        /// </summary>
        private static IBusControl _remoteService;

        protected void Application_Start()
        {
            GlobalConfiguration.Configure(Configure);
            var settings = ConfigurationManager.AppSettings;
            string address = settings["RabbitMqAddress"], virtualHost = settings["RabbitMqVirtualHost"], user = settings["RabbitMqUser"], password = settings["RabbitMqPassword"];
            RabbitMqManager.CreateRabbitMqBus(address, virtualHost, user, password);
            // The route id "calculator" must equal the one that CalculatorController's proxy
            // targets, or requests reach a queue that nobody serves.
            _remoteService = RemoteService.Start(address, virtualHost, user, password, "calculator", new Calculator());
        }

        protected void Application_End()
        {
            RabbitMqManager.StopRabbitMqlBus();
            // Waits at most 10 seconds for the serving bus to stop.
            _remoteService.Stop(TimeSpan.FromSeconds(10));
            CastleFoundation.DisposeContainer();
        }

        public static void Configure(HttpConfiguration config)
        {
            CastleFoundation.ConfigureWindsor(typeof(Global).Assembly);
            // The dictionary key matches Greeting's constructor parameter "salutation", so the
            // container passes "Hello" to it; WebTests expects "Hello, Ann!" from this
            // registration.
            ObjectContainerManager.GetCurrentObjectContainer().Regist(typeof(IGreeting), typeof(Greeting), new Dictionary<string, object> { { "salutation", "Hello" } });
            // The callback hands Web API the Windsor-backed activator and resolver, so controllers
            // and their services come from the container.
            CastleFoundation.ApiRegiter((compositionRoot, resolver) =>
            {
                config.Services.Replace(typeof(IHttpControllerActivator), compositionRoot);
                config.DependencyResolver = (IDependencyResolver)resolver;
            });
            config.MessageHandlers.Add(new WebApiMessageHandle());
            config.Services.Replace(typeof(IExceptionHandler), new GlobalApiExceptionHandler());
            // For example, api/greeting/greet?name=Ann selects GreetingController.Greet, and
            // action parameters bind from the query string.
            config.Routes.MapHttpRoute("api", "api/{controller}/{action}");
        }
    }

    public interface IGreeting
    {
        string Greet(string name);
    }

    public class Greeting : IGreeting
    {
        private readonly string _salutation;

        public Greeting(string salutation)
        {
            _salutation = salutation;
        }

        public string Greet(string name)
        {
            // With salutation "Hello" and name "Ann", this gives "Hello, Ann!".
            return $"{_salutation}, {name}!";
        }
    }

    public interface ICalculator
    {
        int Divide(int dividend, int divisor, out int remainder);
    }

    public class Calculator : ICalculator
    {
        public int Divide(int dividend, int divisor, out int remainder)
        {
            // With a divisor of 0, this line throws DivideByZeroException. Both operators truncate
            // toward zero, so 7,2 gives remainder 1 and quotient 3, and -7,2 gives remainder -1
            // and quotient -3.
            remainder = dividend % divisor;
            return dividend / divisor;
        }
    }

    public class GreetingController : ApiController
    {
        private readonly IGreeting _greeting;

        public GreetingController(IGreeting greeting)
        {
            _greeting = greeting;
        }

        /// <summary>
        /// An empty name is a MicroException that no filter answers: GlobalApiExceptionHandler gives 400.
        /// </summary>
        [HttpGet]
        public object Greet(string name = "")
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new MicroException("name is empty");
            }
            return new { message = _greeting.Greet(name) };
        }
    }

    [WebApiExceptionFilter]
    public class CalculatorController : ApiController
    {
        [HttpGet]
        public object Divide(int dividend, int divisor)
        {
            // The virtual host must be the one Application_Start used for the bus.
            var calculator = RabbitProxy.CreateProxyAgent<ICalculator>(ConfigurationManager.AppSettings["RabbitMqVirtualHost"], "calculator");
            // The remainder comes back through the out parameter. RabbitProxyTests expects a
            // divisor of 0 to surface here as a CustomException.
            var quotient = calculator.Divide(dividend, divisor, out var remainder);
            return new { quotient, remainder };
        }
    }

    [WebApiExceptionFilter]
    public class AccountController : ApiController
    {
        [HttpGet]
        public object Register(string name = "", string email = "", int age = 0)
        {
            // The checks run in this order, so only the first failure is reported. WebTests
            // expects an empty name to give 500, a non-positive age to give 200 with code false,
            // and a bad email to give 501.
            if (string.IsNullOrEmpty(name))
            {
                throw new MicroException("name is empty");
            }
            if (age <= 0)
            {
                throw new CustomException { CustomMessage = "age must be positive" };
            }
            if (!email.Contains("@"))
            {
                throw new CustomException("email is invalid");
            }
            return new { name, email, age };
        }
    }
}
