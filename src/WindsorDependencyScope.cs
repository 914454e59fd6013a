using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http.Dependencies;
using Castle.MicroKernel.Lifestyle;
using Castle.Windsor;

namespace JalviNo.Common
{
    public class WindsorDependencyScope : IDependencyScope
    {
        private readonly IWindsorContainer _container;
        private readonly IDisposable _scope;

        public WindsorDependencyScope(IWindsorContainer container)
        {
            _container = container;
            // Opens a Windsor scope, so scoped components resolved during this request are
            // released when the scope is disposed.
            _scope = _container.BeginScope();
        }

        public object GetService(System.Type serviceType)
        {
            return _container.Kernel.HasComponent(serviceType) ? _container.Resolve(serviceType) : null;
        }

        public IEnumerable<object> GetServices(System.Type serviceType)
        {
            // ResolveAll returns an empty array when nothing is registered, so no HasComponent
            // check is needed.
            return _container.ResolveAll(serviceType).Cast<object>();
        }

        /// <summary>
        /// Ends only the request scope. The container stays alive.
        /// </summary>
        public void Dispose()
        {
            _scope.Dispose();
        }
    }
}
