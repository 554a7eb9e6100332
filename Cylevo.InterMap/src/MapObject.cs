using System;
using System.Data;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Состояние объекта карты относительно источника данных.
    /// </summary>
    public enum MapObjectState
    {
        /// <summary>
        /// Объект загружен из источника и не изменялся.
        /// </summary>
        Unmodified,
        /// <summary>
        /// Новый объект, которого нет в источнике.
        /// </summary>
        New,
        /// <summary>
        /// Объект удалён.
        /// </summary>
        Deleted
    }

    /// <summary>
    /// Объект карты: геометрия (<see cref="Primitive"/>) и семантика (значения полей).
    /// </summary>
    public class MapObject : IDisposable
    {
        private MapObjectSemantics _semantics;
        private Layer _layer;

        public MapObject()
            : this(null, (DataRow)null)
        {
        }

        public MapObject(Primitive geometry)
            : this(geometry, (DataRow)null)
        {
        }

        /// <summary>
        /// Идентификатор объекта берётся из первого поля строки данных, если оно заполнено.
        /// </summary>
        public MapObject(Primitive geometry, DataRow dataRow)
        {
            Geometry = geometry;
            _semantics = new MapObjectSemantics(dataRow);
            State = MapObjectState.New;
            if (dataRow != null && dataRow.Table.Columns.Count > 0 && !(dataRow[0] is DBNull))
                Id = dataRow[0].ToString();
        }

        /// <summary>
        /// Объект получает переданную семантику (например, копию семантики другого объекта).
        /// </summary>
        public MapObject(Primitive geometry, IMapObjectSemantics semantics)
            : this(geometry, semantics?.DataRow)
        {
            if (semantics is MapObjectSemantics mapObjectSemantics)
                _semantics = mapObjectSemantics;
            else if (semantics != null)
            {
                foreach (var pair in semantics)
                    _semantics[pair.Key] = pair.Value;
            }
        }

        /// <summary>
        /// Идентификатор объекта в коллекции (ключ <see cref="GeometryCollection"/>).
        /// </summary>
        public string Id { get; set; }

        public Primitive Geometry { get; set; }

        public IMapObjectSemantics Semantics
        {
            get { return _semantics; }
        }

        /// <summary>
        /// Слой, в коллекции которого находится объект.
        /// </summary>
        public Layer Layer
        {
            get { return _layer; }
            set { _layer = value; }
        }

        public MapObjectState State { get; set; }

        /// <summary>
        /// Скрытый объект не отрисовывается.
        /// </summary>
        public bool IsHidden { get; set; }

        public object this[string fieldName]
        {
            get { return _semantics[fieldName]; }
            set { _semantics[fieldName] = value; }
        }

        /// <summary>
        /// Копия объекта с копией геометрии и семантики, не входящая ни в одну коллекцию.
        /// </summary>
        public MapObject Clone()
        {
            MapObject clone = new MapObject(Geometry?.Clone(), (DataRow)null);
            clone._semantics = (MapObjectSemantics)_semantics.Clone();
            clone.Id = Id;
            clone.State = State;
            clone.IsHidden = IsHidden;
            clone._layer = _layer;
            return clone;
        }

        /// <summary>
        /// Вызывается коллекцией при добавлении объекта: строка данных объекта добавляется в
        /// таблицу коллекции, первое поле строки - идентификатор объекта (при автоинкременте
        /// идентификатор берётся из добавленной строки).
        /// </summary>
        public void AddToGeometryCollection(GeometryCollection geometryCollection)
        {
            DataTable table = geometryCollection.DataTable;
            if (table != null)
            {
                DataRow row = _semantics.DataRow;
                if (row == null || row.Table != table || row.RowState != DataRowState.Detached)
                {
                    row = table.NewRow();
                    _semantics.MoveTo(row);
                }
                if (table.Columns.Count > 0 && !table.Columns[0].AutoIncrement && Id != null)
                {
                    object id;
                    if (!MapObjectSemantics.TryConvert(Id, table.Columns[0].DataType, out id))
                        throw new InvalidCastException("Идентификатор объекта '" + Id + "' не приводится к типу поля " + table.Columns[0].ColumnName);
                    row[0] = id;
                }
                table.Rows.Add(row);
                if (Id == null && table.Columns.Count > 0)
                    Id = row[0].ToString();
            }
            if (Id == null)
                Id = Guid.NewGuid().ToString();
        }

        public void Dispose()
        {
            _layer = null;
        }
    }
}
