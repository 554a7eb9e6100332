// Заменитель Microsoft.Practices.Unity: контейнер, как его использует 035 TaskService
// (new UnityContainer(), IUnityContainer, new UnityServiceLocator(container)).
// Регистрацию и создание объектов (с внедрением зависимостей через конструктор) выполняет пакет Unity 5.
using System;

namespace Microsoft.Practices.Unity
{
    public interface IUnityContainer
    {
        /// <summary>Сопоставляет тип from типу to</summary>
        IUnityContainer RegisterType(Type from, Type to);

        /// <summary>Создаёт (или находит) объект типа</summary>
        object Resolve(Type type);
    }

    public class UnityContainer : IUnityContainer
    {
        private readonly global::Unity.IUnityContainer _container = new global::Unity.UnityContainer();

        public IUnityContainer RegisterType(Type from, Type to)
        {
            global::Unity.UnityContainerExtensions.RegisterType(_container, from, to);
            return this;
        }

        public object Resolve(Type type)
        {
            return global::Unity.UnityContainerExtensions.Resolve(_container, type);
        }
    }
}
