/*
 * Resolves dotted field paths such as "Customer.Name" against a root data object by reflection,
 * segment by segment, trying a public property first and then, on string-keyed dictionaries, a
 * key. It detects paths that pass through a collection and returns an EnumerableInfo with the
 * collection, the prefix that reached it and the nearest IColorRule on the way. Callers iterate
 * that collection and pass each element with the EnumerableInfo to GetElementValue and
 * GetElementColor, which read "."- or prefix-based paths from the element and other paths from the
 * root. IsDependentEnumerable and GetDependentEnumerable handle a collection nested in each
 * element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Cylevo.CS3
{
    class DataContextAccessor
    {
        #region Поля

        /// <summary>
        /// Хранит данные контекста
        /// </summary>
        private object _DataContext;

        /// <summary>
        /// Хранит тип данных контекста
        /// </summary>
        private Type _Type;

        /// <summary>
        /// Хранит информацию о том, является ли тип Dictionary<string, ...>
        /// </summary>
        private Dictionary<Type, bool> _IsDictionaryTable = new Dictionary<Type, bool>();

        #endregion;
        #region Методы

        /// <summary>
        /// Конструктор, создаёт DataContextAccessor из указанного контекста данных
        /// </summary>
        /// <param name="dataContext">Контекст данных</param>
        public DataContextAccessor(object dataContext)
        {
            // dataContext must not be null: GetType below throws NullReferenceException, so
            // construction fails instead of a later lookup.
            _DataContext = dataContext;
            _Type = _DataContext.GetType();
        }

        /// <summary>
        /// Получает значение поля с указанным именем у контекста данных
        /// </summary>
        /// <returns>Значение поля контекста данных</returns>
        public object GetFieldValue(string fieldName)
        {
            // A leading dot is shorthand for the current collection element, which only
            // GetElementValue understands; against the root it is rejected.
            if (fieldName.StartsWith("."))
            {
                throw new Exception("Неверный контекст использования сокращения");
            }

            int index = 0;
            object value = _DataContext;

            // The walk stops once a segment yields null and returns null instead of failing, so
            // "Customer.Name" with a null Customer gives null; an empty fieldName skips the loop
            // and returns the root object itself.
            while ((value != null) && (index < fieldName.Length))
            {
                // One segment per pass: for "Customer.Name" the first pass finds the dot at 8 and
                // takes "Customer", leaving index 9; the second finds no dot, uses the length 13,
                // takes "Name", and index 14 ends the loop.
                int indexOfDot = fieldName.IndexOf('.', index);
                if (indexOfDot == -1)
                {
                    indexOfDot = fieldName.Length;
                }

                string innerFieldName = fieldName.Substring(index, indexOfDot - index);

                // Unknown properties and missing dictionary keys are not caught here, so
                // PropertyNotFoundException or KeyNotFoundException reaches the caller.
                value = _GetPropertyValue(value, innerFieldName);

                index = indexOfDot + 1;
            }

            return value;
        }

        /// <summary>
        /// Определяет, является ли поле коллекцией
        /// </summary>
        /// <param name="fieldName">Имя поля контекста данных</param>
        /// <returns>Является ли поле коллекцией</returns>
        public bool IsEnumerable(string fieldName)
        {
            // Same segment walk as GetFieldValue, but it answers at the first collection on the
            // path and turns an unresolvable segment into false instead of an exception.
            try
            {
                int index = 0;
                object value = _DataContext;

                while ((value != null) && (index < fieldName.Length))
                {
                    int indexOfDot = fieldName.IndexOf('.', index);
                    if (indexOfDot == -1)
                    {
                        indexOfDot = fieldName.Length;
                    }

                    object lastValue = value;
                    string innerFieldName = fieldName.Substring(index, indexOfDot - index);

                    value = _GetPropertyValue(value, innerFieldName);

                    // A null value is judged by the declared property type, so a null List-typed
                    // property still counts as a collection; when lastValue is a dictionary the
                    // segment is a key, _GetPropertyType returns null and _IsEnumerable(null) is
                    // false.
                    if (value == null)
                    {
                        Type valueType = _GetPropertyType(lastValue.GetType(), innerFieldName);
                        return _IsEnumerable(valueType) && (!_IsStringDictionary(valueType));
                    }

                    // String-keyed dictionaries are walked through as plain objects, not treated
                    // as collections; because this fires at the first collection, "Orders.Total"
                    // is true whenever Orders is a list.
                    if (_IsEnumerable(value.GetType()) && (!_IsStringDictionary(value.GetType())))
                    {
                        return true;
                    }

                    index = indexOfDot + 1;
                }

                return false;
            }
            catch (KeyNotFoundException)
            {
                // Missing keys and properties mean "not a collection", so GetElementValue can
                // probe any path without its own try block.
                return false;
            }
            catch (PropertyNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// Получает информацию о коллекции-поле контекста данных
        /// </summary>
        /// <param name="fieldName">Наименование поля</param>
        /// <returns>Информация о коллекции</returns>
        public EnumerableInfo GetEnumerable(string fieldName)
        {
            int index = 0;
            object value = _DataContext;
            // Starts with the root object if it implements IColorRule and is replaced by each
            // IColorRule met on the path, the collection included, so the deepest one wins.
            IColorRule colorRule = _DataContext as IColorRule;

            while ((value != null) && (index < fieldName.Length))
            {
                int indexOfDot = fieldName.IndexOf('.', index);
                if (indexOfDot == -1)
                {
                    indexOfDot = fieldName.Length;
                }

                object lastValue = value;
                string innerFieldName = fieldName.Substring(index, indexOfDot - index);

                value = _GetPropertyValue(value, innerFieldName);

                // A null property whose declared type is a collection becomes an empty object
                // array, so callers get zero items; a null non-collection property throws.
                if (value == null)
                {
                    Type valueType = _GetPropertyType(lastValue.GetType(), innerFieldName);
                    if (!_IsEnumerable(valueType))
                    {
                        throw new Exception();
                    }

                    return new EnumerableInfo
                    {
                        Collection = Array.CreateInstance(typeof(object), 0),
                        Prefix = fieldName.Substring(0, indexOfDot),
                        ColorRule = colorRule,
                    };
                }

                if (value is IColorRule)
                {
                    colorRule = value as IColorRule;
                }

                // Same test as IsEnumerable on the runtime value, but here unknown segments are
                // not caught and throw.
                if ((value is IEnumerable) && (!(value is string)) && (!_IsStringDictionary(value)))
                {
                    // Prefix is the path up to and including this segment: for "Orders.Total" with
                    // Orders a list, indexOfDot is 6 and Prefix is "Orders"; later segments are
                    // left for GetElementValue.
                    return new EnumerableInfo
                    {
                        Collection = value as IEnumerable,
                        Prefix = fieldName.Substring(0, indexOfDot),
                        ColorRule = colorRule,
                    };
                }

                index = indexOfDot + 1;
            }

            throw new Exception();
        }

        /// <summary>
        /// По контексту коллекции и элементу получает значение поля элемента коллекции
        /// </summary>
        /// <param name="fieldName">Имя поля</param>
        /// <param name="enumerableInfo">Контекст коллекции</param>
        /// <param name="element">Элемент коллекции</param>
        /// <param name="order">Порядковый номер элемента</param>
        /// <returns>Значение поля</returns>
        public object GetElementValue(string fieldName, EnumerableInfo enumerableInfo, object element, int order = 0)
        {
            // ".Name" reads Name straight from the element, with no prefix check and no "order"
            // fallback.
            if (fieldName.StartsWith("."))
            {
                string innerFieldName = fieldName.Substring(1);
                return _GetPropertyValue(element, innerFieldName);
            }

            if (fieldName == enumerableInfo.Prefix)
            {
                return element;
            }

            if (fieldName.StartsWith(enumerableInfo.Prefix + "."))
            {
                // With Prefix "Orders", "Orders.Customer.Name" gives "Customer.Name", which
                // _GetPropertyValue splits at its first dot and resolves on the element.
                string innerFieldName = fieldName.Substring(enumerableInfo.Prefix.Length + 1);
                try
                {
                    return _GetPropertyValue(element, innerFieldName);
                }
                catch (KeyNotFoundException)
                {
                    // "order" in any letter case is a pseudo-field: when the element lacks such a
                    // key or property, the caller's order number is returned; the default 0, or
                    // any value below 1, rethrows the original exception.
                    if (innerFieldName.ToLower() == "order")
                    {
                        if (order > 0)
                        {
                            return order;
                        }
                    }

                    throw;
                }
                catch (PropertyNotFoundException)
                {
                    if (innerFieldName.ToLower() == "order")
                    {
                        if (order > 0)
                        {
                            return order;
                        }
                    }

                    throw;
                }
            }

            // Any other path is resolved from the root context, but one that passes through a
            // collection throws, so a row draws from a single collection.
            if (IsEnumerable(fieldName))
            {
                throw new Exception("Использование нескольких коллекций в одном списке или в одной таблице запрещено");
            }

            return GetFieldValue(fieldName);
        }

        /// <summary>
        /// Получает свойство Color элемента коллекции или элемента ячейки
        /// </summary>
        /// <param name="fieldName">Имя поля, к которому необходимо получить цвет</param>
        /// <param name="enumerableInfo">Информация о коллекции</param>
        /// <param name="element">Элемент коллекции</param>
        /// <param name="value">Значение ячейки</param>
        /// <returns>Значение свойства Color</returns>
        public string GetElementColor(string fieldName, EnumerableInfo enumerableInfo, object element, object value)
        {
            IColorRule colorRule;

            // Rule precedence is the cell value, then the element, then the rule captured with the
            // collection; with none of these there is no color.
            if (value is IColorRule)
            {
                colorRule = value as IColorRule;
            }
            else if (element is IColorRule)
            {
                colorRule = element as IColorRule;
            }
            else if (enumerableInfo.ColorRule != null)
            {
                colorRule = enumerableInfo.ColorRule;
            }
            else
            {
                return null;
            }

            // The dot and prefix forms pass the name relative to the element plus the cell value;
            // the bare prefix passes its full name and the element itself; root paths get no
            // color.
            if (fieldName.StartsWith("."))
            {
                string innerFieldName = fieldName.Substring(1);
                return colorRule.GetColor(innerFieldName, value);
            }

            if (fieldName == enumerableInfo.Prefix)
            {
                return colorRule.GetColor(fieldName, element);
            }

            if (fieldName.StartsWith(enumerableInfo.Prefix + "."))
            {
                string innerFieldName = fieldName.Substring(enumerableInfo.Prefix.Length + 1);
                return colorRule.GetColor(innerFieldName, value);
            }

            return null;
        }

        /// <summary>
        /// Можно ли получить зависимую коллекцию элементов 
        /// </summary>
        /// <param name="fieldName">Наименование поля коллекции</param>
        /// <param name="groupEnumerableInfo">Контекст основной коллекции</param>
        /// <returns>true - можно, false - нельзя</returns>
        public bool IsDependentEnumerable(string fieldName, EnumerableInfo groupEnumerableInfo)
        {
            // Only a path strictly below the group prefix can name a dependent collection:
            // "Orders" itself, or "Customers.X" under prefix "Orders", gives false.
            if (fieldName == groupEnumerableInfo.Prefix)
            {
                return false;
            }

            if (!fieldName.StartsWith(groupEnumerableInfo.Prefix + "."))
            {
                return false;
            }

            // Works on types, so it can be asked before any element exists: the first loop walks
            // from the root to the first collection and takes its element type; a null value
            // before one ends in false.
            int index = 0;
            object value = _DataContext;
            Type type = null;

            int indexOfDot;
            string innerFieldName;

            while ((value != null) && (index < fieldName.Length))
            {
                indexOfDot = fieldName.IndexOf('.', index);
                if (indexOfDot == -1)
                {
                    indexOfDot = fieldName.Length;
                }

                innerFieldName = fieldName.Substring(index, indexOfDot - index);


                index = indexOfDot + 1;

                value = _GetPropertyValue(value, innerFieldName);

                if ((value is IEnumerable) && (!(value is string)) && (!_IsStringDictionary(value)))
                {
                    // The element type comes from the first non-null item, or from the declared
                    // element type when there is none.
                    type = _GetElementType(value as IEnumerable);
                    break;
                }
            }

            if (type == null)
            {
                return false;
            }

            // Example: prefix "Orders", field "Orders.Lines": the first loop stops at Orders with
            // index 7, this loop reads the declared type of Lines on the element type, and a List
            // type returns true.
            while (index < fieldName.Length)
            {
                indexOfDot = fieldName.IndexOf('.', index);
                if (indexOfDot == -1)
                {
                    indexOfDot = fieldName.Length;
                }

                innerFieldName = fieldName.Substring(index, indexOfDot - index);

                index = indexOfDot + 1;

                // Only declared properties can be followed, so a segment that is a dictionary key
                // yields null and the answer is false.
                type = _GetPropertyType(type, innerFieldName);

                if (type == null)
                {
                    break;
                }

                if (type.GetInterfaces().Contains(typeof(IEnumerable)) && (type != typeof(string) && (!_IsStringDictionary(type))))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Получает зависимую коллекцию элементов 
        /// </summary>
        /// <param name="fieldName">Наименование поля коллекции</param>
        /// <param name="groupEnumerableInfo">Контекст основной коллекции</param>
        /// <param name="element">Текущий элемент основной коллекции</param>
        /// <returns>Зависимая коллекция элементов</returns>
        public EnumerableInfo GetDependentEnumerable(string fieldName, EnumerableInfo groupEnumerableInfo, object element)
        {
            // fieldName must start with the group prefix plus a dot, as IsDependentEnumerable
            // checks; index then points past that dot and the walk starts at the element, not the
            // root.
            int index = groupEnumerableInfo.Prefix.Length + 1;
            object value = element;

            IColorRule colorRule;

            // Precedence is the element, then the group's rule, then the root object; any
            // IColorRule met further down the path replaces it.
            if (element is IColorRule)
            {
                colorRule = element as IColorRule;
            }
            else if (groupEnumerableInfo.ColorRule != null)
            {
                colorRule = groupEnumerableInfo.ColorRule;
            }
            else
            {
                colorRule = _DataContext as IColorRule;
            }

            while ((value != null) && (index < fieldName.Length))
            {
                int indexOfDot = fieldName.IndexOf('.', index);
                if (indexOfDot == -1)
                {
                    indexOfDot = fieldName.Length;
                }

                object lastValue = value;
                string innerFieldName = fieldName.Substring(index, indexOfDot - index);

                value = _GetPropertyValue(value, innerFieldName);

                if (value == null)
                {
                    Type valueType = _GetPropertyType(lastValue.GetType(), innerFieldName);
                    if (!_IsEnumerable(valueType))
                    {
                        throw new Exception();
                    }

                    return new EnumerableInfo
                    {
                        Collection = Array.CreateInstance(typeof(object), 0),
                        Prefix = fieldName.Substring(0, indexOfDot),
                        ColorRule = colorRule,
                    };
                }

                if (value is IColorRule)
                {
                    colorRule = value as IColorRule;
                }

                if (value is IEnumerable)
                {
                    // Prefix is the full path to the nested collection: with prefix "Orders" and
                    // field "Orders.Lines.Qty", index 7, segment "Lines", indexOfDot 12, Prefix
                    // "Orders.Lines", so inner elements use "Orders.Lines.X".
                    return new EnumerableInfo
                    {
                        Collection = value as IEnumerable,
                        Prefix = fieldName.Substring(0, indexOfDot),
                        ColorRule = colorRule,
                    };
                }

                index = indexOfDot + 1;
            }

            throw new Exception();
        }

        /// <summary>
        /// Получает значение свойства объекта с указанным именем
        /// </summary>
        /// <param name="obj">Объект, чьё свойство получается</param>
        /// <param name="propertyName">Имя свойства объекта</param>
        /// <returns>Значение свойства объека</returns>
        private object _GetPropertyValue(object obj, string propertyName)
        {
            // A null object gives null, so chained lookups through a null intermediate end
            // quietly.
            if (obj == null)
            {
                return null;
            }

            int indexOfDot = propertyName.IndexOf('.');
            if (indexOfDot == -1)
            {
                PropertyInfo propertyInfo = obj.GetType().GetProperty(propertyName);
                if (propertyInfo == null)
                {
                    // Properties win over keys: on a Dictionary<string, object> the name "Count"
                    // returns the entry count even when a "Count" key exists.
                    if (_IsStringDictionary(obj))
                    {
                        return _GetDictionaryElementValue(obj, propertyName);
                    }
                    else
                    {
                        // This and the KeyNotFoundException for a missing key are the exceptions
                        // IsEnumerable and GetElementValue catch.
                        throw new PropertyNotFoundException(String.Format("Не найдено свойство {0} у объекта {1}", propertyName, obj));
                    }
                }

                return propertyInfo.GetValue(obj, null);
            }
            else
            {
                // A name still holding dots, as GetElementValue passes, is split at its first dot:
                // "Customer.Name" reads Customer, then Name on that result.
                string innerName = propertyName.Substring(0, indexOfDot);
                string remainingName = propertyName.Substring(indexOfDot + 1);

                object innerValue = _GetPropertyValue(obj, innerName);
                return _GetPropertyValue(innerValue, remainingName);
            }
        }

        /// <summary>
        /// Возвращает тип элементов последовательности
        /// </summary>
        /// <param name="enumerable">Перечисление</param>
        /// <returns>Тип элементов последовательности</returns>
        private Type _GetElementType(IEnumerable enumerable)
        {
            // Returns the runtime type of the first non-null element, which may be more specific
            // than the declared type.
            foreach (object element in enumerable)
            {
                if (element != null)
                {
                    return element.GetType();
                }
            }

            if (enumerable is Array)
            {
                return enumerable.GetType().GetElementType();
            }

            // For an empty or all-null non-array collection the T of the first IEnumerable<T>
            // interface is used, so an empty List<Order> gives Order.
            Type genericEnumerable = enumerable.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            if (genericEnumerable != null)
            {
                return genericEnumerable.GetGenericArguments()[0];
            }

            // A non-generic collection with no non-null items, such as an empty ArrayList, cannot
            // be typed and throws.
            throw new InvalidOperationException("Не удалось определить тип элементов коллекции");
        }

        /// <summary>
        /// Получает тип свойства
        /// </summary>
        /// <param name="objType">Тип объекта</param>
        /// <param name="propertyName">Наименование свойства</param>
        /// <returns>Тип свойства</returns>
        private Type _GetPropertyType(Type objType, string propertyName)
        {
            // Null when the type declares no public property of that name, as for dictionary keys.
            PropertyInfo propertyInfo = objType.GetProperty(propertyName);
            if (propertyInfo == null)
            {
                return null;
            }
            return propertyInfo.PropertyType;
        }

        /// <summary>
        /// Определяет, является ли объект перечислением
        /// </summary>
        /// <param name="type">Тип объекта</param>
        /// <returns>Является ли объект перечислением</returns>
        private bool _IsEnumerable(Type type)
        {
            if (!typeof(IEnumerable).IsAssignableFrom(type))
            {
                return false;
            }

            if (type == typeof(string))
            {
                return false;
            }

            return true;
        }

        private bool _IsStringDictionary(object obj)
        {
            return _IsStringDictionary(obj.GetType());
        }

        private bool _IsStringDictionary(Type type)
        {
            if (!_IsDictionaryTable.ContainsKey(type))
            {
                Type genericDictionaryType = typeof(IDictionary<,>);
                // Only the key type of the first generic IDictionary<,> interface counts:
                // Dictionary<string, int> qualifies, Dictionary<int, string> and a non-generic
                // Hashtable do not.
                Type firstDictionaryInterface = type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == genericDictionaryType);
                _IsDictionaryTable[type] = firstDictionaryInterface == null ? false : (firstDictionaryInterface.GetGenericArguments()[0] == typeof(string));
            }

            return _IsDictionaryTable[type];
        }

        private object _GetDictionaryElementValue(object dictionary, string key)
        {
            try
            {
                // Reads through the indexer property "Item" by reflection; a failure inside the
                // indexer, such as a missing key, arrives as TargetInvocationException and is
                // rethrown as KeyNotFoundException so callers see one type.
                return dictionary.GetType().GetProperty("Item").GetValue(dictionary, new object[] { key });
            }
            catch (TargetInvocationException)
            {
                throw new KeyNotFoundException(String.Format("Не найден элемент с ключём {0} в коллекции {1}", key, dictionary));
            }
        }

        #endregion;
    }
}
