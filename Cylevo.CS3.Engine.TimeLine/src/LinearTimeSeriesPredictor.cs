/*
 * Predicts values at requested times by fitting a weighted straight line to a time series. Predict
 * shifts every timestamp to seconds relative to the first input point, removes duplicate times,
 * and sorts the points. For each requested time it picks a window width and passes it to _Predict.
 * _Predict weights each point with the raised-cosine _FnWin, builds the least-squares normal
 * equations, and solves them through _Solve2 and _Det2.
 */
using Cylevo.CS3.Model.TimeSeries;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cylevo.CS3.Engine.TimeLine
{
    /// <summary>
    /// 线性差分预测引擎
    /// </summary>
    public class LinearTimeSeriesPredictor
    {
        public TimeSeriesPredictionResult Predict(TimeSeriesPredictionInputData inputData)
        {
            if (inputData.Series == null || inputData.Series.Length == 0)
            {
                throw new ArgumentException("inputData.Series");
            }

            // 先取得 series 组合, 缩减坐标至接近 0
            var timeOrigin = inputData.Series.First().Time;
            // When several points share a timestamp, only the first one's value is kept, so each T
            // in the array is distinct and ascending.
            var series = inputData.Series
                .GroupBy(point => point.Time)
                .Select(group => new SeriesPoint(_Time(group.Key - timeOrigin), group.First().Value))
                .OrderBy(point => point.T)
                .ToArray();

            var results = new List<TimeSeriesPredictionPoint>();
            // Each requested time is fitted on its own, with its own window, against the same
            // prepared series.
            foreach (var time in inputData.TimeToPredict)
            {
                var localTime = _Time(time - timeOrigin);
                double timeWindowSize;
                if (inputData.TimeWindowSize.HasValue)
                {
                    // Tripling the gap to the nearest sample gives that sample x = 1/3 in _FnWin,
                    // so at least one point always has positive weight. For example, a nearest gap
                    // of 10 s with a 20 s setting gives max(30, 20) = 30 s, and points more than
                    // 60 s away get weight 0.
                    timeWindowSize = _GetDistanceToNearestPoint(localTime, series) * 3;
                    if (timeWindowSize < _Time(inputData.TimeWindowSize.Value))
                    {
                        timeWindowSize = _Time(inputData.TimeWindowSize.Value);
                    }
                }
                else
                {
                    // A zero window makes every weight 1, so the fit becomes an ordinary
                    // least-squares line over the whole series.
                    timeWindowSize = 0;
                }
                var value = _Predict(localTime, series, timeWindowSize);

                results.Add(new TimeSeriesPredictionPoint { Time = time, Value = value });
            }

            return new TimeSeriesPredictionResult
            {
                Prediction = results.ToArray()
            };
        }

        /// <summary>
        /// Returns a·time + b, where a and b minimise Σw(a·t + b − value)². Returns NaN when the
        /// weighted normal equations are singular.
        /// </summary>
        private double _Predict(double time, SeriesPoint[] series, double timeWindowSize = 0)
        {
            if (series.Length == 1)
            {
                // 只有一个样本点时, 直接返回该点数值
                return series.First().Value;
            }

            // m00 = Σw, m01 = Σwt, m11 = Σwt², n01 = Σw·value and n11 = Σwt·value. Together these
            // are the coefficients of the 2×2 normal equations.
            double m00 = 0, m01 = 0, m11 = 0, n01 = 0, n11 = 0;
            int weightedCount = 0;
            double weightedValue = double.NaN;
            foreach (var point in series)
            {
                var t = point.T;
                var value = point.Value;
                double weight;
                if (timeWindowSize > 0)
                {
                    weight = _FnWin(Math.Abs(t - time) / timeWindowSize);
                }
                else
                {
                    weight = 1;
                }
                // weightedValue ends up holding the value of the last point with positive weight.
                // It is only used when that point is the only one.
                if (weight > 0)
                {
                    weightedCount++;
                    weightedValue = value;
                }
                m00 += weight;
                m01 += weight * t;
                m11 += weight * t * t;
                n01 += weight * value;
                n11 += weight * t * value;
            }
            // A line cannot be fixed by one point, because the normal matrix is then singular. So
            // that point's value is returned as a constant.
            if (weightedCount == 1)
            {
                return weightedValue;
            }
            // 求解 M N
            // m11   m01   a   n11
            // m01   m00 * b = n01
            if (!_Solve2(m11, m01, n11, m01, m00, n01, out double a, out double b))
            {
                // 无解与无穷解, 暂时处理为 NaN
                return double.NaN;
            }

            return a * time + b;
        }

        /// <summary>
        /// 标准函数
        /// </summary>
        /// <param name="x">参数比例</param>
        /// <returns></returns>
        private double _FnWin(double x)
        {
            if (x < 0)
            {
                return 1;
            }

            // when ( x > 2 ) -> 0
            if (x > 2)
            {
                // Points beyond two window widths drop out of the fit. Inside that range the
                // weight falls smoothly from 1 at x = 0, through 0.5 at x = 1, to 0 at x = 2.
                return 0;
            }

            // when ( 0 <= x <= 2 )
            // w(x) = (cos(x * pi / 2) + 1) * 0.5
            // Volume = Integrate((cos(x * pi / 2) + 1) * 0.5, {x, 0, 2})
            //        = 1

            return (Math.Cos(x * Math.PI / 2) + 1) * 0.5;
        }

        private double _Time(TimeSpan timeSpan)
        {
            // All fitting works in seconds as doubles, including fractions of a second.
            return timeSpan.TotalSeconds;
        }

        /// <summary>
        /// 获取离当前坐标值最近的数据点绝对距离
        /// </summary>
        /// <param name="t"></param>
        /// <param name="series"></param>
        /// <returns></returns>
        private double _GetDistanceToNearestPoint(double t, SeriesPoint[] series)
        {
            // Starts from the largest double, so any real gap replaces it. Predict rejects an
            // empty series, so the result is an actual distance.
            var distance = double.MaxValue;
            foreach (var point in series)
            {
                var d = Math.Abs(point.T - t);
                if (d < distance)
                {
                    distance = d;
                }
            }
            return distance;
        }

        /// <summary>
        /// 解出多元方程 n = 2 的二元相异根
        /// </summary>
        /// <param name="a11"></param>
        /// <param name="a12"></param>
        /// <param name="b1"></param>
        /// <param name="a21"></param>
        /// <param name="a22"></param>
        /// <param name="b2"></param>
        /// <param name="x1"></param>
        /// <param name="x2"></param>
        /// <returns></returns>
        private bool _Solve2(double a11, double a12, double b1, double a21, double a22, double b2, out double x1, out double x2)
        {
            // Uses Cramer's rule. For example, 2x1 + x2 = 5 and x1 + 3x2 = 5 give d = 5, d1 = 10
            // and d2 = 5, so x1 = 2 and x2 = 1.
            var d = _Det2(a11, a12, a21, a22);
            if (d == 0)
            {
                x1 = double.NaN;
                x2 = double.NaN;
                return false;
            }

            var d1 = _Det2(b1, a12, b2, a22);
            var d2 = _Det2(a11, b1, a21, b2);
            x1 = d1 / d;
            x2 = d2 / d;
            return true;
        }
        private double _Det2(double a11, double a12, double a21, double a22)
        {
            return a11 * a22 - a12 * a21;
        }
    }

    /// <summary>
    /// One prepared sample: T is seconds relative to the first input point, and Value is the
    /// sample's value.
    /// </summary>
    internal struct SeriesPoint
    {
        private double _T;
        public double T { get => _T; set => _T = value; }

        private double _Value;
        public double Value { get => _Value; set => _Value = value; }

        public SeriesPoint(double t, double value)
        {
            _T = t;
            _Value = value;
        }
    }
}
