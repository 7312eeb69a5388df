// Stand-in for UnityServiceLocator of the package Unity.ServiceLocation, which is not served here:
// a CommonServiceLocator adapter that hands every lookup to a Unity container.
using System;
using System.Collections.Generic;
using CommonServiceLocator;

namespace Unity.ServiceLocation
{
    /// <summary>
    /// Service locator over an <see cref="IUnityContainer"/>.
    /// </summary>
    public class UnityServiceLocator : ServiceLocatorImplBase
    {
        private IUnityContainer _Container;

        public UnityServiceLocator(IUnityContainer container)
        {
            _Container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            return _Container.Resolve(serviceType, key);
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return _Container.ResolveAll(serviceType);
        }
    }
}
