/*
 * Holds spatial objects keyed by integer code in a Hashtable. Objects are loaded from a file or
 * stream of records, each an Int32 byte count followed by that many bytes, which a subclass turns
 * into an object through Deserialize. Save writes the same record layout back through Serialize.
 * Add gives objects with code 0 new negative codes, replaces entries with the same code and marks
 * the dictionary changed; Save clears that flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Определяет базовый класс отражения для любой картографической коллекции указанного типа.
    /// </summary>
    public abstract class DictionaryBase : IEnumerable
    {
        #region Конструкторы

        /// <exclude/>
        internal DictionaryBase(string fileName)
        {
            // Deserialize runs from this constructor before any subclass constructor body, so
            // overrides must not rely on fields that a subclass sets in its own constructor.
            _IsChanged = false;
            _LastUserCode = 0;
            _Collection = new Hashtable();
            //Чтение из указанного файла
            if (File.Exists(fileName))
            {
                Stream fs = File.OpenRead(fileName);
                BinaryReader br = new BinaryReader(fs);
                // An empty file leaves the dictionary empty. Otherwise records are read until
                // fewer than two bytes remain.
                if (fs.Length == 0)
                {
                    fs.Close();
                    return;
                }
                do
                {
                    int count = br.ReadInt32();
                    byte[] buff = br.ReadBytes(count);
                    SpatialObject tmp = Deserialize(buff);
                    this.Add(tmp);
                }
                while (fs.Position < fs.Length - 1);

                fs.Close();
            }
        }

        /// <exclude/>
        internal DictionaryBase(Stream stream)
        {
            _IsChanged = false;
            _LastUserCode = 0;
            _Collection = new Hashtable();
            //Чтение из указанного потока
            BinaryReader br = new BinaryReader(stream);
            // Unlike the file constructor, there is no empty check here. The stream must hold at
            // least one record from its current position, and it is left open.
            do
            {
                int count = br.ReadInt32();
                byte[] buff = br.ReadBytes(count);
                SpatialObject tmp = Deserialize(buff);
                this.Add(tmp);
            }
            while (stream.Position < stream.Length - 1);
        }

        #endregion

        #region Закрытые методы и к Событию

        /// <exclude/>
        private void _SpatialObjectChange(SpatialObject sender)
        {
            _Change();
        }

        /// <exclude/>
        private void _Change()
        {
            _IsChanged = true;
        }

        #endregion

        #region Реализация абстрактных методов

        /// <exclude/>
        protected abstract byte[] Serialize(SpatialObject value);

        /// <exclude/>
        protected abstract SpatialObject Deserialize(byte[] value);

        #endregion

        #region Реализация IEnumerable

        /// <exclude/>
        public IEnumerator GetEnumerator()
        {
            // Values come out in Hashtable order, which is neither insertion order nor code order.
            return _Collection.Values.GetEnumerator();
        }

        #endregion

        #region Закрытые Поля и свойства

        /// <exclude/>
        private Hashtable _Collection;

        /// <exclude/>
        private int _LastUserCode;

        /// <exclude/>
        private bool _IsChanged;

        #endregion

        #region Перегружаемые свойства

        /// <exclude/>
        internal abstract string FileName { get; }

        #endregion

        /// <summary>
        /// Количество элементов, содержащихся в коллекции.
        /// </summary>
        public int Count
        {
            get
            {
                return _Collection.Count;
            }
        }

        /// <exclude/>
        public bool IsChanged
        {
            get
            {
                return _IsChanged;
            }
        }

        /// <exclude/>
        public SpatialObject this[int code]
        {
            // An unknown code returns null, and the typed indexers in subclasses pass that null
            // on.
            get
            {
                if (_Collection.ContainsKey(code))
                {
                    return (SpatialObject)_Collection[code];
                }
                else
                {
                    return null;
                }
            }
        }

        #region Открытые Методы

        /// <exclude/>
        public void Save()
        {
            // The target is the application base directory plus FileName. Objects flagged
            // IsInternal are skipped, and if no record was written the file is deleted.
            Stream fs = File.Create(AppDomain.CurrentDomain.BaseDirectory + FileName);
            BinaryWriter bw = new BinaryWriter(fs);
            foreach (SpatialObject value in _Collection.Values)
            {
                // исключаем датумы и элипсоиды для ПСК
                if (!value.IsInternal)
                {
                    byte[] buff = Serialize(value);
                    bw.Write(buff.Length);
                    bw.Write(buff);
                }
            }
            long fsLenght = fs.Length;
            fs.Close();
            if (fsLenght == 0)
            {
                File.Delete(AppDomain.CurrentDomain.BaseDirectory + FileName);
            }
            AcceptChanges();
        }

        /// <exclude/>
        internal void AcceptChanges()
        {
            _IsChanged = false;
        }

        /// <exclude/>
        public bool Contains(SpatialObject value)
        {
            return (_Collection.ContainsKey(value.Code));
        }

        /// <exclude/>
        public bool ContainsCode(int code)
        {
            return _Collection.ContainsKey(code);
        }

        /// <exclude/>
        public void Add(SpatialObject spatialObject)
        {
            // Negative codes are user codes: _LastUserCode tracks the lowest one seen, and code 0
            // receives the next lower one. With -1 and -3 already added, a new object with code 0
            // becomes -4.
            if (spatialObject.Code < 0)
            {
                _LastUserCode = Math.Min(_LastUserCode, spatialObject.Code);
            }
            if (spatialObject.Code == 0)
            {
                spatialObject.SetCodeAndInCustomAuthority(--_LastUserCode);
            }
            // An existing entry with the same code is replaced, not duplicated.
            if (_Collection.ContainsKey(spatialObject.Code))
            {
                _Collection.Remove(spatialObject.Code);
            }
            _Collection.Add(spatialObject.Code, spatialObject);
            // Internal objects do not mark the dictionary changed, matching Save, which never
            // writes them.
            if (!spatialObject.IsInternal)
            {
                _Change();
            }
        }

        /// <exclude/>
        public void Remove(SpatialObject value)
        {
            // The dictionary is marked changed even when the code was absent or the object is
            // internal.
            _Collection.Remove(value.Code);
            _Change();
        }

        /// <exclude/>
        public SpatialObject GetByName(string name)
        {
            // Performs a case-insensitive linear scan through ToLower. With several matches, the
            // first in Hashtable order is returned, and null is returned when none match.
            foreach (SpatialObject value in _Collection.Values)
            {
                if (value.Name.ToLower() == name.ToLower())
                {
                    return value;
                }
            }
            return null;
        }

        /// <exclude/>
        internal void Merge(DictionaryBase dictionary)
        {
            // Every object passes through Add, so objects with code 0 get new negative codes and
            // matching codes overwrite this dictionary's entries.
            foreach (SpatialObject value in dictionary)
            {
                this.Add(value);
            }
        }

        #endregion
    }
}
