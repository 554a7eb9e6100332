using System;
using System.Collections.Generic;

namespace Cylevo.InterMap.Routing
{
    /// <summary>
    /// Мультисловарь - это такой словарь, у которого разным ключам
    /// может соответствовать одинаковое значение
    /// </summary>
    public class MultiDictionary<TKey, TValue> : ICollection<KeyValuePair<TKey, TValue>>,
                                                 ICollection<TValue>
    {
        //Значение, обозначающее "ничего", которое используется в Element.Next и Head.Next
        private const int NIL = -1;
        //Начальное количество элементов в массиве _Elements
        private const int INITIAL_ELEMENT_CAPACITY = 16;

        /// <summary>
        /// Each key maps to a Head that stores its first value inline. Any further values sit in
        /// _Elements as a singly linked list joined through Next indices.
        /// </summary>
        private Dictionary<TKey, Head> _Table;
        //Здесь хранятся все значения
        private Element[] _Elements;
        //Количество значений в Multidictionary
        private int _ValuesCount;
        //Первый свободный элемент
        private int _NextFreeElement;
        private IEqualityComparer<TValue> _ValueEqualityComparer;
        //Ссылка на первый свободный элемент
        private int _FreeElementsHead;
        //Пустая коллекция значений, возвращается методом TryGetValue
        //Нужно для того, чтобы не создавать каждый раз новую объекта
        private ValueCollection _EmptyValueCollection;

        /// <summary>
        /// Возвращает количество ключей
        /// </summary>
        public int KeysCount
        {
            get
            {
                return _Table.Count;
            }
        }

        /// <summary>
        /// Возвращает количетво значений
        /// </summary>
        public int ValuesCount
        {
            get
            {
                return _ValuesCount;
            }
        }

        /// <summary>
        /// Возвращает ключи
        /// </summary>
        public ICollection<TKey> Keys
        {
            get
            {
                return _Table.Keys;
            }
        }

        /// <summary>
        /// Возвращает значения
        /// </summary>
        public ICollection<TValue> Values
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Инициализировать мультислоаврь с заданными эквайлайзерами
        /// </summary>
        /// <param name="keyEqualityComparer">Эквайлайзер для ключей</param>
        /// <param name="valueEqualityComparer">Эквайлайзер для значений</param>
        public MultiDictionary(IEqualityComparer<TKey> keyEqualityComparer, IEqualityComparer<TValue> valueEqualityComparer)
        {
            _Table = new Dictionary<TKey, Head>(keyEqualityComparer);
            _Elements = new Element[INITIAL_ELEMENT_CAPACITY];
            _ValueEqualityComparer = valueEqualityComparer;
            _ValuesCount = 0;
            _NextFreeElement = 0;
            _FreeElementsHead = -1;
            _EmptyValueCollection = new ValueCollection(this, new Head());
        }

        /// <summary>
        /// Инициализировать мультислоаврь
        /// </summary>
        public MultiDictionary()
            : this(EqualityComparer<TKey>.Default, EqualityComparer<TValue>.Default)
        {
        }

        /// <summary>
        /// Puts the element at the front of the free list, clears its value so no reference is
        /// held, and returns its old Next so the caller can relink the chain.
        /// </summary>
        private int _RemoveElement(int elementIndex)
        {
            Element element = _Elements[elementIndex];
            int next = element.Next;
            element.Next = _FreeElementsHead;
            element.Value = default(TValue);
            _Elements[elementIndex] = element;
            _FreeElementsHead = elementIndex;

            _ValuesCount--;

            return next;
        }

        private bool _ContainsValue(TValue value, Head head)
        {
            if (_ValueEqualityComparer.Equals(head.Value, value))
                return true;

            int elementIndex = head.Next;
            while (elementIndex != NIL)
            {
                Element element = _Elements[elementIndex];
                if (_ValueEqualityComparer.Equals(element.Value, value))
                    return true;
                else
                    elementIndex = element.Next;
            }

            return false;
        }

        #region Добавление элементов

        /// <summary>
        /// Добавить в мультислоаврь ключ и соответствующее ему значение
        /// </summary>
        /// <param name="key">Добавляемый ключ</param>
        /// <param name="value">Добавляемое значение</param>
        public void Add(TKey key, TValue value)
        {
            Head head;
            if (_Table.TryGetValue(key, out head))
            {
                //Выделяем память под элемент
                int newElement;
                if (_FreeElementsHead == NIL)
                {
                    if (_NextFreeElement >= _Elements.Length)
                        Array.Resize(ref _Elements, _Elements.Length * 2);

                    newElement = _NextFreeElement;
                    _NextFreeElement++;
                }
                else
                {
                    newElement = _FreeElementsHead;
                    _FreeElementsHead = _Elements[newElement].Next;
                }

                //Вставляем элемент впереди
                Element elem;
                // The new value always goes into the head. The old head value moves into a new
                // element at the front of the chain, so a key enumerates newest first.
                elem.Value = head.Value; //Копируем значение из головы
                elem.Next = head.Next;
                _Elements[newElement] = elem;

                //Меняем значение головы
                head.Count++;
                head.Next = newElement;
                head.Value = value; //Вставляем новое значение
                // Head is a struct, so the changed copy has to be written back to the table.
                _Table[key] = head;
            }
            else
            {
                //Создаём пустую "голову"
                head = new Head() { Value = value, Next = NIL, Count = 1 };
                _Table.Add(key, head);
            }

            _ValuesCount++;
        }

        /// <summary>
        /// Добавить в мультислоаврь ключ и соответствующие ему значения
        /// </summary>
        /// <param name="key">Добавляемый ключ</param>
        /// <param name="values">Добавляемые значения</param>
        public void Add(TKey key, IEnumerable<TValue> values)
        {
            // An empty sequence returns at once, so no key is added with zero values.
            IEnumerator<TValue> enumerator = values.GetEnumerator();
            if (!enumerator.MoveNext())
                return;

            Head head;
            if (_Table.TryGetValue(key, out head))
            {
                //Выделяем память под элемент
                int newElement;
                if (_FreeElementsHead == NIL)
                {
                    if (_NextFreeElement >= _Elements.Length)
                        Array.Resize(ref _Elements, _Elements.Length * 2);

                    newElement = _NextFreeElement;
                    _NextFreeElement++;
                }
                else
                {
                    newElement = _FreeElementsHead;
                    _FreeElementsHead = _Elements[newElement].Next;
                }

                //Вставляем элемент впереди
                Element elem;
                elem.Value = head.Value; //Копируем значение из головы
                elem.Next = head.Next;
                _Elements[newElement] = elem;

                //Меняем значение головы
                head.Count++;
                head.Next = newElement;
                head.Value = enumerator.Current; //Вставляем новое значение
            }
            else
            {
                //Создаём пустую "голову"
                head = new Head() { Value = enumerator.Current, Next = NIL, Count = 1 };
                _Table.Add(key, head);
            }

            _ValuesCount++;

            while (enumerator.MoveNext())
            {
                //Выделяем память под элемент
                int newElement;
                if (_FreeElementsHead == NIL)
                {
                    if (_NextFreeElement >= _Elements.Length)
                        Array.Resize(ref _Elements, _Elements.Length * 2);

                    newElement = _NextFreeElement;
                    _NextFreeElement++;
                }
                else
                {
                    newElement = _FreeElementsHead;
                    _FreeElementsHead = _Elements[newElement].Next;
                }

                //Вставляем элемент впереди
                Element elem;
                elem.Value = head.Value; //Копируем значение из головы
                elem.Next = head.Next;
                _Elements[newElement] = elem;

                //Меняем значение головы
                head.Count++;
                head.Next = newElement;
                head.Value = enumerator.Current; //Вставляем новое значение
                _Table[key] = head;

                _ValuesCount++;
            }

            // Writes the head back after the loop. The first branch changes only a local copy.
            _Table[key] = head;
        }

        #endregion


        #region Удаление элементов

        /// <summary>
        /// Удалить элемент
        /// </summary>
        public bool Remove(TKey key, TValue value)
        {
            Head head;
            if (!_Table.TryGetValue(key, out head))
                return false;

            if (_ValueEqualityComparer.Equals(value, head.Value))
            {
                // This was the only value, so the key itself is removed.
                if (head.Count == 1)
                {
                    _Table.Remove(key);
                    _ValuesCount--;
                }
                else
                {
                    // The first chained value is promoted into the head and its element is freed.
                    head.Value = _Elements[head.Next].Value;
                    head.Next = _RemoveElement(head.Next);
                    head.Count--;
                    _Table[key] = head;
                }

                return true;
            }

            // elementIndex trails the current element so its Next can be relinked. NIL means the
            // predecessor is the head.
            int elementIndex = NIL;
            int current = head.Next;
            while (current != NIL)
            {
                Element element = _Elements[current];
                if (_ValueEqualityComparer.Equals(element.Value, value))
                {
                    int next = _RemoveElement(current);
                    if (elementIndex == NIL)
                        head.Next = next;
                    else
                        _Elements[elementIndex].Next = next;

                    // Only the first matching value is removed, even when the same value was added
                    // more than once.
                    head.Count--;
                    _Table[key] = head;

                    return true;
                }
                else
                {
                    elementIndex = current;
                    current = element.Next;
                }
            }

            return false;
        }

        /// <summary>
        /// Удалить все элементы с данным ключем
        /// </summary>
        public bool Remove(TKey key)
        {
            Head head;
            if (!_Table.TryGetValue(key, out head))
                return false;

            int elementIndex = head.Next;
            // Each chained element is pushed onto the free list with its value cleared. The last
            // decrement counts the value stored in the head.
            Element sample = new Element();
            while (elementIndex != NIL)
            {
                int next = _Elements[elementIndex].Next;
                sample.Next = _FreeElementsHead;
                sample.Value = default(TValue);
                _Elements[elementIndex] = sample;
                _FreeElementsHead = elementIndex;
                elementIndex = next;

                _ValuesCount--;
            }

            _Table.Remove(key);
            _ValuesCount--;

            return true;
        }

        #endregion


        #region Доступ к элементам

        /// <summary>
        /// Содержится ли данный ключ в мультисловаре?
        /// </summary>
        public bool ContainsKey(TKey key)
        {
            return _Table.ContainsKey(key);
        }

        /// <summary>
        /// Получить соответствующие данному ключу значения
        /// </summary>
        public bool TryGetValues(TKey key, out ValueCollection values)
        {
            Head head;
            if (_Table.TryGetValue(key, out head))
            {
                values = new ValueCollection(this, head);
                return true;
            }
            else
            {
                // A missing key returns one shared empty collection with Count 0.
                values = _EmptyValueCollection;
                return false;
            }
        }

        /// <summary>
        /// Получить соответствующие данному ключу значения
        /// </summary>
        public ValueCollection this[TKey key]
        {
            get
            {
                Head head;
                if (_Table.TryGetValue(key, out head))
                    return new ValueCollection(this, head);
                return _EmptyValueCollection;
            }
        }

        #endregion


        #region ICollection<KeyValuePair<TKey, TValue>>
        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        /// <summary>
        /// Очистить словарь
        /// </summary>
        public void Clear()
        {
            _Table.Clear();
            //Обнуляем все значения
            for (int i = 0; i < _NextFreeElement; ++i)
                _Elements[i].Value = default(TValue);

            _ValuesCount = 0;
            _NextFreeElement = 0;
            _FreeElementsHead = -1;
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
        {
            Head head;
            if (!_Table.TryGetValue(item.Key, out head))
                return false;

            return _ContainsValue(item.Value, head);
        }

        /// <summary>
        /// Скопировать элементы в массив
        /// </summary>
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            // Throws ArgumentException when the array cannot hold every value from arrayIndex on.
            if (arrayIndex + _ValuesCount > array.Length)
                throw new ArgumentException("array");

            int position = arrayIndex;
            foreach (KeyValuePair<TKey, Head> entry in _Table)
            {
                Head head = entry.Value;
                array[position] = new KeyValuePair<TKey, TValue>(entry.Key, head.Value);
                position++;

                int index = head.Next;
                while (index != NIL)
                {
                    Element elem = _Elements[index];
                    array[position] = new KeyValuePair<TKey, TValue>(entry.Key, elem.Value);
                    position++;

                    index = elem.Next;
                }
            }
        }

        int ICollection<KeyValuePair<TKey, TValue>>.Count
        {
            get
            {
                return _ValuesCount;
            }
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly
        {
            get
            {
                return false;
            }
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
        {
            return Remove(item.Key, item.Value);
        }
        #endregion


        #region ICollection<TValue>
        void ICollection<TValue>.Add(TValue item)
        {
            throw new NotSupportedException();
        }

        void ICollection<TValue>.Clear()
        {
            throw new NotSupportedException();
        }

        bool ICollection<TValue>.Contains(TValue item)
        {
            foreach (KeyValuePair<TKey, Head> entry in _Table)
                if (_ContainsValue(item, entry.Value))
                    return true;

            return false;
        }

        void ICollection<TValue>.CopyTo(TValue[] array, int arrayIndex)
        {
            if (arrayIndex + _ValuesCount > array.Length)
                throw new ArgumentException("array");

            int position = arrayIndex;
            foreach (KeyValuePair<TKey, Head> entry in _Table)
            {
                Head head = entry.Value;
                array[position] = head.Value;
                position++;

                int index = head.Next;
                while (index != NIL)
                {
                    Element elem = _Elements[index];
                    array[position] = elem.Value;
                    position++;

                    index = elem.Next;
                }
            }
        }

        int ICollection<TValue>.Count
        {
            get
            {
                return _ValuesCount;
            }
        }

        bool ICollection<TValue>.IsReadOnly
        {
            get
            {
                return true;
            }
        }

        bool ICollection<TValue>.Remove(TValue item)
        {
            throw new NotSupportedException();
        }
        #endregion


        #region IEnumerable<KeyValuePair<TKey, TValue>>
        /// <summary>
        /// Получить перечислитель для мультисловаря
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            foreach (KeyValuePair<TKey, Head> entry in _Table)
            {
                Head head = entry.Value;
                int elementIndex = head.Next;

                yield return new KeyValuePair<TKey, TValue>(entry.Key, head.Value);

                while (elementIndex != NIL)
                {
                    Element element = _Elements[elementIndex];
                    yield return new KeyValuePair<TKey, TValue>(entry.Key, element.Value);

                    elementIndex = element.Next;
                }
            }
        }
        #endregion


        #region IEnumerable<TValue>
        /// <summary>
        /// Получить перечислитель для мультисловаря
        /// </summary>
        IEnumerator<TValue> IEnumerable<TValue>.GetEnumerator()
        {
            foreach (KeyValuePair<TKey, Head> entry in _Table)
            {
                Head head = entry.Value;
                int elementIndex = head.Next;

                yield return head.Value;

                while (elementIndex != NIL)
                {
                    Element element = _Elements[elementIndex];
                    yield return element.Value;

                    elementIndex = element.Next;
                }
            }
        }
        #endregion


        #region IEnumerable
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        #endregion


        #region Внутренние структуры

        /// <summary>
        /// Holds a copy of Head made when it was created. After the key is later changed, Count and
        /// the first value can be stale, and the Next indices may point to freed or reused
        /// elements.
        /// </summary>
        public struct ValueCollection : ICollection<TValue>
        {
            private MultiDictionary<TKey, TValue> _MultiDictionary;
            private Head _Head;

            internal ValueCollection(MultiDictionary<TKey, TValue> multiDictionary, Head head)
            {
                _MultiDictionary = multiDictionary;
                _Head = head;
            }

            void ICollection<TValue>.Add(TValue item)
            {
                throw new NotSupportedException();
            }

            void ICollection<TValue>.Clear()
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Проверяет, содержится ли данный элемент в коллекции значений
            /// </summary>
            public bool Contains(TValue item)
            {
                // The shared empty collection has a default Head, whose Value must not be
                // compared.
                if (_Head.Count == 0)
                    return false;

                return _MultiDictionary._ContainsValue(item, _Head);
            }

            /// <summary>
            /// Скопировать значения в массив
            /// </summary>
            public void CopyTo(TValue[] array, int arrayIndex)
            {
                if (arrayIndex + _Head.Count > array.Length)
                    throw new ArgumentException("array");

                if (_Head.Count == 0)
                    return;

                int position = arrayIndex;
                Element[] elements = _MultiDictionary._Elements;

                array[position] = _Head.Value;
                position++;

                int index = _Head.Next;
                while (index != NIL)
                {
                    Element elem = elements[index];
                    array[position] = elem.Value;
                    position++;

                    index = elem.Next;
                }
            }

            /// <summary>
            /// Количество элементов коллекции
            /// </summary>
            public int Count
            {
                get
                {
                    return _Head.Count;
                }
            }

            bool ICollection<TValue>.IsReadOnly
            {
                get
                {
                    return true;
                }
            }

            bool ICollection<TValue>.Remove(TValue item)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Получить перечислитель для перебора элементов коллекции
            /// </summary>
            public IEnumerator<TValue> GetEnumerator()
            {
                if (_Head.Count == 0)
                    yield break;

                int elementIndex = _Head.Next;
                yield return _Head.Value;

                while (elementIndex != NIL)
                {
                    Element element = _MultiDictionary._Elements[elementIndex];
                    yield return element.Value;

                    elementIndex = element.Next;
                }
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }
        }

        internal struct Head
        {
            public TValue Value;
            public int Count;
            public int Next;
        }

        private struct Element
        {
            public TValue Value;
            public int Next;
        }
        #endregion
    };
}
