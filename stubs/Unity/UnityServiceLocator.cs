// Заменитель Microsoft.Practices.Unity.UnityServiceLocator и Microsoft.Practices.ServiceLocation,
// как их вызывает 035 TaskService: ServiceLocator.SetLocatorProvider(() => locator),
// ServiceLocator.Current.GetInstance(Type).
using System;
using Microsoft.Practices.ServiceLocation;

namespace Microsoft.Practices.Unity
{
    public class UnityServiceLocator : IServiceLocator
    {
        private readonly IUnityContainer _container;

        public UnityServiceLocator(IUnityContainer container)
        {
            _container = container;
        }

        public object GetInstance(Type serviceType)
        {
            // Errors from Resolve pass through unchanged here, whereas the library's locator wraps
            // them in ActivationException.
            return _container.Resolve(serviceType);
        }
    }
}

namespace Microsoft.Practices.ServiceLocation
{
    public interface IServiceLocator
    {
        object GetInstance(Type serviceType);
    }

    public delegate IServiceLocator ServiceLocatorProvider();

    public static class ServiceLocator
    {
        private static ServiceLocatorProvider _provider;

        public static IServiceLocator Current
        {
            get
            {
                if (_provider == null)
                {
                    throw new InvalidOperationException("Поставщик ServiceLocator не задан (SetLocatorProvider).");
                }
                return _provider();
            }
        }

        public static void SetLocatorProvider(ServiceLocatorProvider provider)
        {
            _provider = provider;
        }
    }
}
