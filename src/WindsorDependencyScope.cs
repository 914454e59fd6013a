/*
 * Per-request dependency scope. The constructor opens a Windsor scope, every instance resolved
 * through the scope is recorded, and Dispose releases those instances back to the container before
 * ending the scope.
 */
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
        private readonly List<object> _resolved = new List<object>();

        public WindsorDependencyScope(IWindsorContainer container)
        {
            _container = container;
            _scope = _container.BeginScope();
        }

        public object GetService(System.Type serviceType)
        {
            if (!_container.Kernel.HasComponent(serviceType))
                return null;
            var service = _container.Resolve(serviceType);
            _resolved.Add(service);
            return service;
        }

        /// <summary>
        /// Unlike GetService, this has no registration check; ResolveAll gives an empty array for
        /// an unregistered type.
        /// </summary>
        public IEnumerable<object> GetServices(System.Type serviceType)
        {
            var services = _container.ResolveAll(serviceType).Cast<object>().ToArray();
            _resolved.AddRange(services);
            return services;
        }

        /// <summary>
        /// Releases what this scope resolved and ends the request scope. The container stays alive.
        /// </summary>
        public void Dispose()
        {
            // Release lets the container decommission the instances it tracks, and it runs before
            // the scope is disposed.
            _resolved.ForEach(_container.Release);
            _scope.Dispose();
        }
    }
}
