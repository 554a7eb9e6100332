using System.Collections.Generic;
using System.Data;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Семантика (атрибуты) картографического объекта: именованные значения полей.
    /// </summary>
    public interface IMapObjectSemantics : IEnumerable<KeyValuePair<string, object>>
    {
        /// <summary>
        /// Строка данных, в которой хранятся значения полей таблицы, или null.
        /// </summary>
        DataRow DataRow { get; }

        /// <summary>
        /// Количество полей.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Имена полей в порядке их следования.
        /// </summary>
        IList<string> FieldNames { get; }

        /// <summary>
        /// Значение поля по имени. Чтение отсутствующего поля вызывает исключение, запись
        /// отсутствующего поля добавляет его.
        /// </summary>
        object this[string fieldName] { get; set; }

        /// <summary>
        /// Значение поля по номеру.
        /// </summary>
        object this[int index] { get; set; }

        /// <summary>
        /// Значение поля или null, если поля нет или значение пустое.
        /// </summary>
        object TryGetValue(string fieldName);

        /// <summary>
        /// Значение поля, приведённое к типу <typeparamref name="T"/>, или значение по умолчанию.
        /// </summary>
        T TryGetValue<T>(string fieldName);

        /// <summary>
        /// Значение поля, приведённое к типу <typeparamref name="T"/>, или <paramref name="defaultValue"/>.
        /// </summary>
        T TryGetValue<T>(string fieldName, T defaultValue);

        /// <summary>
        /// Возвращает true, если поле есть и его значение приводится к типу <typeparamref name="T"/>.
        /// </summary>
        bool TryGetValue<T>(string fieldName, out T value);

        /// <summary>
        /// Копия семантики, не связанная со строкой данных исходной таблицы.
        /// </summary>
        IMapObjectSemantics Clone();
    }
}
