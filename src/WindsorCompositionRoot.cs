/*
 * Create resolves the controller from the container. It then registers a small disposable with the
 * request. When Web API disposes the request's resources, that disposable calls container.Release,
 * so Windsor can dispose the controller and the dependencies it tracks.
 */
using System;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using Castle.Windsor;

namespace JalviNo.Common
{
    /// <summary>
    /// Web API's controller activator: Windsor creates each controller, and releases it when the
    /// request ends.
    /// </summary>
    public class WindsorCompositionRoot : IHttpControllerActivator
    {
        private readonly IWindsorContainer _container;

        public WindsorCompositionRoot(IWindsorContainer container)
        {
            _container = container;
        }

        public IHttpController Create(HttpRequestMessage request, HttpControllerDescriptor controllerDescriptor, Type controllerType)
        {
            var controller = (IHttpController)_container.Resolve(controllerType);
            // Without this release, Windsor keeps tracking each resolved controller after its
            // request.
            request.RegisterForDispose(new Release(() => _container.Release(controller)));
            return controller;
        }

        /// <summary>
        /// Adapts an Action to IDisposable, because RegisterForDispose accepts only disposables.
        /// </summary>
        private class Release : IDisposable
        {
            private readonly Action _release;

            public Release(Action release)
            {
                _release = release;
            }

            public void Dispose()
            {
                _release();
            }
        }
    }
}
