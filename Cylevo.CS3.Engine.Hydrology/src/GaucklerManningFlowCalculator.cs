using Cylevo.CS3.Model.Hydrology;
using System;

namespace Cylevo.CS3.Engine.Hydrology
{
    /// <summary>
    /// Class for Gauckler-Manning flow calculations
    /// </summary>
    public class GaucklerManningFlowCalculator
    {
        const double MIN_GAUCKER_MANNING_COEFFICIENT = 0.01;
        const double MAX_GAUCKER_MANNING_COEFFICIENT = 0.3;

        /// <summary>
        /// Calculation of averaged velocity core by Gauckler-Manning equation
        /// </summary>
        /// <param name="crossSectionArea">Area of the section, square meters</param>
        /// <param name="wettedPerimeter">Wetted perimeter, meters</param>
        /// <param name="gaucklerManningCoefficient">Coefficient (of roughness)</param>
        /// <param name="hydraulicGradient">Hydraulic gradient, meters per kilometer</param>
        /// <returns></returns>
        public double CalcVelocity(double crossSectionArea, double wettedPerimeter, double gaucklerManningCoefficient, double hydraulicGradient)
        {
            if (crossSectionArea <= 0)
                throw new ArgumentOutOfRangeException("crossSectionArea", "Площадь сечения должне быть положительной");

            if (wettedPerimeter <= 0)
                throw new ArgumentOutOfRangeException("wettedPerimeter", "Смоченный период должен быть положительным");

            if (gaucklerManningCoefficient <= 0)
                throw new ArgumentOutOfRangeException("gaucklerManningCoefficient", "Коэффициент шероховатости должен быть положительным");

            double _hydraulicRadius = CalcHydraulicRadius(crossSectionArea, wettedPerimeter);

            double n = gaucklerManningCoefficient;
            // The gradient is given per mille (m/km), and dividing by 1000 gives the dimensionless
            // slope; for example, 0.5 m/km becomes 0.0005.
            double i = hydraulicGradient / 1000;

            // This is V = R^(2/3) · i^(1/2) / n evaluated in logarithms. A zero gradient gives
            // zero velocity, and a negative gradient gives NaN, since it is not checked above.
            return Math.Exp(Math.Log(_hydraulicRadius) * 2.0 / 3.0 + Math.Log(i) / 2.0 - Math.Log(n));
        }

        /// <summary>
        /// Calculation of flow by Gauckler-Manning equation
        /// </summary>
        /// <param name="crossSectionArea">Area of the section, square meters</param>
        /// <param name="wettedPerimeter">Wetted perimeter, meters</param>
        /// <param name="gaucklerManningCoefficient">Coefficient (of roughness)</param>
        /// <param name="hydraulicGradient">Hydraulic gradient, meters per kilometer</param>
        /// <returns></returns>
        public double CalcFlow(double crossSectionArea, double wettedPerimeter, double gaucklerManningCoefficient, double hydraulicGradient)
        {
            return CalcVelocity(crossSectionArea, wettedPerimeter, gaucklerManningCoefficient, hydraulicGradient) * crossSectionArea;
        }

        /// <summary>
        /// Вычисление гидравлического радиуса, или отношение между площадью поперечного сечения и смоченным периметром трубы или канала.
        /// </summary>
        /// <param name="crossSectionArea">Area of the cross-sectional surface, square meters</param>
        /// <param name="wettedPerimeter">Wetted perimeter, meters</param>
        /// <returns></returns>
        //http://www.ehow.com/how_7742594_calculate-hydraulic-radius.html
        public double CalcHydraulicRadius(double crossSectionArea, double wettedPerimeter)
        {
            //hydraulic radius (R) = area of cross-sectional surface (A) / wetted perimeter (P)
            return crossSectionArea / wettedPerimeter;
        }

