/*
 * Wires Web API to the shared Windsor container from ObjectContainerManager. ConfigureWindsor
 * registers every ApiController subclass in the assembly per web request, runs the caller's extra
 * registrations and builds the dependency resolver. ApiRegiter needs ConfigureWindsor to run
 * first, because it passes the stored container's composition root and that resolver to the route
 * callback.
 */
using System;
using System.Reflection;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.Resolvers.SpecializedResolvers;
using Castle.Windsor;

namespace JalviNo.Common
{
    public class CastleFoundation
    {
        private static IWindsorContainer _container;
        private static object _resolver;

        public static void ConfigureWindsor(Assembly assembly, Action<IWindsorContainer> action = null)
        {
            var classes = Classes.FromAssembly(assembly);
            _container = ObjectContainerManager.GetCurrentObjectContainer().GetWindsorContainer<IWindsorContainer>();
            _container.Register(classes.BasedOn<System.Web.Http.ApiController>().LifestylePerWebRequest());
            if (action != null)
            {
                action(_container);
            }
            // Added after the caller's action; the true flag lets an array or IEnumerable
            // dependency resolve to an empty collection when nothing implements it.
            _container.Kernel.Resolver.AddSubResolver(new CollectionResolver(_container.Kernel, true));

            _resolver = new WindsorDependencyResolver(_container);
        }

        public static void ApiRegiter(Action<object, object> registApiRoute)
        {
            var compositionRoot = new WindsorCompositionRoot(_container);
            if (registApiRoute != null)
            {
                registApiRoute(compositionRoot, _resolver);
            }
        }

        public static void DisposeContainer()
        {
            _container.Dispose();
        }
    }
}
