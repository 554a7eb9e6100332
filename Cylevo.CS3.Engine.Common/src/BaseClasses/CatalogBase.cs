/*
 * Holds a read-only catalog of items keyed by a string that each subclass derives from an item,
 * and offers static helpers that fill it from a JSON array read from a stream or an embedded
 * resource. The constructor builds the lookup dictionary once, and every mutating dictionary
 * member throws NotSupportedException. Enumerating the catalog directly yields the items, while
 * enumerating it through IDictionary yields key/item pairs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace Cylevo.CS3.Engine.Common.BaseClasses
{
    /// <summary>
    /// Because the public GetEnumerator returns values, a plain foreach over a catalog yields T;
    /// cast to IDictionary&lt;string, T&gt; to iterate pairs.
    /// </summary>
    public abstract class CatalogBase<T> : IDictionary<string, T>, IEnumerable<T>
    {
        private Dictionary<string, T> _Items;

        #region PasInfos

        public string Name { get; set; }
        public string Description { get; set; }

        #endregion

        #region Загрузка данных

        /// <summary>
        /// A null assembly makes the method call itself once with the assembly that defines T. A
        /// missing resource gives a null stream, which fails inside LoadItemsFromJson and comes
        /// back wrapped in its exception.
        /// </summary>
        protected static T[] LoadItemsFromEmbeddedResource(string resourceName, Assembly assembly = null)
        {
            if (assembly is null)
                return LoadItemsFromEmbeddedResource
                    (resourceName, Assembly.GetAssembly(typeof(T)));

            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                return LoadItemsFromJson(stream);
        }


        /// <summary>
        /// Reads the whole stream as text and deserializes one JSON array. Any failure, including a
        /// null stream or a JSON null literal reaching ToArray, is rethrown as a plain Exception
        /// with the cause as inner exception. The StreamReader disposes the stream.
        /// </summary>
        protected static T[] LoadItemsFromJson(Stream stream)
        {
            try
            {
                using (var sr = new StreamReader(stream))
                    return JsonConvert.DeserializeObject<T[]>(sr.ReadToEnd()).ToArray();
            }
            catch (Exception ex)
            {
                throw new Exception(
                    "Не удалось загрузить каталог радиоактивных веществ из файла ресурса", ex
                );
            }
        }

        #endregion

        /// <summary>
        /// ToDictionary throws on duplicate or null keys. GetKey is called from the base
        /// constructor, so an override runs before the subclass constructor body.
        /// </summary>
        protected CatalogBase(IEnumerable<T> items)
        {
            this._Items = items.ToDictionary(GetKey);
        }

        /// <summary>
        /// Must return a distinct, non-null key for each item.
        /// </summary>
        protected abstract string GetKey(T item);

        #region Методы

        /// <summary>
        /// Example: null Name, 3 items, Description "x" gives "Безымянный справочник элементов типа
        /// T; 3 элементов; x".
        /// </summary>
        public override string ToString()
        {
            // Часть 1
            string str = this.Name switch
            {
                var n when String.IsNullOrEmpty(n) =>
                    $"Безымянный справочник элементов типа {typeof(T).Name}",
                var n =>
                    this.Name
            };

            // Часть 2
            str += $"; {this._Items.Count} элементов";

            // Часть 3
            if (!String.IsNullOrEmpty(this.Description))
                str += $"; {this.Description}";

            return str;
        }

        #endregion

        #region IDictionary<string, T> Members

        int ICollection<KeyValuePair<string, T>>.Count => this._Items.Count;
        bool IDictionary<string, T>.TryGetValue(string key, out T value) => _Items.TryGetValue(key, out value);
        /// <summary>
        /// A missing key throws KeyNotFoundException; TryGetValue is the non-throwing lookup.
        /// </summary>
        public T this[string key] { get => _Items[key]; set => throw new NotSupportedException(); }
        public IEnumerator<T> GetEnumerator() => this._Items.Values.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => this.GetEnumerator();
        IEnumerator<KeyValuePair<string, T>> IEnumerable<KeyValuePair<string, T>>.GetEnumerator() => this._Items.GetEnumerator();
        void ICollection<KeyValuePair<string, T>>.Add(KeyValuePair<string, T> item) => throw new NotSupportedException();
        bool ICollection<KeyValuePair<string, T>>.Contains(KeyValuePair<string, T> item) => this._Items.Contains(item);
        void ICollection<KeyValuePair<string, T>>.CopyTo(KeyValuePair<string, T>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, T>>)this._Items).CopyTo(array, arrayIndex);
        bool ICollection<KeyValuePair<string, T>>.Remove(KeyValuePair<string, T> item) => throw new NotSupportedException();
        void IDictionary<string, T>.Add(string key, T value) => throw new NotSupportedException();
        bool IDictionary<string, T>.ContainsKey(string key) => this._Items.ContainsKey(key);
        bool IDictionary<string, T>.Remove(string key) => throw new NotSupportedException();
        void ICollection<KeyValuePair<string, T>>.Clear() => throw new NotSupportedException();
        bool ICollection<KeyValuePair<string, T>>.IsReadOnly => true;
        ICollection<string> IDictionary<string, T>.Keys => this._Items.Keys;
        ICollection<T> IDictionary<string, T>.Values => this._Items.Values;

        #endregion
    }
}
