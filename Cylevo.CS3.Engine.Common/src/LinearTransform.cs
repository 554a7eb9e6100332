using Cylevo.InterMap.Geometry;
using System;

namespace Cylevo.CS3.Engine.Common
{
    /// <summary>
    /// Линейное преобразование.
    /// </summary>
    public class LinearTransform : ICloneable
    {
        //a11 a12 a13
        //a21 a22 a23
        //a31 a32 a33
        private double _M11;
        /// <summary>
        /// Row-vector convention: Transform computes x' = M11*x + M21*y + DX and y' = M12*x + M22*y
        /// + DY.
        /// </summary>
        private double _M12;
        private double _M21;
        private double _M22;
        private double _DX;
        private double _DY;

        /// <summary>
        /// Трансформация из сетки источника с буквой А (CHR74) в сетку направления ветра.
        /// 1) Пошаговый поворот по часовой стрелке на угол WindDirection + 90°а) Для рассчета угла из сетки источника с буквой А до сетки направления ветраб) Создаём матрицу преобразования (См. дополнительные материалы)
        /// 2) Сдвиг сетки на координаты по х y
        /// </summary>
        /// <param name="windDirection">Направление ветра, в градусах</param>
        /// <param name="origin">Начало координат</param>
        /// <returns>Трансформация</returns>
        public static LinearTransform FromWindDirection(double windDirection, PointD origin)
        {
            var transform = new LinearTransform();

            //Поворачиваем на угол и проецируем в глобальные координаты
            transform.AppendRotation(windDirection + 90);

            // The translation is applied after the rotation, so local (0,0) maps to origin, and
            // Origin returns that point.
            transform.AppendTranslation(origin.X, origin.Y);

            return transform;
        }

