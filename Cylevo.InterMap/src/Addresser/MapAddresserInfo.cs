using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Cylevo.InterMap.Kernel;
using Cylevo.Sys.Addresser;

namespace Cylevo.InterMap.Addresser
{
    /// <summary>
    /// <para xml:lang="ru">Класс, содержащий информацию о месторасположении карты.</para>
    /// <para xml:lang="en">Сlass that contains information about the location of a map.</para>
    /// </summary>
    [Serializable]
    public class MapAddresserInfo : AddresserInfo
    {
        /// <summary>
        /// Entry names used in GetObjectData and the serialization constructor; renaming one breaks
        /// reading data saved under the old name.
        /// </summary>
        private const string mapSerializationName = @"map";
        private const string tableLinkSerializationName = @"tableLink";
        private const string fieldDicSerializationName = @"fieldDic";

        /// <summary>
        /// The map is not serialized, so after deserialization Map is null, MapName is empty and
        /// MapId is Guid.Empty until the map is set again.
        /// </summary>
        [NonSerialized]
        private Map _map;
        private string _tableLink;
        /// <summary>
        /// This dictionary is the serialized form of the child addresses; _fields wraps the same
        /// instance and is rebuilt after each load or copy.
        /// </summary>
        private Dictionary<ClassifierType, List<Guid>> _fieldDic;

        [NonSerialized]
        private AddresserChildFields _fields;

        /// <summary>
        /// <para xml:lang="ru">Создает экземпляр класса <see cref="MapAddresserInfo"/>.</para>
        /// <para xml:lang="en">Creates an instance of the <see cref="MapAddresserInfo"/> class.</para>
        /// </summary>
        public MapAddresserInfo()
        {
            // A new instance starts with no map, an empty table link and no child addresses.
            _tableLink = "";
            _map = null;
            _fieldDic = new Dictionary<ClassifierType, List<Guid>>();
            _fieldDic.Clear();
            // The wrapper shares _fieldDic, so entries added through ChildField show up in
            // _fieldDic and are serialized with it.
            _fields = new AddresserChildFields(_fieldDic, _field);
            _fields.Clear();
        }

        #region Constructors
        /// <summary>
        /// <para xml:lang="ru">Создает экземпляр класса <see cref="MapAddresserInfo"/>.</para>
        /// <para xml:lang="en">Creates an instance of the <see cref="MapAddresserInfo"/> class.</para>
        /// </summary>
        /// <param name="map">
        /// <para xml:lang="ru">Карта.</para>
        /// <para xml:lang="en">Map.</para>
        /// </param>
        public MapAddresserInfo(Map map)
        {
            // The map is stored by reference, not copied.
            _map = map;
            _fieldDic = new Dictionary<ClassifierType, List<Guid>>();
            _fieldDic.Clear();
            _fields = new AddresserChildFields(_fieldDic, _field);
            _fields.Clear();

            _tableLink = "";
        }

        /// <summary>
        /// <para xml:lang="ru">Создает экземпляр класса <see cref="MapAddresserInfo"/>.</para>
        /// <para xml:lang="en">Creates an instance of the <see cref="MapAddresserInfo"/> class.</para>
        /// </summary>
        /// <param name="info">
        /// <para xml:lang="ru">Информация based-таблице.</para>
        /// <para xml:lang="en">Information based table.</para>
        /// </param>
        public MapAddresserInfo(MapAddresserInfo info)
        {
            // A null source leaves the new instance in the default state set by SetDefault.
            SetValue(info);
        }
        #endregion

