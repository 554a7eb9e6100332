/*
 * Stores an object's field values in two places that share one index space: the columns of an
 * attached DataRow come first, then name/value pairs for names the row's table lacks, kept in
 * insertion order. Name lookups go through _IndexOf, which maps a name to that combined index, and
 * the int indexer then reads or writes the row or the list. TryConvert turns stored values into
 * requested types for the generic TryGetValue overloads and for MapObject.AddToGeometryCollection.
 * MoveTo rebinds all values to another row by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Семантика объекта карты. Значения полей таблицы хранятся в строке данных
    /// (<see cref="DataRow"/>), поля, которых в таблице нет, - в собственном списке объекта.
    /// </summary>
    public class MapObjectSemantics : IMapObjectSemantics
    {
        /// <summary>
        /// Null when there is no row; every field is then an extra field and indices start at the
        /// list.
        /// </summary>
        private DataRow _dataRow;
        // поля, которых нет в таблице строки данных (в порядке добавления)
        private readonly List<KeyValuePair<string, object>> _extraFields = new List<KeyValuePair<string, object>>();

        public MapObjectSemantics()
        {
        }

        public MapObjectSemantics(DataRow dataRow)
        {
            _dataRow = dataRow;
        }

        public DataRow DataRow
        {
            get { return _dataRow; }
        }

        public int Count
        {
            // Example: a table with 3 columns plus 2 extra fields gives 5, and valid indices run 0
            // to 4.
            get { return _RowColumnCount + _extraFields.Count; }
        }

        public IList<string> FieldNames
        {
            get
            {
                // Names follow index order, so FieldNames[i] names the value at this[i].
                List<string> names = new List<string>(Count);
                if (_dataRow != null)
                    names.AddRange(_dataRow.Table.Columns.Cast<DataColumn>().Select(column => column.ColumnName));
                names.AddRange(_extraFields.Select(pair => pair.Key));
                return names;
            }
        }

        public object this[string fieldName]
        {
            get
            {
                // A missing name throws here, while TryGetValue returns null instead.
                int index = _IndexOf(fieldName);
                if (index < 0)
                    throw new ArgumentException("Поле '" + fieldName + "' отсутствует в семантике объекта", nameof(fieldName));
                return this[index];
            }
            set
            {
                // An unknown name appends a new extra field instead of failing; later assignments
                // with the same name, in any letter case, find and overwrite it.
                int index = _IndexOf(fieldName);
                if (index < 0)
                    _extraFields.Add(new KeyValuePair<string, object>(fieldName, value));
                else
                    this[index] = value;
            }
        }

        public object this[int index]
        {
            get
            {
                // Example with 3 columns: index 1 reads the row, index 4 reads _extraFields[1].
                if (index < _RowColumnCount)
                    return _dataRow[index];
                return _extraFields[index - _RowColumnCount].Value;
            }
            set
            {
                // A row column stores null as DBNull.Value, while extra fields keep null. Pairs
                // are immutable, so a new value replaces the whole pair under the old key.
                if (index < _RowColumnCount)
                    _dataRow[index] = value ?? DBNull.Value;
                else
                    _extraFields[index - _RowColumnCount] = new KeyValuePair<string, object>(_extraFields[index - _RowColumnCount].Key, value);
            }
        }

        private int _RowColumnCount
        {
            // Read from the table on every call, so adding or removing columns shifts the extra
            // fields' indices at once.
            get { return _dataRow != null ? _dataRow.Table.Columns.Count : 0; }
        }

        /// <summary>
        /// Имена полей сравниваются без учёта регистра, как в <see cref="DataColumnCollection"/>.
        /// </summary>
        private int _IndexOf(string fieldName)
        {
            // A null name never matches; the named setter then appends a pair keyed by null.
            if (fieldName == null)
                return -1;
            if (_dataRow != null)
            {
                // Columns are searched before extras, so a column wins over an extra field of the
                // same name.
                int columnIndex = _dataRow.Table.Columns.IndexOf(fieldName);
                if (columnIndex >= 0)
                    return columnIndex;
            }
            // Extra positions are offset by the column count so they land after the row part.
            int extraIndex = _extraFields.FindIndex(pair => string.Equals(pair.Key, fieldName, StringComparison.OrdinalIgnoreCase));
            return extraIndex < 0 ? -1 : _RowColumnCount + extraIndex;
        }

        public object TryGetValue(string fieldName)
        {
            int index = _IndexOf(fieldName);
            if (index < 0)
                return null;
            object value = this[index];
            // DBNull is reported as null, so a missing field and an empty one look the same to the
            // caller.
            return value is DBNull ? null : value;
        }

        public T TryGetValue<T>(string fieldName)
        {
            return TryGetValue(fieldName, default(T));
        }

        public T TryGetValue<T>(string fieldName, T defaultValue)
        {
            T value;
            // The default is returned when the field is missing, does not convert, or holds null
            // or DBNull.
            return TryGetValue(fieldName, out value) && value != null ? value : defaultValue;
        }

        /// <summary>
        /// Пустое значение (null, DBNull) приводится только к ссылочным и Nullable-типам.
        /// </summary>
        public bool TryGetValue<T>(string fieldName, out T value)
        {
            // value stays default(T) on every false return.
            value = default(T);
            int index = _IndexOf(fieldName);
            if (index < 0)
                return false;
            object converted;
            if (!TryConvert(this[index], typeof(T), out converted))
                return false;
            value = (T)converted;
            return true;
        }

        /// <summary>
        /// Приводит значение поля к заданному типу: строки и числа разбираются в инвариантной
        /// культуре, перечисления - по имени или числу.
        /// </summary>
        internal static bool TryConvert(object source, Type type, out object result)
        {
            result = null;
            Type underlyingType = Nullable.GetUnderlyingType(type);
            // Empty values succeed only for reference and Nullable types, with a null result; for
            // int the method returns false.
            if (source == null || source is DBNull)
                return !type.IsValueType || underlyingType != null;
            if (type.IsInstanceOfType(source))
            {
                result = source;
                return true;
            }
            // A Nullable target converts as its underlying type, so "5" requested as int? is
            // converted as int.
            Type targetType = underlyingType ?? type;
            try
            {
                // Enums accept a member name in any case or a number; "12.5" for double gives 12.5
                // under any current culture; "abc" for int throws FormatException, which the
                // filter turns into false.
                if (targetType.IsEnum)
                    result = source is string text ? Enum.Parse(targetType, text, true) : Enum.ToObject(targetType, source);
                else if (targetType == typeof(Guid))
                    result = new Guid(source.ToString());
                else
                    result = Convert.ChangeType(source, targetType, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException || ex is ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Копия строки данных создаётся в той же таблице, но в неё не добавляется.
        /// </summary>
        public IMapObjectSemantics Clone()
        {
            MapObjectSemantics clone = new MapObjectSemantics();
            if (_dataRow != null)
            {
                // The copied row is detached, so MapObject.AddToGeometryCollection can add it to
                // the table unchanged; values come over through ItemArray.
                clone._dataRow = _dataRow.Table.NewRow();
                clone._dataRow.ItemArray = _dataRow.ItemArray;
            }
            // Pairs are copied, but reference-type values in them stay shared with the original.
            clone._extraFields.AddRange(_extraFields);
            return clone;
        }

        /// <summary>
        /// Переносит значения в строку <paramref name="dataRow"/> (по именам полей) и делает её
        /// строкой данных семантики. Поля, которых нет в её таблице, остаются в списке объекта.
        /// </summary>
        internal void MoveTo(DataRow dataRow)
        {
            // Rebinding to the current row is skipped, since its values are already there.
            if (dataRow == _dataRow)
                return;
            // Values are snapshotted before _dataRow changes because enumeration reads through the
            // current row; writing them back by name then sends names matching a column of the new
            // table, in any case, into the row and the rest into extra fields.
            List<KeyValuePair<string, object>> values = this.ToList();
            _dataRow = dataRow;
            _extraFields.Clear();
            foreach (KeyValuePair<string, object> pair in values)
                this[pair.Key] = pair.Value;
        }

        /// <summary>
        /// Pairs come in index order, row columns then extras; DBNull is yielded unchanged, not
        /// mapped to null.
        /// </summary>
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                string name = i < _RowColumnCount ? _dataRow.Table.Columns[i].ColumnName : _extraFields[i - _RowColumnCount].Key;
                yield return new KeyValuePair<string, object>(name, this[i]);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
