// Plain stand-in for the host platform's container. Registration and resolution hand on to the
// Unity DI container.
using System;
using OwsCore.Tools.Extensions.Container.Contracts;
using Unity;

namespace OwsCore.Tools.Extensions.Container.Contracts
{
    public interface IOwsContainer
    {
        void Register<T>();
        void Register<TInterface, TImplementation>() where TImplementation : TInterface;
        void RegisterSingletonInstance<T>();
        void RegisterSingletonInstance<TInterface, TImplementation>() where TImplementation : TInterface;
        T Resolve<T>();
    }
}

namespace OwsCore.Tools.Extensions.Container
{
    public interface IOwsFluentRegistrar
    {
        IOwsFluentRegistration RegisterType<T>();
        IOwsFluentRegistration RegisterSingletonInstance<T>(T instance);
    }

    public interface IOwsFluentRegistration
    {
        IOwsFluentRegistration Singleton();
        IOwsFluentRegistration SetRole<TRole>();
    }

    /// <summary>
    /// Resolves constructor dependencies, Func&lt;T&gt; included, and itself as IOwsContainer.
    /// </summary>
    public class OwsContainer : IOwsContainer, IOwsFluentRegistrar
    {
        private readonly IUnityContainer _container = new UnityContainer();

        public OwsContainer()
        {
            _container.RegisterInstance<IOwsContainer>(this);
        }

        public void Register<T>()
        {
            _container.RegisterType<T>();
        }

        public void Register<TInterface, TImplementation>() where TImplementation : TInterface
        {
            _container.RegisterType<TInterface, TImplementation>();
        }

        public void RegisterSingletonInstance<T>()
        {
            _container.RegisterSingleton<T>();
        }

        public void RegisterSingletonInstance<TInterface, TImplementation>() where TImplementation : TInterface
        {
            _container.RegisterSingleton<TInterface, TImplementation>();
        }

        public T Resolve<T>()
        {
            return _container.Resolve<T>();
        }

        public IOwsFluentRegistration RegisterType<T>()
        {
            _container.RegisterType<T>();
            return new FluentRegistration(_container, typeof(T));
        }

        public IOwsFluentRegistration RegisterSingletonInstance<T>(T instance)
        {
            _container.RegisterInstance(typeof(T), instance);
            return new FluentRegistration(_container, typeof(T));
        }

        /// <summary>
        /// A role resolves the registered type itself, so one Singleton() instance serves every
        /// role, whichever order the calls come in.
        /// </summary>
        private class FluentRegistration : IOwsFluentRegistration
        {
            private readonly IUnityContainer _container;
            private readonly Type _type;

            public FluentRegistration(IUnityContainer container, Type type)
            {
                _container = container;
                _type = type;
            }

            public IOwsFluentRegistration Singleton()
            {
                _container.RegisterSingleton(_type);
                return this;
            }

            public IOwsFluentRegistration SetRole<TRole>()
            {
                if (typeof(TRole) != _type)
                {
                    _container.RegisterFactory<TRole>(c => c.Resolve(_type));
                }
                return this;
            }
        }
    }
}

namespace OwsCore.Tools.Extensions.Container.Extensions
{
    public static class OwsContainerFluentExtensions
    {
        public static void Fluent(this IOwsContainer container, Action<IOwsFluentRegistrar> registrations)
        {
            registrations((IOwsFluentRegistrar)container);
        }
    }
}