        /// <summary>
        /// Расчет расхода по уровню
        /// </summary>
        /// <param name="riverCrossSection"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        public double FlowByLevel(RiverCrossSection riverCrossSection, double level, double? gradient = null)
        {
            if (riverCrossSection.Profile == null)
            {
                double a = QuadricCoefficient(riverCrossSection);

                // In this branch MaxDepth must already be set, which
                // ComplementRiverCrossSectionCharacteristics guarantees, or .Value throws.
                double _depth = riverCrossSection.MaxDepth.Value;

                // _level is measured from the channel bottom, so it is 0 at Level − MaxDepth and
                // equals MaxDepth at the low-water Level.
                double _level = level - riverCrossSection.Level + _depth;

                // This is the height above the low-water Level, which is negative while the water
                // stays within the main channel.
                double _height = _level - _depth;

                //Оценка ширины сечения по формуле параболы (в случае отсутствия измерений ширины в створе)
                double _width = riverCrossSection.Width ?? _CalcParabolaSectionWidth(a, _depth);

                if (_level > _depth)
                {
                    // Above bankfull, the main channel adds a rectangle of width × height on top
                    // of the full parabola, and its wetted perimeter stays that of the parabola.
                    double _ocSectionArea = _CalcParabolaSectionArea(a, _depth) + _width * _height;
                    double _ocSectionWettedPerimeter = _CalcParabolaSectionWettedPerimeter(a, _depth);

                    double _ocFlow = CalcFlow(_ocSectionArea, _ocSectionWettedPerimeter, riverCrossSection.Roughness.Value, gradient ?? riverCrossSection.Slope.Value);

                    double _leftCoastDistance = riverCrossSection.LeftCoastDistance ?? _width / 2.0;
                    double _rightCoastDistance = riverCrossSection.RightCoastDistance ?? _width / 2.0;

                    // Each floodplain is a triangle whose width grows linearly with height. For
                    // example, an isoline 40 m beyond the bank and 2 m above Level gives 20 m of
                    // width per metre of rise.
                    double _leftCoastSideWidth = _CalcCostFloodWidth(_height, riverCrossSection.LeftIsolineDistance.Value - _leftCoastDistance, riverCrossSection.LeftIsolineLevel.Value - riverCrossSection.Level);
                    double _rightCoastSideWidth = _CalcCostFloodWidth(_height, riverCrossSection.RightIsolineDistance.Value - _rightCoastDistance, riverCrossSection.RightIsolineLevel.Value - riverCrossSection.Level);

                    double _leftCoastSectionArea = (_level - _depth) * _leftCoastSideWidth / 2.0;
                    double _rightCoastSectionArea = (_level - _depth) * _rightCoastSideWidth / 2.0;

                    double _leftCoastSectionWettedPerimeter = Math.Sqrt(_leftCoastSideWidth * _leftCoastSideWidth + _height * _height);
                    double _rightCoastSectionWettedPerimeter = Math.Sqrt(_rightCoastSideWidth * _rightCoastSideWidth + _height * _height);

                    double _coastsFlow =
                        CalcFlow(_leftCoastSectionArea, _leftCoastSectionWettedPerimeter, riverCrossSection.LeftCoastRoughness.Value, gradient ?? riverCrossSection.Slope.Value) +
                        CalcFlow(_rightCoastSectionArea, _rightCoastSectionWettedPerimeter, riverCrossSection.RightCoastRoughness.Value, gradient ?? riverCrossSection.Slope.Value);

                    return _ocFlow + _coastsFlow;
                }

                // Below Level, only the partial parabola up to the water depth carries flow, and
                // at or below the bottom the flow is zero.
                if (_level > 0.0)
                {
                    double _sectionArea = _CalcParabolaSectionArea(a, _level);
                    double _sectionWettedPerimeter = _CalcParabolaSectionWettedPerimeter(a, _level);

                    return CalcFlow(_sectionArea, _sectionWettedPerimeter, riverCrossSection.Roughness.Value, gradient ?? riverCrossSection.Slope.Value);
                }

                return 0;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Расчет уровня по расходу
        /// </summary>
        /// <param name="riverCrossSection">Створ</param>
        /// <param name="flow">Расход</param>
        /// <returns></returns>
        public double LevelByFlow(RiverCrossSection riverCrossSection, double flow, double? gradient = null)
        {
            // The search bracket runs from the channel bottom to 10 above the low-water Level. A
            // flow needing a higher level than that cannot be bracketed.
            double _minLevel = riverCrossSection.Level - riverCrossSection.MaxDepth.Value;
            double _maxLevel = riverCrossSection.Level + _maxHeightGuess;

            return ZeroCrossingSolver.Instance.FindZeroCross(_minLevel, _maxLevel, 0.001, level => FlowByLevel(riverCrossSection, level, gradient) - flow);
        }

        const double _maxHeightGuess = 10;

        /// <summary>
        /// Расчет максимальной глубины потока по расходу
        /// </summary>
        /// <param name="riverCrossSection"></param>
        public double DepthByFlow(RiverCrossSection riverCrossSection)
        {
            double b = riverCrossSection.Width.Value;
            double roughness = riverCrossSection.Roughness.Value;
            double I = riverCrossSection.Slope.Value;
            double Q = riverCrossSection.Flow.Value;

            // The depth is searched between 0.1 and ten times the width. A parabola is refitted
            // for each trial depth so that its top width stays b.
            return ZeroCrossingSolver.Instance.FindZeroCross(0.1, b * 10.0, 0.001, h =>
                {
                    double a = _QuadricCoefficientByWidthAndDepth(b, h);

                    double _area = _CalcParabolaSectionArea(a, h);
                    double _wettedPerimeter = _CalcParabolaSectionWettedPerimeter(a, h);

                    return CalcFlow(_area, _wettedPerimeter, roughness, I) - Q;
                }
            );
        }

        /// <summary>
        /// Вычисление всех неизвестных характеристик створа
        /// </summary>
        /// <param name="riverCrossSection"></param>
        public void ComplementRiverCrossSectionCharacteristics(RiverCrossSection riverCrossSection)
        {
            if (riverCrossSection.Width == null)
                throw new InvalidOperationException("Нет данных по ширине реки в створе");

            if (riverCrossSection.Width <= 0)
                throw new InvalidOperationException("Ширина реки в створе должна быть положительной");

            if (riverCrossSection.Roughness == null)
                throw new InvalidOperationException("В створе не задан коэффициент шероховатости");

            if (riverCrossSection.Roughness <= 0)
                throw new InvalidOperationException("Коэффициент шероховатости должен быть положительным");

            if (riverCrossSection.Roughness < MIN_GAUCKER_MANNING_COEFFICIENT || riverCrossSection.Roughness > MAX_GAUCKER_MANNING_COEFFICIENT)
                throw new InvalidOperationException(string.Format("Коэффициент шероховатости должен быть в пределах от {0} до {1}", MIN_GAUCKER_MANNING_COEFFICIENT, MAX_GAUCKER_MANNING_COEFFICIENT));

            // If MaxDepth is already known, nothing else is derived. AverageDepth, SectionArea,
            // WettedPerimeter and Velocity are then left as supplied.
            if (riverCrossSection.MaxDepth != null)
                return;

            if (riverCrossSection.Flow == null)
                throw new InvalidOperationException("Не задан расход воды в створе в межень");

            if (riverCrossSection.Flow < 0)
                throw new InvalidOperationException("Расход воды в створе в межень не должен быть отрицательным");

            // A positive low-water flow is needed to back-calculate the channel depth, and zero is
            // rejected after this block.
            if (riverCrossSection.Flow > 0)
            {
                double Q = riverCrossSection.Flow.Value;
                double b = riverCrossSection.Width.Value;

                double h = DepthByFlow(riverCrossSection);

                double a = _QuadricCoefficientByWidthAndDepth(b, h);

                double _area = _CalcParabolaSectionArea(a, h);
                double _wettedPerimeter = _CalcParabolaSectionWettedPerimeter(a, h);
                double _averageDepth = _CalcParabolaAverageDepth(a, h);

                double _velocity = Q / _area;

                riverCrossSection.MaxDepth = h;
                riverCrossSection.AverageDepth = _averageDepth;
                riverCrossSection.SectionArea = _area;
                riverCrossSection.WettedPerimeter = _wettedPerimeter;
                riverCrossSection.Velocity = _velocity;

                return;
            }

            throw new InvalidOperationException("Расход воды в створе не должен быть нулевым");
        }

        /// <summary>
        /// Вычисление коэффициента параболы по ширине и максимальной глубине створа
        /// </summary>
        /// <param name="riverCrossSection">Створ</param>
        /// <returns></returns>
        public double QuadricCoefficient(RiverCrossSection riverCrossSection)
        {
            if (riverCrossSection.Width.HasValue && riverCrossSection.MaxDepth.HasValue)
            {
                double _width = riverCrossSection.Width.Value;
                double _depth = riverCrossSection.MaxDepth.Value;

                return _QuadricCoefficientByWidthAndDepth(_width, _depth);
            }

            throw new NotSupportedException();
        }

        #region Чистые функции

        /// <summary>
        /// Расчет ширины затопления берега
        /// </summary>
        /// <param name="dh">Превышение уровня воды над уровнем в межень</param>
        /// <param name="distanceToIsoline">Расстояние до ближайшей изолинии</param>
        /// <param name="isolineHeight">Уровень ближайшей изолинии</param>
        /// <returns></returns>
        private double _CalcCostFloodWidth(double dh, double distanceToIsoline, double isolineHeight)
        {
            if (isolineHeight <= 0)
                throw new ArgumentOutOfRangeException("isolineHeight", "Уровень ближайшей изолинии должен быть больше уровня воды в створе в межень");

            if (distanceToIsoline <= 0)
                throw new ArgumentOutOfRangeException("distanceToIsoline", "Расстояние до ближайшей изолинии должно быть положительным");

            // This scales linearly with the isoline's height: dh at the isoline's height gives
            // exactly distanceToIsoline.
            return dh * distanceToIsoline / isolineHeight;
        }

        /// <summary>
        /// Вычисление площади параболическогого отрезка при известном коэффициенте параболы и высоте
        /// </summary>
        /// <param name="a">Коэффициент параболы</param>
        /// <param name="h">Высота отрезка</param>
        /// <returns></returns>
        public double _CalcParabolaSectionArea(double a, double h)
        {
            double width = _CalcParabolaSectionWidth(a, h);

            // For y = a·x² cut at height h, with width w = 2√(h/a), the area is w·h − a·w³/12,
            // which is 2/3 of w·h.
            return width * h - a * width * width * width / 12.0;
        }

        /// <summary>
        /// Вычисление смоченного в параболическом отрезке периметра
        /// </summary>
        /// <param name="a">Коэффициент параболы</param>
        /// <param name="h">Высота отрезка</param>
        /// <returns></returns>
        public double _CalcParabolaSectionWettedPerimeter(double a, double h)
        {
            double width = _CalcParabolaSectionWidth(a, h);

            // The arc length of y = a·x² between the two water edges is the antiderivative
            // evaluated at ±w/2.
            return _ParabolaArcLengthIntegral(a, width / 2.0) - _ParabolaArcLengthIntegral(a, -width / 2.0);
        }

        /// <summary>
        /// Вычисление средней глубины в параболическом отрезке
        /// </summary>
        /// <param name="a">Коэффициент параболы</param>
        /// <param name="h">Высота отрезка</param>
        /// <returns></returns>
        private double _CalcParabolaAverageDepth(double a, double h)
        {
            double width = _CalcParabolaSectionWidth(a, h);

            // This is the area divided by the width, so it equals 2h/3 for any a.
            return h - a * width * width / 12.0;
        }

        private double _CalcParabolaSectionWidth(double a, double h)
        {
            // Here a must be positive; a zero a gives infinity and a negative a gives NaN.
            return 2 * Math.Sqrt(h / a);
        }

        /// <summary>
        /// Вычисление интеграла смоченного (смоченного периметра) периметра
        /// </summary>
        /// <param name="a">Коэффициент параболы</param>
        /// <param name="x">Значение аргумента</param>
        /// <returns></returns>

        //https://en.wikipedia.org/wiki/Arc_length#Finding_arc_lengths_by_integrating
        private double _ParabolaArcLengthIntegral(double a, double x)
        {
            return (_Arsh(2 * Math.Abs(a) * x) / (4 * Math.Abs(a))) + (x * Math.Sqrt(4 * a * a * x * x + 1) / 2);
        }

        /// <summary>
        /// Вычисление коэффициента параболы по заданной ширине русла реки и созданной из расчета расхода воды максмальной глубине потока
        /// </summary>
        /// <param name="b">Ширина русла реки</param>
        /// <param name="h">Глубина потока</param>
        /// <returns></returns>
        public double _QuadricCoefficientByWidthAndDepth(double b, double h)
        {
            if (b <= 0)
                throw new ArgumentOutOfRangeException("b", "Ширина русла реки должна быть положительной");

            // This comes from the parabola passing through (b/2, h): h = a·(b/2)², so a = 4h/b².
            return 4.0 * h / (b * b);
        }

        private double _Arsh(double x)
        {
            return Math.Log(x + Math.Sqrt(x * x + 1));
        }
        #endregion
    }
}
