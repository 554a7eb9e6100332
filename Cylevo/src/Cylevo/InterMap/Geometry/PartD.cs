/*
 * Holds a growable list of double-precision points for one part; points can be added only between
 * BeginEdit and EndEdit. AddPoint throws InvalidOperationException outside that window, while
 * EndEdit only clears the flag, so the points stay and editing can be reopened.
 */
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
        private bool _IsEditMode;

        public PartD()
        {
            _Points = new List<PointD>();
        }

        public PartD(PointD[] points)
        {
            // The list copies the array, so later changes to the caller's array do not reach the
            // part.
            _Points = new List<PointD>(points);
        }

        public int Count
        {
            get { return _Points.Count; }
        }

        /// <summary>
        /// Открывает редактирование с резервированием места под точки.
        /// </summary>
        public void BeginEdit(int reserve)
        {
            _IsEditMode = true;
            // Math.Max keeps capacity from shrinking below Count. For example, with capacity 16
            // and count 10, a reserve of 4 keeps 16, and a reserve of 10 gives 20.
            _Points.Capacity = Math.Max(_Points.Capacity, _Points.Count + reserve);
        }

        /// <summary>
        /// Открывает редактирование части заданного типа.
        /// </summary>
        public void BeginEdit(PartType type)
        {
            _IsEditMode = true;
        }

        public void AddPoint(PointD point)
        {
            if (!_IsEditMode)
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
            _IsEditMode = false;
        }

    }
}
