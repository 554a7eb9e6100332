/*
 * Corrects the three speeds from a base speed calculator so that a fire shape built from them
 * meets a target perimeter or area derived from the base front speed. Every public Calc method
 * goes through _UpdateIfNecessary, which recomputes all three speeds only when the inputs differ
 * from the previous call and otherwise returns the cached ones. Trial speeds are written into a
 * private ConstForestFireSpeedCalculator, which the interpolator reads when _GeneratePrimitive
 * samples the shape around a full circle. DichotomySolver searches scale factors within fixed
 * bounds, and Mode selects which factors are searched and what target they must hit.
 */
using System;
using System.Diagnostics;
using Cylevo.CS3.Engine.Common;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.ForestFire;
using Cylevo.CS3.Source.ForestFire;
using Cylevo.InterMap.Geometry;
using ForestFireType = Cylevo.CS3.Model.ForestFire.ForestFireType;
using PrimitiveOp = Cylevo.InterMap.Geometry.PrimitiveOp;
using WeatherModel = Cylevo.CS3.Model.Common.Weather;

namespace Cylevo.CS3.Engine.ForestFire
{
    /// <summary> Режим подгонки глобального алгоритма под локальный алгоритм </summary>
    public enum OwlToGlobeMode : byte
    {
        /// <summary> Не использовать глобальный алгоритм </summary>
        None,

        /// <summary> Сделать периметры локального и глобального алгоритма пропорциональными </summary>
        ProportionalPerimeter,

        /// <summary> Использовать скорость на фронте и площадь полученные с помощью локального алгоритма </summary>
        FrontSpeedAndArea,

        /// <summary> Использовать площадь и периметр полученные с помощью локального алгоритма </summary>
        AreaAndPerimeter,

        /// <summary> Сделать площади локального и глобального алгоритма пропорциональными </summary>
        ProportionalArea,
    }

    /// <summary> Алгоритм (области) расчёта скоростей распространения лесного пожара </summary>
    public class OwlToGlobeForestFireSpeedCalculator : IForestFireSpeedCalculator
    {
        /// <summary>
        /// Holds the trial speeds for the shape currently being measured; _Area, _Perimeter and
        /// _AreaDelta overwrite them on every call.
        /// </summary>
        private readonly ConstForestFireSpeedCalculator _ConstForestFireSpeedCalculator;

        
        /// <summary>
        /// Wired to the const calculator in the constructor, so every interpolated speed follows
        /// the trial speeds last written there.
        /// </summary>
        private readonly ForestFireSpeedInterpolator _ForestFireSpeedInterpolator;

        /// <summary>
        /// Together with the next three fields this is the cache key of the last computed inputs.
        /// The -1 wind speed makes the first call recompute unless it passes exactly -1 with all
        /// other values at their defaults.
        /// </summary>
        private WeatherModel.FireHazardClass _WeatherFireHazardClass = 0;

        private ForestFireType _FireType;

        private ForestType _ForestType;

        private double _WindSpeed = -1;

        /// <summary>
        /// Cached results returned by the Calc methods; they are valid only for the inputs stored
        /// in the key fields above.
        /// </summary>
        private double _FrontSpeed;

        private double _FlankSpeed;

        private double _RearSpeed;

        /// <summary> Режим подгонки глобального алгоритма под локальный алгоритм </summary>
        public OwlToGlobeMode Mode { get; set; } = OwlToGlobeMode.FrontSpeedAndArea;

        /// <summary> Глобальный алгоритм расчёта скоростей распространения лесного пожара </summary>
        public IForestFireSpeedCalculator BaseForestFireSpeedCalculator { get; set; }

        /// <summary> Конструктор </summary>
        public OwlToGlobeForestFireSpeedCalculator()
        {
            _ConstForestFireSpeedCalculator = new ConstForestFireSpeedCalculator();
            _ForestFireSpeedInterpolator = new ForestFireSpeedInterpolator { ForestFireSpeedCalculator = _ConstForestFireSpeedCalculator };
        }

        /// <summary> Расчёт скорости лесного пожара на фронте </summary>
        /// <See cref="Weather.FireHazardClass">Класс пожарной опасности</See>
        /// <See cref="ForestFireType">Вид пожара</See>
        /// <See cref="ForestType">Тип леса</See>
        public double CalcFrontSpeed(WeatherModel.FireHazardClass weatherFireHazardClass, ForestFireType fireType, ForestType forestType, double windSpeed)
        {
            // All three Calc methods share one cache, so asking for front, flank and rear speeds
            // with the same arguments computes them once.
            _UpdateIfNecessary(weatherFireHazardClass, fireType, forestType, windSpeed);

            return _FrontSpeed;
        }

        /// <summary> Расчёт скорости лесного пожара на флангах</summary>
        public double CalcFlankSpeed(WeatherModel.FireHazardClass weatherFireHazardClass, ForestFireType fireType, ForestType forestType, double windSpeed)
        {
            _UpdateIfNecessary(weatherFireHazardClass, fireType, forestType, windSpeed);

            return _FlankSpeed;
        }

