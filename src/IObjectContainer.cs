/*
 * Declares the container abstraction the program uses to register, resolve, remove and release
 * components by type or key, to open a resolution scope and to expose the wrapped container
 * object. The imported Castle MicroKernel namespaces suggest an implementation over that kernel,
 * but only the contract appears here.
 */
using Castle.Core;
using Castle.MicroKernel;
using Castle.MicroKernel.ComponentActivator;
using Castle.MicroKernel.Lifestyle;
using Castle.MicroKernel.Registration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace JalviNo.Common
{
    public interface IObjectContainer
    {
        object Container { get;  }

        T Get<T>();
        T Get<T>(string key);
        object Get(Type type);
        object Get(Type type, IDictionary arguments);
        object Get(string key, IDictionary arguments);

        void RegistSingleton<I, T>(string key) where I : class where T : I;
        /// <summary>
        /// Unlike the overload above, this one takes an instance to register under the key.
        /// </summary>
        void RegistSingleton<I, T>(string key, I instance) where I : class where T : I;

        void Regist<I, T>(params Type[] interceptors);
        /// <summary>
        /// The dependencies map defaults to null, and interceptors may be omitted, since they are
        /// passed as params.
        /// </summary>
        void Regist<I, T>(IDictionary<string, Type> dependencies = null, params Type[] interceptors) where I : class where T : class, I;
        void Regist(Type serviceType, Type implementationType, IDictionary<string, object> args = null, IDictionary<string, Type> dependencies = null, Type[] interceptors = null);
        void Regist<T>(string key);
        void Regist<T>() where T : class;
        void Remove<T>(string key);
        void Remove<T>();
        void Release(object instance);
        T GetWindsorContainer<T>() where T : class;

        /// <summary>
        /// Returns an IDisposable, so callers can close the scope with a using block.
        /// </summary>
        IDisposable BeginScope();

        T[] GetAll<T>();
   
    }
}
