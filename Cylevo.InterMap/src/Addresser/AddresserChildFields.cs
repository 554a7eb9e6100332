using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Cylevo.Sys.Addresser;

namespace Cylevo.InterMap.Addresser
{
    /// <summary>
    /// <para xml:lang="ru">Список адресов дочерних элементов (справочник).</para>
    /// <para xml:lang="en">List of addresses of child elements (dictionary).</para>
    /// </summary>
    [Serializable]
    public class AddresserChildFields : ISerializable
    {
        private const string dicSerializationName = @"dic";
        private const string listSerializationName = @"list";

        /// <summary>
        /// Maps each classifier type to the identifiers of its child objects, in the order they
        /// were added to that type.
        /// </summary>
        private Dictionary<ClassifierType, List<Guid>> _dic;
        /// <summary>
        /// Holds each key of the dictionary once, in the order the key was first added; Add, Remove
        /// and Clear update both collections together so they stay in step.
        /// </summary>
        private List<ClassifierType> _list;

        /// <summary>
        /// <para xml:lang="ru">Создает экземпляр класса <see cref="AddresserChildFields"/>.</para>
        /// <para xml:lang="en">Creates an instance of the <see cref="AddresserChildFields"/> class.</para>
        /// </summary>
        /// <param name="dic">
        /// <para xml:lang="ru">Список адресов дочерних элементов (справочник).</para>
        /// <para xml:lang="en">List of addresses of child elements (dictionary).</para></param>
        /// <param name="list">
        /// <para xml:lang="ru">Вспомогательный список адресов дочерних элементов.</para>
        /// <para xml:lang="en">Auxiliary list of addresses of child elements.</para></param>
        public AddresserChildFields(Dictionary<ClassifierType, List<Guid>> dic, List<ClassifierType> list)
        {
            // Both collections are kept by reference, not copied, so changes made here are seen by
            // the owner that passed them in, and changes made there are seen here.
            _dic = dic;
            _list = list;
        }

        /// <summary>
        /// <para xml:lang="ru">Добавляет адрес объекта.</para>
        /// <para xml:lang="en">Adds the address of the object.</para>
        /// </summary>
        /// <param name="key">
        /// <para xml:lang="ru">Тип классификатора.</para>
        /// <para xml:lang="en">Type of classifier.</para></param>
        /// <param name="value">
        /// <para xml:lang="ru">Идентификатор объекта классификатора.</para>
        /// <para xml:lang="en">Identifier of the classifier object.</para></param>
        public void Add(ClassifierType key, Guid value)
        {
            // A repeated identifier under the same key is appended again, so a list can hold
            // duplicates.
            if (_dic.ContainsKey(key))
                _dic[key].Add(value);
            else
            {
                // The key is new, so a fresh list is started with this one identifier and the key
                // is also recorded in the key list.
                List<Guid> lstGuids = new List<Guid>();
                lstGuids.Add(value);
                _dic.Add(key, lstGuids);
                _list.Add(key);
            }
        }

        /// <summary>
        /// <para xml:lang="ru">Удаляет адрес объекта.</para>
        /// <para xml:lang="en">Removes the address of the object.</para>
        /// </summary>
        /// <param name="key">
        /// <para xml:lang="ru">Тип классификатора, из которого удалить объект.</para>
        /// <para xml:lang="en">The type of classifier from which you want to remove an object.</para></param>
        public void Remove(ClassifierType key)
        {
            // Both calls do nothing if the key is absent; every identifier stored under the key is
            // dropped together.
            _dic.Remove(key);
            _list.Remove(key);
        }

        /// <summary>
        /// <para xml:lang="ru">Очищает справочник.</para>
        /// <para xml:lang="en">Clears the dictionary.</para>
        /// </summary>
        public void Clear()
        {
            // Because the collections are shared, clearing here also empties the dictionary and
            // list held by whoever supplied them.
            _dic.Clear();
            _list.Clear();
        }

        /// <summary>
        /// <para xml:lang="ru">Определяет, содержит ли справочник указанное значение.</para>
        /// <para xml:lang="en">Determines whether the dictionary contains the specified value.</para>
        /// </summary>
        /// <param name="key">
        /// <para xml:lang="ru">Ключ.</para>
        /// <para xml:lang="en">Key.</para></param>
        public bool ContainsKey(ClassifierType key)
        {
            return _dic.ContainsKey(key);
        }

        /// <summary>
        /// <para xml:lang="ru">Возвращает перечислитель, осуществляющий перебор элементов справочника.</para>
        /// <para xml:lang="en">Returns an enumerator that iterates through the dictionary.</para>
        /// </summary>
        public Dictionary<ClassifierType, List<Guid>>.Enumerator GetEnumerator()
        {
            // The enumerator walks the dictionary, not the key list, so the order of keys is that
            // of the dictionary.
            return _dic.GetEnumerator();
        }