        /// <summary> Расчёт скорости лесного пожара в тылу </summary>
        public double СalcRearSpeed(WeatherModel.FireHazardClass weatherFireHazardClass, ForestFireType fireType, ForestType forestType, double windSpeed)
        {
            _UpdateIfNecessary(weatherFireHazardClass, fireType, forestType, windSpeed);

            return _RearSpeed;
        }

        /// <summary> Обновить внутренние поля, если входные аргументы отличаются от текущих </summary>
        private void _UpdateIfNecessary(WeatherModel.FireHazardClass weatherFireHazardClass, ForestFireType fireType, ForestType forestType, double windSpeed)
        {
            // Exact equality, including on the double wind speed: any change in wind speed,
            // however small, triggers a full recalculation.
            if (weatherFireHazardClass == _WeatherFireHazardClass && fireType == _FireType && forestType == _ForestType && windSpeed == _WindSpeed)
                return;

            _WeatherFireHazardClass = weatherFireHazardClass;
            _FireType = fireType;
            _ForestType = forestType;
            _WindSpeed = windSpeed;

            // BaseForestFireSpeedCalculator must be set before the first call; it is used outside
            // the try block, so a failure here is not caught.
            double frontSpeed = BaseForestFireSpeedCalculator.CalcFrontSpeed(_WeatherFireHazardClass, _FireType, _ForestType, _WindSpeed);
            double flankSpeed = BaseForestFireSpeedCalculator.CalcFlankSpeed(_WeatherFireHazardClass, _FireType, _ForestType, _WindSpeed);
            double rearSpeed = BaseForestFireSpeedCalculator.СalcRearSpeed(_WeatherFireHazardClass, _FireType, _ForestType, _WindSpeed);

            // In None mode the base speeds are returned unchanged and the interpolator is never
            // touched.
            if (Mode == OwlToGlobeMode.None)
            {
                _FrontSpeed = frontSpeed;
                _FlankSpeed = flankSpeed;
                _RearSpeed = rearSpeed;
                return;
            }

            // Any exception from the solver or the geometry is caught below, and the base speeds
            // are kept uncorrected.
            try
            {
                // The interpolator receives the cached hazard class and wind speed as a weather
                // record with wind direction 0 and the current time.
                _ForestFireSpeedInterpolator.Weather = new WeatherModel() { DateTime = DateTimeOffset.Now, FireHazard = _WeatherFireHazardClass, Wind = new Wind { Direction = 0, Speed = _WindSpeed } };

                _ForestFireSpeedInterpolator.FireType = _FireType;
                _ForestFireSpeedInterpolator.ForestType = _ForestType;

                //Первый этап: поиск области, в которой существует решение

                //Все алгоритмы имеют эллиптическую форму, первый шаг - сопоставить большие оси эллипсов посчитанных локальным и глобальным алгоритмами
                double perimeter = 3.3 * frontSpeed * 1;
                // Example: a base front speed of 10 gives a perimeter of 3.3 × 10 = 33 and a
                // target area of 33² × 4 / 100 = 43.56.
                double area = _AreaByPerimeter(perimeter);

                //Второй этап: Найти спариваемые параметры

                if (Mode == OwlToGlobeMode.FrontSpeedAndArea)
                {
                    // The front speed is held fixed. Only the flank and rear speeds are scaled, by
                    // a factor searched between 0.1 and 10, until the shape's area reaches the
                    // target.
                    double bestAlpha = DichotomySolver.Solve(0.1, 10, alpha => _Area(frontSpeed, flankSpeed * alpha, rearSpeed * alpha), area,
                        1e-6, DichotomyClarificationMode.FindMagnitute);

                    _FrontSpeed = frontSpeed;
                    _FlankSpeed = flankSpeed * bestAlpha;
                    _RearSpeed = rearSpeed * bestAlpha;
                }
                else if (Mode == OwlToGlobeMode.ProportionalPerimeter)
                {
                    // All three speeds are scaled by one factor, searched between 0.1 and 15,
                    // until the shape's perimeter reaches the target perimeter.
                    double beta = DichotomySolver.Solve(0.1, 15, alpha => _Perimeter(frontSpeed * alpha, flankSpeed * alpha, rearSpeed * alpha), perimeter,
                        1e-6, DichotomyClarificationMode.FindMagnitute);

                    _FrontSpeed = frontSpeed * beta;
                    _FlankSpeed = flankSpeed * beta;
                    _RearSpeed = rearSpeed * beta;
                }
                else if (Mode == OwlToGlobeMode.ProportionalArea)
                {
                    // As in the perimeter mode, but the single factor, searched between 0.1 and
                    // 10, is matched against the target area.
                    double beta = DichotomySolver.Solve(0.1, 10, alpha => _Area(frontSpeed * alpha, flankSpeed * alpha, rearSpeed * alpha), area,
                        1e-6, DichotomyClarificationMode.FindMagnitute);

                    _FrontSpeed = frontSpeed * beta;
                    _FlankSpeed = flankSpeed * beta;
                    _RearSpeed = rearSpeed * beta;
                }
                else 
                {
                    // AreaAndPerimeter mode, and any Mode value without a branch of its own, ends
                    // up here. First the ratio of flank and rear to front is searched between 0.02
                    // and 5 until the shape's area equals 4/100 of its perimeter squared, the same
                    // relation _AreaByPerimeter uses to link the target area to the target
                    // perimeter.
                    double bestAlpha = DichotomySolver.Solve(0.02, 5, alpha => { return _AreaDelta(frontSpeed, flankSpeed * alpha, rearSpeed * alpha); }, 0,
                        1e-6, DichotomyClarificationMode.FindMagnitute);

                    // With that ratio fixed, a second factor scales all three speeds until the
                    // area reaches the target.
                    double bestBeta = DichotomySolver.Solve(0.1, 10, beta => _Area(frontSpeed * beta, flankSpeed * bestAlpha * beta, rearSpeed * bestAlpha * beta), area,
                        1e-6, DichotomyClarificationMode.FindMagnitute);

                    _FrontSpeed = frontSpeed * bestBeta;
                    _FlankSpeed = flankSpeed * bestAlpha * bestBeta;
                    _RearSpeed = rearSpeed * bestAlpha * bestBeta;
                }
            }
            catch (Exception)
            {
                Trace.TraceWarning("Не удалось скорректировать скорость распространения пожара");
                _FrontSpeed = frontSpeed;
                _FlankSpeed = flankSpeed;
                _RearSpeed = rearSpeed;
            }
        }

