using System;
using System.Linq;
using System.Collections.Generic;

namespace Cylevo.InterMap.Routing
{
    /// <summary>
    /// Очередь с приоритетами
    /// </summary>
    /// <typeparam name="TPriority">Тип, по которому производится сортировка</typeparam>
    /// <typeparam name="TValue">Тип элементов очереди</typeparam>
    internal class PriorityQueue<TPriority, TValue>
        : ICollection<PriorityQueue<TPriority, TValue>.Item>
          where TPriority : IComparable<TPriority>
    {
        private const int INITIAL_CAPACITY = 16;
        private Item[] _Items;
        private int _Count;
        private int _Capacity;

        /// <summary>
        /// Возвращает количество элементов в очереди
        /// </summary>
        public int Count
        {
            get
            {
                return _Count;
            }
        }

        /// <summary>
        /// Инициализировать очередь
        /// </summary>
        public PriorityQueue()
        {
            _Count = 0;
            _Capacity = 0;
            _Items = null;
        }


        private void _Reserve(int capacity)
        {
            if (_Capacity >= capacity)
                return;

            _Capacity = capacity;

            if (_Items == null)
                _Items = new Item[_Capacity];
            else
                Array.Resize(ref _Items, _Capacity);
        }


        /// <summary>
        /// Добавить в очередь
        /// </summary>
        public void Enqueue(TPriority priority, TValue value)
        {
            // Capacity grows to 16 first and then doubles.
            if (_Count + 1 > _Capacity)
            {
                if (_Capacity == 0)
                    _Reserve(INITIAL_CAPACITY);
                else
                    _Reserve(2 * _Capacity);
            }

            int index = _Count;
            _Count++;


            //Ищем место для вставки
            while (index > 0)
            {
                int parent = (index - 1) / 2;

                if (_Items[parent].Priority.CompareTo(priority) <= 0)
                    break;

                _Items[index] = _Items[parent];
                index = parent;
            }

            _Items[index].Priority = priority;
            _Items[index].Value = value;
        }

        /// <summary>
        /// Извлечь первый элемент очереди
        /// </summary>
        public Item Dequeue()
        {
            TPriority priority;
            TValue value;
            Dequeue(out priority, out value);
            return new Item() { Priority = priority, Value = value };
        }

        /// <summary>
        /// Извлечь первый элемент очереди
        /// </summary>
        public void Dequeue(out TPriority priority, out TValue value)
        {
            // Dequeue and Peek throw a plain Exception when the queue is empty.
            if (_Count <= 0)
                throw new Exception();

            _Count--;
            priority = _Items[0].Priority;
            value = _Items[0].Value;

            // Sift down: the former last item is pushed down from the root, moving the smaller
            // child up at each level.
            Item lastItem = _Items[_Count];

            //Восстановим какой-нибудь порядок
            int index = 0;
            while (true)
            {
                int index1 = index * 2 + 1;
                int index2 = index * 2 + 2;
                //Находим меньшего из сыновей
                if (index2 >= _Count)
                {
                    if (index1 >= _Count)
                        break;
                    else if (lastItem.Priority.CompareTo(_Items[index1].Priority) <= 0)
                        break;
                    else
                    {
                        _Items[index] = _Items[index1];
                        index = index1;
                        break;
                    }
                }

                if (_Items[index1].Priority.CompareTo(_Items[index2].Priority) < 0)
                {
                    if (lastItem.Priority.CompareTo(_Items[index1].Priority) <= 0)
                        break;
                    _Items[index] = _Items[index1];
                    index = index1;

                }
                else
                {
                    if (lastItem.Priority.CompareTo(_Items[index2].Priority) <= 0)
                        break;
                    _Items[index] = _Items[index2];
                    index = index2;
                }
            }
            _Items[index] = lastItem;
        }

        /// <summary>
        /// Посмотреть первый элемент очереди
        /// </summary>
        public Item Peek()
        {
            TPriority priority;
            TValue value;
            Peek(out priority, out value);
            return new Item() { Priority = priority, Value = value };
        }

        /// <summary>
        /// Посмотреть первый элемент очереди
        /// </summary>
        public void Peek(out TPriority priority, out TValue value)
        {
            if (_Count <= 0)
                throw new Exception();

            priority = _Items[0].Priority;
            value = _Items[0].Value;
        }

        /// <summary>
        /// Очистить очередь
        /// </summary>
        public void Clear()
        {
            // The slots are not cleared, so their old values stay referenced until they are
            // overwritten.
            _Count = 0;
        }


        #region ICollection
        void ICollection<Item>.Add(Item item)
        {
            Enqueue(item.Priority, item.Value);
        }

        bool ICollection<Item>.Contains(Item item)
        {
            throw new NotSupportedException();
        }

        bool ICollection<Item>.IsReadOnly
        {
            get
            {
                return false;
            }
        }

        void ICollection<Item>.CopyTo(Item[] array, int arrayIndex)
        {
            if (_Count > 0)
                Array.Copy(_Items, 0, array, arrayIndex, _Count);
        }

        bool ICollection<Item>.Remove(Item item)
        {
            throw new NotSupportedException();
        }
        #endregion


        #region IEnumerable
        /// <summary>
        /// Получить перечислитель, перечисляющий все элементы очереди по приоритету (с начала - наивысший приоритет)
        /// </summary>
        IEnumerator<Item> IEnumerable<Item>.GetEnumerator()
        {
            // Enumeration sorts a copy of the live items; the heap itself is not changed.
            return (_Items ?? new Item[0]).Take(this.Count).OrderBy(item => item.Priority).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<Item>)this).GetEnumerator();
        }
        #endregion


        #region Внутренние структуры
        public struct Item
        {
            public TPriority Priority { get; set; }
            public TValue Value { get; set; }
        }
        #endregion
    };
}