        /// <summary>
        /// Origin is the image of local (0,0) only while the translation is the last step applied.
        /// </summary>
        public PointD Origin { get { return new PointD(_DX, _DY); } }

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public LinearTransform()
        {
            // Identity with zero shift.
            _M11 = 1; _M22 = 1;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="m11">Масштабирование по x'</param>
        /// <param name="m12">Наклон по x'</param>
        /// <param name="m21">Наклон по y'</param>
        /// <param name="m22">Масштабирование по y'</param>
        /// <param name="dx">Перенос по x</param>
        /// <param name="dy">Перенос по y</param>
        public LinearTransform(double m11, double m12, double m21, double m22, double dx, double dy)
        {
            _M11 = m11;
            _M12 = m12;
            _M21 = m21;
            _M22 = m22;
            _DX = dx;
            _DY = dy;
        }

        /// <summary>
        /// Добавить поворот к матрице трансформации
        /// </summary>
        /// <param name="angle">Угол, в градусах. По часовой стрелке.</param>
        /// <param name="center">Центр поворота</param>
        public void AppendRotation(double angle, PointD center = new PointD())
        {
            double rad = angle * Math.PI / 180.0;
            double cos = Math.Cos(rad);
            double sin = Math.Sin(rad);
            // The center is shifted to 0 before the rotation and restored through the dx, dy of
            // AppendTransform. AppendTranslation adds directly to DX and DY.
            AppendTranslation(-center.X, -center.Y);
            AppendTransform(
                cos, -sin,
                sin, cos,
                center.X, center.Y
                );
        }

        /// <summary>
        /// Добавить масштабирование к матрице трансформации
        /// </summary>
        /// <param name="scale">Коэффициент масштабирования</param>
        /// <param name="center">Центр масштабирования</param>
        public void AppendScale(double scale, PointD center = new PointD())
        {
            // Same shift-then-restore scheme as the rotation.
            AppendTranslation(-center.X, -center.Y);
            AppendTransform(
                scale, 0,
                0, scale,
                center.X, center.Y
                );
        }

        /// <summary>
        /// Сдвинуть начало координат
        /// </summary>
        /// <param name="origin">Новое положение начала координат</param>
        public void AppendTranslation(PointD origin)
        {
            AppendTranslation(origin.X, origin.Y);
        }

        /// <summary>
        /// Добавить к текущей трансформации другую трансформацию.
        /// </summary>
        /// <param name="otherTransform">Другая трансформация</param>
        public void AppendTransform(LinearTransform otherTransform)
        {
            AppendTransform(otherTransform._M11, otherTransform._M12, otherTransform._M21,
                otherTransform._M22, otherTransform._DX, otherTransform._DY);
        }

        /// <summary>
        /// Добавить к текущей трансформации новую трансформацию.
        /// </summary>
        /// <param name="m11">Масштабирование по x'</param>
        /// <param name="m12">Наклон по x'</param>
        /// <param name="m21">Наклон по y'</param>
        /// <param name="m22">Масштабирование по y'</param>
        /// <param name="dx">Перенос по x</param>
        /// <param name="dy">Перенос по y</param>
        public void AppendTransform(double m11, double m12, double m21, double m22, double dx = 0, double dy = 0)
        {
            // Copies are required because each new element reads the old values of elements
            // already overwritten above.
            double _M11_tmp = _M11;
            double _M12_tmp = _M12;
            double _M21_tmp = _M21;
            double _M22_tmp = _M22;
            double _DX_tmp = _DX;
            double _DY_tmp = _DY;

            // Appending composes this transform first and the new one second, so order matters:
            // appending A then B is not B then A.
            _M11 = _M11_tmp * m11 + _M12_tmp * m21;
            _M12 = _M11_tmp * m12 + _M12_tmp * m22;
            _M21 = _M21_tmp * m11 + _M22_tmp * m21;
            _M22 = _M21_tmp * m12 + _M22_tmp * m22;
            // The existing shift is passed through the new matrix and the new shift is then added.
            _DX = _DX_tmp * m11 + _DY_tmp * m21 + dx;
            _DY = _DX_tmp * m12 + _DY_tmp * m22 + dy;
        }

        /// <summary>
        /// Сдвиг начала координат в другую точку
        /// </summary>
        /// <param name="dx">Новое значение точки начала координат по оси x</param>
        /// <param name="dy">Новое значение точки начала координат по оси y</param>
        public void AppendTranslation(double dx, double dy)
        {
            // Adds directly to the shift, which is the same as appending a pure translation after
            // everything so far.
            _DX += dx;
            _DY += dy;
        }

        /// <summary>
        /// Обратная трансформация
        /// </summary>
        /// <returns>Обратная трансформация</returns>
        public LinearTransform GetInverseTransform()
        {
            // A singular matrix (zero determinant, such as a zero scale) gives infinities here
            // instead of an exception.
            var det = 1.0 / _Det2(this._M11, this._M12, this._M21, this._M22);
            double n11 = _M22 * det;
            double n12 = -_M12 * det;
            double n21 = -_M21 * det;
            double n22 = _M11 * det;
            return new LinearTransform
            (
                n11,
                n12,
                n21,
                n22,
                -_DX * n11 + -_DY * n21,
                -_DX * n12 + -_DY * n22
            );
        }

        /// <summary>
        /// Клонирование
        /// </summary>
        /// <returns>Копия текущей трансформации</returns>
        public LinearTransform Clone()
        {
            // All fields are doubles, so the memberwise copy is independent of the original.
            return (LinearTransform)MemberwiseClone();
        }

        /// <summary>
        /// Трансформация точки
        /// </summary>
        /// <param name="point">Точка</param>
        /// <returns>Трансформированная точка</returns>
        public PointD Transform(PointD point)
        {
            return new PointD
            (
                _M11 * point.X + _M21 * point.Y + _DX,
                _M12 * point.X + _M22 * point.Y + _DY
            );
        }

        /// <summary>
        /// Трансформация массива точек
        /// </summary>
        /// <param name="points">Массив точек</param>
        /// <param name="start">Начало</param>
        /// <param name="size">Размер</param>
        public void Transform(PointD[] points, int start, int size)
        {
            for (int i = 0; i < size; ++i)
            {
                var pnt = points[start + i];
                points[start + i] = new PointD
                (
                    _M11 * pnt.X + _M21 * pnt.Y + _DX,
                    _M12 * pnt.X + _M22 * pnt.Y + _DY
                );
            }
        }

        /// <summary>
        /// Трансформация точки, заданной двумя числами
        /// </summary>
        /// <param name="x">Значение x</param>
        /// <param name="y">Значение y</param>
        /// <returns>Трансформированная точка</returns>
        public PointD Transform(double x, double y)
        {
            return new PointD
            (
                _M11 * x + _M21 * y + _DX,
                _M12 * x + _M22 * y + _DY
            );
        }

        object ICloneable.Clone()
        {
            return MemberwiseClone();
        }

        private double _Det2(
            double m11,
            double m12,
            double m21,
            double m22
            )
        {
            return m11 * m22 - m12 * m21;
        }
    }
}
