/*
 * Provides one process-wide registry, created on first access to Instance, that maps a contract
 * type to a single lazily built service.
 */
using System;
using System.Collections.Generic;
using Caltevia.ConsumerApi;

namespace Caltevia
{
    public sealed class ServiceLocator
    {
        static readonly Lazy<ServiceLocator> ServiceInstance = new Lazy<ServiceLocator>(() => new ServiceLocator());
        public static ServiceLocator Instance
        {
            get { return ServiceInstance.Value; }
        }
        readonly Dictionary<Type, Lazy<object>> registeredServices = new Dictionary<Type, Lazy<object>>();

        public void Register<TContract, TService>() where TService : new()
        {
            // Re-registering a contract replaces the earlier entry; TService need not implement
            // TContract, so a mismatch surfaces as InvalidCastException in Get.
            registeredServices[typeof(TContract)] = new Lazy<object>(() => new TService());
        }

        public T Get<T>() where T : class
        {
            // An unregistered type returns null; the first Get of a registered type constructs it,
            // and later calls return that same object.
            if (registeredServices.TryGetValue(typeof(T), out var service))
            {
                return (T)service.Value;
            }

            return null;
        }
    } 
}
