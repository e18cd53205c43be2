using System;
using System.Collections.Generic;

namespace Calvanix.LANNORIA.Mobile.Helpers
{
    /// <summary>
    /// Holds the app's services: each interface is registered once at start-up and its one
    /// instance is created on first use.
    /// </summary>
    public class ServiceLocator
    {
        public static ServiceLocator Instance { get; } = new ServiceLocator();

        private readonly Dictionary<Type, Lazy<object>> _services = new Dictionary<Type, Lazy<object>>();

        public void Register<TInterface, TImplementation>() where TImplementation : TInterface, new()
        {
            lock (_services)
            {
                _services[typeof(TInterface)] = new Lazy<object>(() => new TImplementation());
            }
        }

        public T Get<T>()
        {
            Lazy<object> service;
            lock (_services)
            {
                if (!_services.TryGetValue(typeof(T), out service))
                {
                    throw new InvalidOperationException($"{typeof(T).Name} is not registered.");
                }
            }
            return (T)service.Value;
        }
    }
}
