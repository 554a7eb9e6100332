using System;
using System.Collections.Generic;
using System.Data;

namespace Cylevo.InterMap.Geometry
{
    /// <summary>
    /// Геометрический примитив с координатами двойной точности (устаревший формат чтения MIF и SHP).
    /// </summary>
    public class PrimitiveD
    {
        private readonly List<PartD> _Parts = new List<PartD>();

        public PrimitiveD(GeometryType geometryType, int coordinateSystemCode = 0)
        {
            GeometryType = geometryType;
        }

        public GeometryType GeometryType { get; private set; }

        /// <summary>
        /// Получает или задает строку атрибутивной таблицы объекта.
        /// </summary>
        public DataRow DataRow { get; set; }

        /// <summary>
        /// Получает количество частей.
        /// </summary>
        public int Count
        {
            get { return _Parts.Count; }
        }

        /// <summary>
        /// Получает значение, показывающее, открыто ли редактирование.
        /// </summary>
        public bool IsEditMode { get; private set; }

        public void BeginEdit()
        {
            if (IsEditMode)
            {
                throw new InvalidOperationException("Редактирование примитива уже открыто.");
            }

            IsEditMode = true;
        }

        public void AddPart(PartD part)
        {
            if (!IsEditMode)
            {
                throw new InvalidOperationException("Редактирование примитива не открыто.");
            }

            _Parts.Add(part);
        }

        /// <summary>
        /// Закрывает редактирование.
        /// </summary>
        public void EndEdit(PrimitiveNormalizationMode mode = PrimitiveNormalizationMode.Default)
        {
            if (!IsEditMode)
            {
                throw new InvalidOperationException("Редактирование примитива не открыто.");
            }

            IsEditMode = false;
        }
    }
}
