/*
 * Serve registers an instance under the compile-time type T, replacing any earlier one, and
 * returns the locator so registrations can be chained; Install puts it behind ServiceLocator, and
 * the static Uninstall clears that provider. Lookups ignore the key, so named requests get the
 * same instance, and GetAllInstances yields at most one instance.
 */
using System;
using System.Collections.Generic;
using CommonServiceLocator;

namespace Ralsatra.ApplicationFramework.Foundation.Tests.TestSupport
{
    /// <summary>
    /// A locator over a fixed set of instances; unknown types give null.
    /// </summary>
    internal sealed class TestServiceLocator : ServiceLocatorImplBase
    {
        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public TestServiceLocator Serve<T>(T instance)
        {
            // Keyed by typeof(T), not by the runtime type, so an instance served as an interface
            // is found only under that interface.
            this.instances[typeof(T)] = instance;
            return this;
        }

        /// <summary>
        /// Makes this the process-wide locator.
        /// </summary>
        public TestServiceLocator Install()
        {
            ServiceLocator.SetLocatorProvider(() => this);
            return this;
        }

        public static void Uninstall()
        {
            ServiceLocator.SetLocatorProvider(null);
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            object instance;
            return this.instances.TryGetValue(serviceType, out instance) ? instance : null;
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            object instance = this.DoGetInstance(serviceType, null);
            return instance == null ? new object[0] : new[] { instance };
        }
    }
}