        /// <summary> Рассчитать площадь фигуры </summary>
        private double _Area(double frontSpeed, double flankSpeed, double rearSpeed)
        {
            // These speeds must be written before _GeneratePrimitive, because the interpolator
            // reads them from this shared calculator.
            _ConstForestFireSpeedCalculator.FrontSpeed = frontSpeed;
            _ConstForestFireSpeedCalculator.FlankSpeed = flankSpeed;
            _ConstForestFireSpeedCalculator.RearSpeed = rearSpeed;

            return PrimitiveOp.GetArea(_GeneratePrimitive());
        }

        /// <summary> Рассчитать периметр фигуры </summary>
        private double _Perimeter(double frontSpeed, double flankSpeed, double rearSpeed)
        {
            _ConstForestFireSpeedCalculator.FrontSpeed = frontSpeed;
            _ConstForestFireSpeedCalculator.FlankSpeed = flankSpeed;
            _ConstForestFireSpeedCalculator.RearSpeed = rearSpeed;

            return PrimitiveOp.GetPerimeter(_GeneratePrimitive());
        }

        /// <summary> Рассчитать разницу площадей и площади эквивалентного круга фигуры </summary>
        private double _AreaDelta(double frontSpeed, double flankSpeed, double rearSpeed)
        {
            _ConstForestFireSpeedCalculator.FrontSpeed = frontSpeed;
            _ConstForestFireSpeedCalculator.FlankSpeed = flankSpeed;
            _ConstForestFireSpeedCalculator.RearSpeed = rearSpeed;

            var primitive = _GeneratePrimitive();
            var perimeter = PrimitiveOp.GetPerimeter(primitive);

            // Equals zero when the shape meets the target area-to-perimeter relation. A circle of
            // radius r gives πr² ≈ 3.14r² against 0.04 × (2πr)² ≈ 1.58r², a positive result, so
            // the search must move to a shape with less area for its perimeter.
            return PrimitiveOp.GetArea(primitive) - (perimeter * perimeter * 4 / 100);
        }

        /// <summary> Сгенерировать примитив </summary>
        private Primitive _GeneratePrimitive()
        {
            var part = new Part();

            // 180 samples at 2° steps, from 0° to 358°. The last point is not repeated, so the
            // ring is left for Primitive to close.
            for (double azimuth = 0; azimuth < 360; azimuth += 2)
            {
                var aziRadian = azimuth * Math.PI / 180;

                // Each sample's distance from the origin is the interpolated speed in that
                // direction, so the outline is the spread in one unit of time.
                var calcSpeed = _ForestFireSpeedInterpolator.CalculateFireSpeed(azimuth);

                var x = Math.Cos(aziRadian) * calcSpeed;
                var y = Math.Sin(aziRadian) * calcSpeed;

                part.AddPoint((float)x, (float)y);
            }

            Primitive primitive = new Primitive(GeometryType.Area);
            primitive.AddPart(part);
            return primitive;
        }

        /// <summary> Конвертировать периметр в площадь удовлетворяющую эквивалентному эллипсу</summary>
        private double _AreaByPerimeter(double perimeter)
        {
            // Same relation as _AreaDelta's target: a perimeter of 33 gives 1089 × 0.04 = 43.56.
            return perimeter * perimeter * 4 / 100;
        }
    }
}
