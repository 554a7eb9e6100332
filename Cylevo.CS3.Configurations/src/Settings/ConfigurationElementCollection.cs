using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Cylevo.CS3.Common.Settings
{
    /// <summary>
    /// Типизированная коллекция элементов конфигурации.
    /// </summary>
    /// <remarks>
    /// Ключ элемента — значения его свойств с IsKey. У элемента без ключевых свойств (или с
    /// незаданным ключом) ключом служит сам элемент, так что такие элементы не сливаются.
    /// </remarks>
    public class ConfigurationElementCollection<T> : ConfigurationElementCollection, IEnumerable<T>
        where T : ConfigurationElement, new()
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new T();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            var keys = element.ElementInformation.Properties.Cast<PropertyInformation>()
                              .Where(p => p.IsKey)
                              .Select(p => p.Value)
                              .ToList();
            if (keys.Count == 0 || keys.Any(k => k == null))
            {
                return element;
            }
            return keys.Count == 1 ? keys[0] : string.Join("\u001F", keys);
        }

        public new IEnumerator<T> GetEnumerator()
        {
            foreach (T element in (IEnumerable)this)
            {
                yield return element;
            }
        }
    }
}
