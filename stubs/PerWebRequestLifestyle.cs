// Stand-in for the per-web-request lifestyle of Windsor's System.Web facility, which is not served
// for Windsor 6: one instance per ASP.NET request, released when that request ends. The web app
// registers PerWebRequestLifestyleModule in Web.config so that the request's scope is disposed.
using System;
using System.Web;
using Castle.MicroKernel.Context;
using Castle.MicroKernel.Lifestyle.Scoped;

namespace Castle.MicroKernel.Registration
{
    public static class PerWebRequestLifestyleExtensions
    {
        public static ComponentRegistration<T> LifestylePerWebRequest<T>(this ComponentRegistration<T> registration) where T : class
        {
            return registration.LifestyleScoped<WebRequestScopeAccessor>();
        }

        public static BasedOnDescriptor LifestylePerWebRequest(this BasedOnDescriptor descriptor)
        {
            return descriptor.LifestyleScoped<WebRequestScopeAccessor>();
        }
    }

    /// <summary>
    /// Keeps one lifetime scope in HttpContext.Current.Items.
    /// </summary>
    public class WebRequestScopeAccessor : IScopeAccessor
    {
        private static readonly object Key = typeof(WebRequestScopeAccessor);

        public ILifetimeScope GetScope(CreationContext context)
        {
            var httpContext = HttpContext.Current;
            if (httpContext == null)
            {
                throw new InvalidOperationException("HttpContext.Current is null: a per-web-request component can only be resolved during an ASP.NET request.");
            }
            var scope = httpContext.Items[Key] as ILifetimeScope;
            if (scope == null)
            {
                scope = new DefaultLifetimeScope();
                httpContext.Items[Key] = scope;
            }
            return scope;
        }

        /// <summary>
        /// Releases every per-web-request component of the request.
        /// </summary>
        public static void EndRequest(HttpContext httpContext)
        {
            var scope = httpContext.Items[Key] as IDisposable;
            httpContext.Items.Remove(Key);
            scope?.Dispose();
        }

        public void Dispose()
        {
        }
    }

    public class PerWebRequestLifestyleModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.EndRequest += (sender, e) => WebRequestScopeAccessor.EndRequest(((HttpApplication)sender).Context);
        }

        public void Dispose()
        {
        }
    }
}
