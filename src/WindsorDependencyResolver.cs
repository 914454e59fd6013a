/*
 * Root Web API dependency resolver over a Windsor container. An unregistered service type gives
 * null or an empty list, so Web API can fall back to its own services. Each request scope is a new
 * WindsorDependencyScope on the same container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http.Dependencies;
using Castle.MicroKernel;
using Castle.Windsor;

namespace JalviNo.Common
{
    public class WindsorDependencyResolver : System.Web.Http.Dependencies.IDependencyResolver
    {
        private readonly IWindsorContainer _container;

        public WindsorDependencyResolver(IWindsorContainer container)
        {
            _container = container;
        }

        public IDependencyScope BeginScope()
        {
            return new WindsorDependencyScope(_container);
        }

        public object GetService(System.Type serviceType)
        {
            var isRegistered = _container.Kernel.HasComponent(serviceType);

            if (isRegistered == false)
                return null;

            return _container.Resolve(serviceType);
        }

        public IEnumerable<object> GetServices(System.Type serviceType)
        {
            var isRegistered = _container.Kernel.HasComponent(serviceType);

            if (isRegistered == false)
                return new object[] { };

            return _container.ResolveAll(serviceType).Cast<object>();
        }

        /// <summary>
        /// Disposes the whole container, not only what this resolver resolved.
        /// </summary>
        public void Dispose()
        {
            _container.Dispose();
        }
    }
}