        /// <summary>
        /// <para xml:lang="ru">Устанавливает значения полей класса равными значениям одновременно создаваемого объекта класса.</para>
        /// <para xml:lang="en">Sets the values of the fields of a class to the values of the simultaneously created object of the class.</para>
        /// </summary>
        /// <param name="info">
        /// <para xml:lang="ru">Информация based-таблице.</para>
        /// <para xml:lang="en">Information based table.</para>
        /// </param>
        new public void SetValue(MapAddresserInfo info)
        {
            if (info != null)
            {
                // Base fields are copied first, then the fields of this class.
                base.SetValue(info);
                _map = info._map;
                _tableLink = info._tableLink;
                // The outer dictionary is a new instance, and each Guid list inside it is copied
                // too, so adding to one key's list changes only this instance.
                _fieldDic = new Dictionary<ClassifierType, List<Guid>>();
                foreach (KeyValuePair<ClassifierType, List<Guid>> item in info._fieldDic)
                    _fieldDic.Add(item.Key, item.Value == null ? null : new List<Guid>(item.Value));
                // A new wrapper is built over the copied dictionary so it does not point at the
                // source's dictionary.
                _fields = new AddresserChildFields(_fieldDic, _field);
            }
            else
                SetDefault();
        }

        /// <summary>
        /// <para xml:lang="ru">Устанавливает значения полей по умолчанию.</para>
        /// <para xml:lang="en">Sets the values of the fields to their default values.</para>
        /// </summary>
        public new void SetDefault()
        {
            // Resets the base fields as well, then replaces the child dictionary and its wrapper
            // with empty new ones.
            base.SetDefault();
            _tableLink = "";
            _map = null;
            _fieldDic = new Dictionary<ClassifierType, List<Guid>>();
            _fieldDic.Clear();
            _fields = new AddresserChildFields(_fieldDic, _field);
            _fields.Clear();
        }

        #region Properties
        /// <summary>
        /// <para xml:lang="ru">Дочернии поля objB-таблицы.</para>
        /// <para xml:lang="en">Childhood obyB table fields.</para>
        /// </summary>
        public AddresserChildFields ChildField
        {
            // Returns the live wrapper; changes through it change this object's serialized data.
            get { return _fields; }
        }

        /// <summary>
        /// <para xml:lang="ru">Карта.</para>
        /// <para xml:lang="en">Map.</para>
        /// </summary>
        public Map Map
        {
            get { return _map; }
            set { _map = value; }
        }

        /// <summary>
        /// <para xml:lang="ru">Строка соединения based-таблицы с картой.</para>
        /// <para xml:lang="en">Connection line based-table with a map.</para>
        /// </summary>
        public string TableLink
        {
            get { return _tableLink; }
            set { _tableLink = value; }
        }

        /// <summary>
        /// <para xml:lang="ru">Название карты.</para>
        /// <para xml:lang="en">Map title.</para>
        /// </summary>
        public string MapName
        {
            get
            {
                // With no map set, the name is empty rather than null.
                if (_map != null)
                    return _map.Name;
                return "";
            }
        }

        /// <summary>
        /// <para xml:lang="ru">Идентификатор карты.</para>
        /// <para xml:lang="en">Map ID.</para>
        /// </summary>
        public Guid MapId
        {
            get
            {
                if (_map != null)
                    return _map.Id;
                // Guid.Empty stands for "no map".
                return Guid.Empty;
            }
        }
        #endregion

