using System;
using System.Collections.Generic;

namespace sydeTro.RevitPlugin
{
    /// <summary>
    /// Holds the add-in's services by the interface they are registered under. AddinBase registers
    /// them at start-up.
    /// </summary>
    internal class ServiceLocator
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public static ServiceLocator Instance { get; } = new ServiceLocator();

        /// <summary>
        /// A later registration for the same interface replaces the earlier one.
        /// </summary>
        public void Register<T>(T service)
        {
            services[typeof(T)] = service;
        }

        public T Resolve<T>()
        {
            return (T)services[typeof(T)];
        }
    }
}