        /// <summary>
        /// <para xml:lang="ru"> Получает количество пар ключ/значение, содержащихся в справочнике.</para>
        /// <para xml:lang="en">Gets the number of key / value pairs contained in the dictionary.</para>
        /// </summary>
        /// <value>
        /// <para xml:lang="ru">Количество пар ключ/значение, содержащихся в справочнике.</para>
        /// <para xml:lang="en">The number of key / value pairs contained in the dictionary.</para>
        /// </value>
        public int Count
        {
            get { return _dic.Count; }
        }

        /// <summary>
        /// <para xml:lang="ru">Получает содержащий ключи объект <see cref="Dictionary{TKey,TValue}.KeyCollection"/>.</para>
        /// <para xml:lang="en">Gets an object containing the keys of the <see cref="Dictionary{TKey,TValue}.KeyCollection"/>.</para>
        /// </summary>
        /// <value>
        /// <para xml:lang="ru">Объект <see cref="Dictionary{TKey,TValue}.KeyCollection"/>, содержащий ключи объекта <see cref="Dictionary{TKey,TValue}"/>.</para>
        /// <para xml:lang="en">The <see cref="Dictionary{TKey,TValue}.KeyCollection"/> object containing the keys of the object <see cref="Dictionary{TKey,TValue}"/>.</para>
        /// </value>
        public Dictionary<ClassifierType, List<Guid>>.KeyCollection Keys
        {
            get { return _dic.Keys; }
        }

        /// <summary>
        /// <para xml:lang="ru">Получает содержащий значения объект <see cref="Dictionary{TKey,TValue}.ValueCollection"/>.</para>
        /// <para xml:lang="en">Gets an object containing the <see cref="Dictionary{TKey,TValue}.ValueCollection"/> values.</para>
        /// </summary>
        /// <value>
        /// <para xml:lang="ru">Объект <see cref="Dictionary{TKey,TValue}.ValueCollection"/>, содержащий значения этого объекта.</para>
        /// <para xml:lang="en">The <see cref="Dictionary{TKey,TValue}.ValueCollection"/> object containing the values of this object.</para>
        /// </value>
        public Dictionary<ClassifierType, List<Guid>>.ValueCollection Values
        {
            get { return _dic.Values; }
        }

        /// <summary>
        /// <para xml:lang="ru">Возвращает адрес объекта, содержащийся в справочнике.</para>
        /// <para xml:lang="en">Returns the address of the object contained in the dictionary.</para>
        /// </summary>
        /// <value>
        /// <para xml:lang="ru">Адрес объекта.</para>
        /// <para xml:lang="en">Object address.</para>
        /// </value>
        /// <param name="key">
        /// <para xml:lang="ru">Тип классификатора.</para>
        /// <para xml:lang="en">Type of classifier.</para>
        /// </param>
        public List<Guid> this[ClassifierType key]
        {
            // Throws KeyNotFoundException for a key that was never added; check ContainsKey first.
            // The list returned is the stored one, so changing it changes this object.
            get { return _dic[key]; }
        }

        /// <summary>
        /// <para xml:lang="ru">Создает экземпляр класса <see cref="AddresserChildFields"/>.</para>
        /// <para xml:lang="en">Creates an instance of the <see cref="AddresserChildFields"/> class.</para>
        /// </summary>
        /// <param name="info">
        /// <para xml:lang="ru">Данные, необходимые для сериализации.</para>
        ///<para xml:lang="en">Data required for serialization.</para>
        /// </param>
        /// <param name="context">
        /// <para xml:lang="ru">Информация о целевом объекте сериализации.</para>
        /// <para xml:lang="en">Information about the target object of serialization.</para>
        /// </param>
        public AddresserChildFields(
            SerializationInfo info,
            StreamingContext context) :
          base()
        {
            // TryGetValue is an extension outside this class; the fields are filled from the
            // entries named "dic" and "list", the same names GetObjectData writes.
            info.TryGetValue(dicSerializationName, ref _dic);
            info.TryGetValue(listSerializationName, ref _list);
        }

        #region ISerializable
        /// <summary>
        /// <para xml:lang="ru">Заполняет <see cref="SerializationInfo"/> данными, необходимыми для сериализации справочника.</para>
        /// <para xml:lang="en">Populates <see cref="SerializationInfo"/> with the data needed to serialize the dictionary.</para>
        /// </summary>
        /// <param name="info">
        /// <para xml:lang="ru">Данные, необходимые для сериализации.</para>
        ///<para xml:lang="en">Data required for serialization.</para>
        /// </param>
        /// <param name="context">
        /// <para xml:lang="ru">Информация о целевом объекте сериализации.</para>
        /// <para xml:lang="en">Information about the target object of serialization.</para>
        /// </param>
        public void GetObjectData(
            SerializationInfo info,
            StreamingContext context)
        {
            // The entry name must match the one read in the serialization constructor, or the
            // dictionary is lost on round trip.
            info.AddValue(
                dicSerializationName,
                _dic, typeof(Dictionary<ClassifierType, List<Guid>>));
            info.AddValue(
                listSerializationName,
                _list, typeof(List<ClassifierType>));
        }
        #endregion
    }
}