        /// <summary>
        /// <para xml:lang="ru">Возвращает значение, указывающее, равны ли указанные экземпляры <see cref="MapAddresserInfo"/>. </para>
        /// <para xml:lang="en">Returns the value indicating whether the specified instances of <see cref="MapAddresserInfo"/> are equal.</para>
        /// </summary>
        /// <param name="info1">
        /// <para xml:lang="ru">Первый сравниваемый объект.</para>
        /// <para xml:lang="en">The first object to be compared.</para>
        /// </param>
        /// <param name="info2">
        /// <para xml:lang="ru">Второй сравниваемый объект.</para>
        /// <para xml:lang="en">The second object to compare.</para>
        /// </param>
        new static public bool AreEqual(MapAddresserInfo info1, MapAddresserInfo info2)
        {
            // When either side is null, comparison falls back to CompareObject.
            if (info1 != null && info2 != null)
            {
                if (info1.ConnectionString != info2.ConnectionString)
                    return false;
                if (info1.SemanticID != info2.SemanticID)
                    return false;
                if (info1.ClassifierID != info2.ClassifierID)
                    return false;
                if (info1.ObjectName != info2.ObjectName)
                    return false;
                if (info1.FacadeType != info2.FacadeType)
                    return false;
                // Maps are compared by reference, not by content.
                if (info1._map != info2._map)
                    return false;
                if (info1.TableLink != info2.TableLink)
                    return false;

                bool areEqual = true;
                Dictionary<ClassifierType, List<Guid>> dictionary2 = info2._fieldDic;
                Dictionary<ClassifierType, List<Guid>> dictionary1 = info1._fieldDic;
                // Both dictionaries null count as equal; if only one is null, the Count check
                // below throws.
                if ((dictionary1 == null) && (dictionary2 == null))
                    return true;
                if (dictionary1.Count != dictionary2.Count)
                    return false;
                // Each key's identifier list must match element by element in the same order; the
                // same identifiers in a different order count as different.
                foreach (KeyValuePair<ClassifierType, List<Guid>> item in dictionary1)
                {
                    if (!dictionary2.ContainsKey(item.Key))
                    {
                        areEqual = false;
                        break;
                    }
                    if (dictionary2[item.Key].Count != item.Value.Count)
                    {
                        areEqual = false;
                        break;
                    }
                    bool check = false;
                    for (int i = 0; i < item.Value.Count; i++)
                    {
                        if (item.Value[i] != dictionary2[item.Key][i])
                        {
                            areEqual = false;
                            check = true;
                            break;
                        }
                    }
                    if (check)
                        break;
                }
                return areEqual;
            }
            else
                return CompareObject(info1, info2);
        }

        #region ISerializable
        /// <summary>
        /// <para xml:lang="ru">Создает экземпляр класса <see cref="MapAddresserInfo"/>.</para>
        /// <para xml:lang="en">Creates an instance of the <see cref="MapAddresserInfo"/> class.</para>
        /// </summary>
        /// <param name="info">
        /// <para xml:lang="ru">Данные, необходимые для сериализации.</para>
        ///<para xml:lang="en">Data required for serialization.</para>
        /// </param>
        /// <param name="context">
        /// <para xml:lang="ru">Информация о целевом объекте сериализации.</para>
        /// <para xml:lang="en">Information about the target object of serialization.</para>
        /// </param>
        public MapAddresserInfo(
            SerializationInfo info,
            StreamingContext context) :
          base(info, context)
        {
            // The map is not read back because it is never written; only the child dictionary and
            // the table link are restored.
            info.TryGetValue(fieldDicSerializationName, ref _fieldDic);
            info.TryGetValue(tableLinkSerializationName, ref _tableLink);

            // The wrapper must be rebuilt here because it is marked NonSerialized and would
            // otherwise stay null.
            _fields = new AddresserChildFields(_fieldDic, _field);
        }

        /// <summary>
        /// <para xml:lang="ru">Заполняет <see cref="SerializationInfo"/> данными, необходимыми для сериализации класса.</para>
        /// <para xml:lang="en">Populates <see cref="SerializationInfo"/> with the data needed to serialize the class.</para>
        /// </summary>
        /// <param name="info">
        /// <para xml:lang="ru">Данные, необходимые для сериализации.</para>
        ///<para xml:lang="en">Data required for serialization.</para>
        /// </param>
        /// <param name="context">
        /// <para xml:lang="ru">Информация о целевом объекте сериализации.</para>
        /// <para xml:lang="en">Information about the target object of serialization.</para>
        /// </param>
        override public void GetObjectData(
            SerializationInfo info,
            StreamingContext context)
        {
            // Base data is written first, then the child dictionary and table link under names
            // that must match the ones read back.
            base.GetObjectData(info, context);
            info.AddValue(
                fieldDicSerializationName,
                _fieldDic, typeof(Dictionary<ClassifierType, List<Guid>>));
            info.AddValue(
                tableLinkSerializationName,
                _tableLink);
        }
        #endregion
    }
}
