// Stand-in for the Ninject container (not served on NuGet): Bind<T>().To<U>() and Get<T>() with
// constructor injection, as RalmeNex.Reporting calls them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Ninject
{
    public interface IBindingToSyntax<T>
    {
        void To<TImplementation>() where TImplementation : T;
    }

    public interface IKernel
    {
        IBindingToSyntax<T> Bind<T>();
        T Get<T>();
    }

    public class StandardKernel : IKernel
    {
        private readonly Dictionary<Type, Type> bindings = new Dictionary<Type, Type>();

        private class BindingToSyntax<T> : IBindingToSyntax<T>
        {
            public StandardKernel Kernel;

            public void To<TImplementation>() where TImplementation : T
            {
                Kernel.bindings[typeof(T)] = typeof(TImplementation);
            }
        }

        public IBindingToSyntax<T> Bind<T>()
        {
            return new BindingToSyntax<T> { Kernel = this };
        }

        public T Get<T>()
        {
            return (T)Resolve(typeof(T));
        }

        private bool CanResolve(Type service)
        {
            Type implementation;
            if (!bindings.TryGetValue(service, out implementation))
                implementation = service;
            return !implementation.IsAbstract && !implementation.IsInterface && !implementation.IsPrimitive && implementation != typeof(string) && implementation.GetConstructors().Length > 0;
        }

        /// <summary>
        /// A bound type resolves to its implementation, an unbound concrete type to itself (self-binding). The
        /// public constructor with the most parameters that can all be resolved is used.
        /// </summary>
        private object Resolve(Type service)
        {
            Type implementation;
            if (!bindings.TryGetValue(service, out implementation))
                implementation = service;
            if (!CanResolve(implementation))
                throw new InvalidOperationException("Error activating " + service.Name + ": no binding is available.");

            ConstructorInfo constructor = implementation.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p.ParameterType)));
            if (constructor == null)
                throw new InvalidOperationException("Error activating " + implementation.Name + ": no constructor can be satisfied.");

            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }
    }
}
