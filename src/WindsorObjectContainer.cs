/*
 * IObjectContainer backed by one Windsor container created in the constructor; it is the container
 * ObjectContainerManager hands out and CastleFoundation configures for Web API. The registration
 * helpers differ in lifestyle and naming: keyed transients, unnamed default registrations,
 * singletons by instance or by type, and the general Regist(Type, ...) that the generic Regist<I,
 * T> overloads forward to and that registers per web request. The Get methods resolve by type or
 * by name, optionally with constructor arguments, and GetWindsorContainer exposes the raw
 * container.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Castle.MicroKernel;
using Castle.MicroKernel.Lifestyle;
using Castle.MicroKernel.Registration;
using Castle.Windsor;

namespace JalviNo.Common
{
    internal class WindsorObjectContainer : IObjectContainer
    {
        #region 构造函数

        public WindsorObjectContainer()
        {
            _container = new WindsorContainer();
        }

        #endregion

        #region 公共方法

        public void Regist<T>(string key)
        {
            // T is both the service and the implementation, so it must be a concrete class; each
            // resolve builds a new instance.
            _container.Register(Component.For(typeof(T)).LifestyleTransient().Named(key));
        }

        /// <summary>
        /// No lifestyle or name is given, so Windsor's default singleton lifestyle applies and the
        /// component is named after its type.
        /// </summary>
        public void Regist<T>() where T : class
        {
            _container.Register(Component.For<T>());
        }

        public void RegistSingleton<T>(string key, T obj)
        {
            // Registers the given object itself under key, so every resolve of that name returns
            // it.
            _container.Register(Component.For(typeof(T)).Instance(obj).LifeStyle.Singleton.Named(key));
        }

        public void RegistSingleton<I, T>(string key)
            where I : class
            where T : I
        {
            var registration = Component.For(typeof(I)).ImplementedBy(typeof(T)).Named(key).LifestyleSingleton();
            _container.Register(registration);
        }

        public void RegistSingleton<I, T>(string key, I instance)
            where I : class
            where T : I
        {
            // T is only a type constraint here; the given instance is what gets registered.
            var registration = Component.For(typeof(I)).Instance(instance).Named(key).LifestyleSingleton();
            _container.Register(registration);
        }

        /// <summary>
        /// 注册接口
        /// </summary>
        /// <typeparam name="I">被注册的类型</typeparam>
        /// <typeparam name="T">实现类型</typeparam>
        /// <param name="interceptors"></param>
        public void Regist<I, T>(params Type[] interceptors)
        {
            this.Regist(typeof(I), typeof(T), null, null, interceptors);
        }

        /// <summary>
        /// 注册接口
        /// </summary>
        /// <typeparam name="I">被注册的类型</typeparam>
        /// <typeparam name="T">实现类型</typeparam>
        /// <param name="dependencies">构造函数中的依赖注入</param>
        /// <param name="interceptors"></param>
        public void Regist<I, T>(IDictionary<string, Type> dependencies = null, params Type[] interceptors)
            where I : class
            where T : class, I
        {
            this.Regist(typeof(I), typeof(T), null, dependencies, interceptors);
        }

        /// <summary>
        /// 指定参数注册
        /// </summary>
        /// <param name="serviceType">被注册的类型</param>
        /// <param name="implementationType">实现类型</param>
        /// <param name="args">构造函数参数</param>
        /// <param name="dependencies">构造函数中的依赖注入</param>
        /// <param name="interceptors"></param>
        public void Regist(Type serviceType, Type implementationType, IDictionary<string, object> args = null, IDictionary<string, Type> dependencies = null, Type[] interceptors = null)
        {
            var registration = Component.For(serviceType).ImplementedBy(implementationType);
            // The args are added to the resolution arguments on every resolve, so a constructor
            // parameter named like a key, such as "timeout", receives args["timeout"].
            if (args != null && args.Keys.Count > 0)
            {
                registration.DynamicParameters(delegate (IKernel kernel, Arguments parameters)
                {
                    foreach (var item in args.Keys)
                    {
                        parameters.Add(item, args[item]);
                    }
                });
            }
            if (dependencies != null)
            {
                // Each entry maps a dependency name, such as a constructor parameter, to the
                // component type that should satisfy it.
                var dependenciesOverrideArray = dependencies.Select(d => (Dependency)Dependency.OnComponent(d.Key, d.Value)).ToArray();
                registration.DependsOn(dependenciesOverrideArray);
            }

            if (interceptors != null && interceptors.Length > 0)
            {
                registration = registration.Interceptors(interceptors);
            }

            // The component is named after the service type's full name, so a second registration
            // for the same service type fails as a duplicate name. One instance lives per web
            // request.
            registration = registration.Named(serviceType.FullName).LifestylePerWebRequest();

            _container.Register(registration);
        }

        public void Remove<T>(string key)
        {
            // Resolves an instance and hands it to Release; the registration itself stays in the
            // container.
            _container.Release(this.Get<T>(key));
        }

        public void Remove<T>()
        {
            _container.Release(this.Get<T>());
        }

        public object Get(Type type)
        {
            return _container.Resolve(type);
        }

        public object Get(Type type, IDictionary arguments)
        {
            return _container.Resolve(type, ToArguments(arguments));
        }

        public T Get<T>()
        {
            return _container.Resolve<T>();
        }

        public T Get<T>(string key)
        {
            return _container.Resolve<T>(key);
        }

        public object Get(string key, IDictionary arguments)
        {
            // Resolves by component name only, passing the dictionary as constructor arguments.
            return _container.Resolve<object>(key, ToArguments(arguments));
        }

        public T[] GetAll<T>()
        {
            return _container.ResolveAll<T>();
        }

        public object Container
        {
            get
            {
                return _container;
            }
        }

        public IDisposable BeginScope()
        {
            return _container.BeginScope();
        }

        public void Release(object instance)
        {
            _container.Release(instance);
        }

        public T GetWindsorContainer<T>() where T : class
        {
            // Returns the container only when T is exactly IWindsorContainer; any other type,
            // WindsorContainer included, gives null.
            if (typeof(T) == typeof(IWindsorContainer))
            {
                return _container as T;
            }
            return null;
        }
        #endregion

        #region 私有方法

        private static Arguments ToArguments(IDictionary dictionary)
        {
            var arguments = new Arguments();
            // Copies each key and value unchanged; a null dictionary fails here because foreach
            // needs an instance.
            foreach (DictionaryEntry entry in dictionary)
            {
                arguments.Add(entry.Key, entry.Value);
            }
            return arguments;
        }

        #endregion

        #region 私有字段

        private IWindsorContainer _container;

        #endregion
    }
}
