// Stand-in for the DryIoc container, which no package registry serves here: it registers
// services and resolves them with constructor injection, as singletons or transients.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DryIoc
{
    public interface IResolver
    {
        object Resolve(Type serviceType);
    }

    /// <summary>
    /// How long a resolved instance lives: one per container, or a new one per resolution.
    /// </summary>
    public sealed class Reuse
    {
        public static readonly Reuse Singleton = new Reuse();
        public static readonly Reuse Transient = new Reuse();
    }

    public sealed class Rules
    {
        internal static readonly Rules Default = new Rules();

        /// <summary>
        /// This stand-in never compiles expressions, so interpretation is what it always does.
        /// </summary>
        public Rules WithUseInterpretation() => this;
    }

    public class ContainerException : InvalidOperationException
    {
        public ContainerException(string message, Exception inner = null)
            : base(message, inner)
        {
        }
    }

    public class Container : IResolver
    {
        private readonly object _sync = new object();
        private readonly Dictionary<Type, Func<IResolver, object>> _factories = new Dictionary<Type, Func<IResolver, object>>();

        public Container(Func<Rules, Rules> configure = null)
        {
            // The rules that configure returns are dropped here, unlike DryIoc, which builds the
            // container with them.
            configure?.Invoke(Rules.Default);
        }

        public void Register<TService, TImplementation>(Reuse reuse = null)
            where TImplementation : TService
        {
            Register(typeof(TService), typeof(TImplementation), reuse);
        }

        public void Register<TService>(Reuse reuse = null)
        {
            Register(typeof(TService), typeof(TService), reuse);
        }

        public void Register(Type serviceType, Type implementationType, Reuse reuse = null)
        {
            RegisterDelegate(serviceType, r => Construct(implementationType), reuse);
        }

        public void RegisterInstance<TService>(TService instance)
        {
            RegisterDelegate(typeof(TService), r => instance, Reuse.Transient);
        }

        public void RegisterDelegate<TService>(Func<IResolver, TService> factory, Reuse reuse = null)
        {
            RegisterDelegate(typeof(TService), r => factory(r), reuse);
        }

        private void RegisterDelegate(Type serviceType, Func<IResolver, object> factory, Reuse reuse)
        {
            if (reuse == Reuse.Singleton)
            {
                var create = factory;
                var lazy = new Lazy<object>(() => create(this));
                factory = r => lazy.Value;
            }

            lock (_sync)
            {
                // A second registration of the same service type replaces the first here, while
                // DryIoc by default keeps both.
                _factories[serviceType] = factory;
            }
        }

        public bool IsRegistered(Type serviceType)
        {
            lock (_sync)
            {
                return _factories.ContainsKey(serviceType);
            }
        }

        public object Resolve(Type serviceType)
        {
            Func<IResolver, object> factory;

            lock (_sync)
            {
                _factories.TryGetValue(serviceType, out factory);
            }

            if (factory == null)
            {
                throw new ContainerException($"Unable to resolve {serviceType.FullName}: it is not registered.");
            }

            try
            {
                return factory(this);
            }
            catch (Exception ex) when (!(ex is ContainerException))
            {
                throw new ContainerException($"Unable to resolve {serviceType.FullName}: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Uses the public constructor with the most parameters whose types are all registered.
        /// </summary>
        private object Construct(Type implementationType)
        {
            // Unlike DryIoc, which by default throws for a type with several public constructors
            // or for a dependency cycle, this stub picks a constructor and recurses without limit
            // on a cycle.
            var constructor = implementationType.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => IsRegistered(p.ParameterType) || p.HasDefaultValue));

            if (constructor == null)
            {
                throw new ContainerException($"No constructor of {implementationType.FullName} has only registered parameters.");
            }

            var arguments = constructor.GetParameters()
                .Select(p => IsRegistered(p.ParameterType) ? Resolve(p.ParameterType) : p.DefaultValue)
                .ToArray();

            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException ex)
            {
                throw new ContainerException($"Constructor of {implementationType.FullName} failed: {ex.InnerException?.Message}", ex.InnerException);
            }
        }
    }

    public static class Resolver
    {
        public static TService Resolve<TService>(this IResolver resolver)
        {
            return (TService)resolver.Resolve(typeof(TService));
        }
    }
}
