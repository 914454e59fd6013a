/*
 * Exercises the shared container from ObjectContainerManager: named constructor arguments,
 * dependency overrides, interceptors, lifestyles, release and singletons. Both tests use the same
 * static container, so registrations from one remain visible in the other. The per-request test
 * sets HttpContext.Current only around the resolves that need a request, and resets it afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Web;
using Castle.DynamicProxy;
using JalviNo.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests
{
    public class ObjectContainerTests
    {
        public interface IGreeter
        {
            string Greet();
        }

        public class Greeter : IGreeter, IDisposable
        {
            /// <summary>
            /// The default lets the container build a Greeter with no arguments; the second test
            /// overrides it with "rabbit".
            /// </summary>
            public Greeter(string name = "world")
            {
                Name = name;
            }

            public string Name { get; }
            public bool Disposed { get; private set; }

            public string Greet()
            {
                return "hello " + Name;
            }

            public void Dispose()
            {
                Disposed = true;
            }
        }

        public class Clock
        {
        }

        public interface IPair
        {
            string First { get; }
        }

        public class Pair : IPair
        {
            /// <summary>
            /// second is accepted but not stored; the test checks only that arguments bind by
            /// parameter name.
            /// </summary>
            public Pair(string first, string second)
            {
                First = first;
            }

            public string First { get; }
        }

        public interface IWelcome
        {
            string Text();
        }

        public interface IFormalWelcome : IWelcome
        {
        }

        public class PlainWelcome : IWelcome
        {
            public string Text()
            {
                return "hi";
            }
        }

        public class FormalWelcome : IFormalWelcome
        {
            public string Text()
            {
                return "good day";
            }
        }

        public class Door : IWelcome
        {
            private readonly IWelcome _welcome;

            public Door(IWelcome welcome)
            {
                _welcome = welcome;
            }

            /// <summary>
            /// Door is registered as a class service, so Upper can intercept it only through a
            /// class proxy, and DynamicProxy intercepts only virtual members.
            /// </summary>
            public virtual string Text()
            {
                return _welcome.Text();
            }
        }

        public class Upper : IInterceptor
        {
            public void Intercept(IInvocation invocation)
            {
                // Proceed runs Door.Text first, then the result is upper-cased, so "good day"
                // becomes "GOOD DAY".
                invocation.Proceed();
                invocation.ReturnValue = ((string)invocation.ReturnValue).ToUpper();
            }
        }

        [Fact]
        public void RegistWiresArgsDependenciesAndInterceptorsPerWebRequest()
        {
            var container = ObjectContainerManager.GetCurrentObjectContainer();
            // The keys are in reverse parameter order, which shows that binding goes by name and
            // not by position.
            container.Regist(typeof(IPair), typeof(Pair), new Dictionary<string, object> { { "second", "b" }, { "first", "a" } });
            container.Regist(typeof(IWelcome), typeof(PlainWelcome));
            container.Regist(typeof(IFormalWelcome), typeof(FormalWelcome));
            container.Regist<Upper>();
            // The dependency map sends Door's welcome parameter to IFormalWelcome instead of
            // IWelcome's PlainWelcome, and the interceptor list applies Upper.
            container.Regist(typeof(Door), typeof(Door), null, new Dictionary<string, Type> { { "welcome", typeof(IFormalWelcome) } }, new[] { typeof(Upper) });

            // Outside a request this resolve fails, which shows that the component is bound to the
            // web-request scope.
            Assert.Throws<InvalidOperationException>(() => container.Get<IPair>());
            // A minimal context gives the per-request scope an Items collection to live in.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            try
            {
                Assert.Equal("a", container.Get<IPair>().First);
                // Within one request, the same instance is returned.
                Assert.Same(container.Get<IPair>(), container.Get<IPair>());
                Assert.Equal("GOOD DAY", container.Get<Door>().Text());
            }
            finally
            {
                // Reset so that later tests start outside any request.
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void RegistersResolvesAndReleasesComponents()
        {
            var container = ObjectContainerManager.GetCurrentObjectContainer();
            Assert.Same(container, ObjectContainerManager.GetCurrentObjectContainer());

            container.Regist<Clock>();
            // The generic and Type-based lookups return the same instance, so this unnamed
            // registration is not transient.
            Assert.Same(container.Get<Clock>(), container.Get(typeof(Clock)));

            container.Regist<Greeter>("transientGreeter");
            var greeter = container.Get<Greeter>("transientGreeter");
            // The named registration yields a new instance on each resolve.
            Assert.NotSame(greeter, container.Get<Greeter>("transientGreeter"));
            // The Hashtable supplies the constructor argument "name" at resolve time.
            var named = (Greeter)container.Get("transientGreeter", new Hashtable { { "name", "rabbit" } });
            Assert.Equal("hello rabbit", named.Greet());
            // Releasing a transient disposable makes the container dispose it.
            container.Release(greeter);
            Assert.True(greeter.Disposed);

            var instance = new Greeter("singleton");
            container.RegistSingleton<IGreeter, Greeter>("singletonGreeter", instance);
            Assert.Same(instance, container.Get<IGreeter>("singletonGreeter"));
            // The test expects this instance to be the only IGreeter the container returns.
            Assert.Equal(new IGreeter[] { instance }, container.GetAll<IGreeter>());
        }
    }
}
