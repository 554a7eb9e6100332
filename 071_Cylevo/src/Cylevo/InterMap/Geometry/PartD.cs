using System;
using System.Collections.Generic;

namespace Cylevo.InterMap.Geometry
{
    /// <summary>
    /// Часть примитива <see cref="PrimitiveD"/>.
    /// </summary>
    public class PartD
    {
        private readonly List<PointD> _Points;

        public PartD()
        {
            _Points = new List<PointD>();
        }

        public PartD(PointD[] points)
        {
            _Points = new List<PointD>(points);
        }

        public int Count
        {
            get { return _Points.Count; }
        }

        public bool IsEditMode { get; private set; }

        /// <summary>
        /// Открывает редактирование с резервированием места под точки.
        /// </summary>
        public void BeginEdit(int reserve)
        {
            IsEditMode = true;
            _Points.Capacity = Math.Max(_Points.Capacity, _Points.Count + reserve);
        }

        /// <summary>
        /// Открывает редактирование части заданного типа.
        /// </summary>
        public void BeginEdit(PartType type)
        {
            IsEditMode = true;
        }

        public void AddPoint(PointD point)
        {
            if (!IsEditMode)
            {
                throw new InvalidOperationException("Редактирование части не открыто.");
            }

            _Points.Add(point);
        }

        public void AddPoint(double x, double y)
        {
            AddPoint(new PointD(x, y));
        }

        public void EndEdit()
        {
            IsEditMode = false;
        }

    }
}
