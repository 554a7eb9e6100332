// Заменитель Microsoft.Practices.Unity.Configuration: секция unity конфигурационного файла
// и UnityContainerExtensions.LoadConfiguration(container), как её вызывает 035 TaskService.
// Поддерживается простая форма:
//   <section name="unity" type="Microsoft.Practices.Unity.Configuration.UnityConfigurationSection, Microsoft.Practices.Unity"/>
//   <unity><container><register type="Ns.IType, Assembly" mapTo="Ns.Type, Assembly"/></container></unity>
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Xml;

namespace Microsoft.Practices.Unity.Configuration
{
    /// <summary>
    /// Обработчик секции unity: список регистраций (type → mapTo) контейнера.
    /// </summary>
    public class UnityConfigurationSection : IConfigurationSectionHandler
    {
        internal const string SectionName = "unity";

        internal List<KeyValuePair<Type, Type>> Registrations { get; } = new List<KeyValuePair<Type, Type>>();

        public object Create(object parent, object configContext, XmlNode section)
        {
            var result = new UnityConfigurationSection();
            foreach (var register in section.SelectNodes("container/register").Cast<XmlElement>())
            {
                var from = Type.GetType(register.GetAttribute("type"), true);
                var mapTo = register.GetAttribute("mapTo");
                result.Registrations.Add(new KeyValuePair<Type, Type>(from, mapTo.Length > 0 ? Type.GetType(mapTo, true) : from));
            }
            return result;
        }
    }

    public static class UnityContainerExtensions
    {
        /// <summary>
        /// Регистрирует в контейнере типы из секции unity конфигурационного файла приложения
        /// (без секции контейнер остаётся как есть).
        /// </summary>
        public static IUnityContainer LoadConfiguration(this IUnityContainer container)
        {
            var section = (UnityConfigurationSection)ConfigurationManager.GetSection(UnityConfigurationSection.SectionName);
            if (section != null)
            {
                foreach (var registration in section.Registrations)
                {
                    container.RegisterType(registration.Key, registration.Value);
                }
            }
            return container;
        }
    }
}
