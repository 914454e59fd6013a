using System;
using System.Collections;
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

        [Fact]
        public void RegistersResolvesAndReleasesComponents()
        {
            var container = ObjectContainerManager.GetCurrentObjectContainer();
            Assert.Same(container, ObjectContainerManager.GetCurrentObjectContainer());

            container.Regist<Clock>();
            Assert.Same(container.Get<Clock>(), container.Get(typeof(Clock)));

            container.Regist<Greeter>("transientGreeter");
            var greeter = container.Get<Greeter>("transientGreeter");
            Assert.NotSame(greeter, container.Get<Greeter>("transientGreeter"));
            var named = (Greeter)container.Get("transientGreeter", new Hashtable { { "name", "rabbit" } });
            Assert.Equal("hello rabbit", named.Greet());
            container.Release(greeter);
            Assert.True(greeter.Disposed);

            var instance = new Greeter("singleton");
            container.RegistSingleton<IGreeter, Greeter>("singletonGreeter", instance);
            Assert.Same(instance, container.Get<IGreeter>("singletonGreeter"));
            Assert.Equal(new IGreeter[] { instance }, container.GetAll<IGreeter>());
        }
    }
}
