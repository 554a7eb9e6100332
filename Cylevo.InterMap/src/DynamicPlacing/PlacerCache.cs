namespace Cylevo.InterMap.DynamicPlacing
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Кэш приближений размещения по идентификаторам объектов.
    /// </summary>
    public class PlacerCache
    {
        #region Private fields

        /// <summary>
        /// StringBuilder, связанный с текущим кэшем.
        /// </summary>
        private StringBuilder _StringBuilder;
        /// <summary>
        /// Словарь по ключу.
        /// </summary>
        private Dictionary<string, Placement> _Cache;
        /// <summary>
        /// Ключи в кэше для виртуальных объектов.
        /// </summary>
        private List<string> _VirtualObjects;
        /// <summary>
        /// Признак виртуальности объектов кэша.
        /// </summary>
        bool _IsVirtualMode;
        #endregion
        #region Public methods
        /// <summary>
        /// Инициализация нового экземпляра класса.
        /// </summary>
        public PlacerCache()
        {
            _StringBuilder = new StringBuilder();
            _Cache = new Dictionary<string, Placement>();
            _VirtualObjects = new List<string>();
        }
        #endregion
        #region Private methods

        /// <summary>
        /// Формирование ключа кэша из идентификаторов геослоя и объекта.
        /// </summary>
        /// <param name="layerId">Идентификатор геослоя.</param>
        /// <param name="objectId">Идентификатор объекта.</param>
        /// <returns>Ключ кэша.</returns>
        private string _GetKey(Guid layerId, string objectId)
        {
            // The single builder is reused for every key, so concurrent calls on one instance
            // would mix keys; the string is copied out by ToString before the next call resets it.
            _StringBuilder.Length = 0;
            // Example key: "{layer guid}%42". The layer Guid has a fixed format with no '%', so
            // the first '%' always marks the split.
            _StringBuilder.AppendFormat("{0}%{1}", layerId, objectId);
            return _StringBuilder.ToString();
        }
        #endregion
        #region Public methods

        /// <summary>
        /// Очистка кэша.
        /// </summary>
        public void Clear()
        {
            // Tracked virtual keys stay listed; a later ClearVirtual only calls Remove on keys
            // that are gone, and Remove does nothing for those.
            _Cache.Clear();
        }
        /// <summary>
        /// Попытка извлечения из кэша информации о приближении.
        /// </summary>
        /// <param name="layerId">Идентификатор геослоя.</param>
        /// <param name="objectId">Идентификатор объекта.</param>
        /// <param name="placement">Информация о приближении для текущей компоновки.</param>
        /// <returns>Признак удачного извлечения данных.</returns>
        public bool TryGet(Guid layerId, string objectId, out Placement placement)
        {
            string key = _GetKey(layerId, objectId);
            return _Cache.TryGetValue(key, out placement);
        }
        /// <summary>
        /// Добавление в кэш информации о приближении. Информация добавляется вместе с уникальным ключом,
        /// составленным из переданных параметров.
        /// </summary>
        /// <param name="layerId">Идентификатор геослоя.</param>
        /// <param name="objectId">Идентификатор объекта.</param>
        /// <param name="placement">Информация о приближении для текущей компоновки.</param>
        public void Add(Guid layerId, string objectId, Placement placement)
        {
            // A null objectId is ignored silently, and nothing is cached for it.
            if (objectId == null) return;
            // A '%' in objectId would make the key ambiguous: layer A with object "x%y" and a
            // layer id that contains "x" could collide, so such identifiers are rejected before a
            // key is built.
            if (objectId.Contains("%")) throw new Exception();
            string key = _GetKey(layerId, objectId);
            // Dictionary.Add throws on a duplicate key, so a placement for the same layer and
            // object must not be added twice without removing it first.
            _Cache.Add(key, placement);
            // Only keys added between BeginVirtual and EndVirtual are tracked, so ClearVirtual
            // removes just those and keeps the rest.
            if (_IsVirtualMode) _VirtualObjects.Add(key);
        }
        /// <summary>
        /// Перевод кэша в виртуальный режим. В виртуальном режиме добавляемые объекты
        /// запоминаются для последующего удаления.
        /// </summary>
        public void BeginVirtual()
        {
            // Virtual mode does not nest; a second BeginVirtual before EndVirtual throws.
            if (_IsVirtualMode)
                throw new Exception("BeginVirtual был вызван повторно");
            _IsVirtualMode = true;
        }
        /// <summary>
        /// Выход из виртуального режима.
        /// </summary>
        public void EndVirtual()
        {
            if (!_IsVirtualMode)
                throw new Exception("BeginVirtual не был вызван");
            _IsVirtualMode = false;
        }
        /// <summary>
        /// Удаление объектов, добавленных в кэш в режиме BeginVirtual.
        /// </summary>
        public void ClearVirtual()
        {
            // This can run in or out of virtual mode; it does not change the mode.
            foreach (var key in _VirtualObjects)
            {
                _Cache.Remove(key);
            }
            _VirtualObjects.Clear();
        }
        #endregion
    }
}
