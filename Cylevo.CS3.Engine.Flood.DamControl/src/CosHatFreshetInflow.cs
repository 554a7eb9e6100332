using System;

namespace Cylevo.CS3.Engine.Flood.DamControl
{
    /// <summary>
    /// Приточность для искусственного паводка
    /// </summary>
    public class CosHatFreshetInflow : IInflow
    {
        /// <summary>
        /// Рассчитать длительность паводка, связанную с объёмом и меженным и пиковым расходом в паводке
        /// </summary>
        /// <param name="freshetVolume"></param>
        /// <param name="lowWaterInflow"></param>
        /// <param name="highWaterInflow"></param>
        /// <returns></returns>
        public static TimeSpan DurationByVolumeAndHighWaterInflow(double freshetVolume, double lowWaterInflow, double highWaterInflow)
        {
            // Candidate durations are tried in 0.1-hour increments from 1 day up to just under 50
            // days. That makes roughly 11,760 candidates, and each one is integrated hour by hour.
            var step = TimeSpan.FromHours(0.1);
            var stepForward = TimeSpan.FromHours(1);
            var minDuration = TimeSpan.FromDays(1);
            var maxDuration = TimeSpan.FromDays(50);
            // Only offsets from the start time matter, so any reference instant works here. The
            // result does not depend on the current clock.
            var fictionTime = DateTime.Now;
            // Паводковое ИП
            var cosHatFreshetInflow = new CosHatFreshetInflow()
            {
                LowWaterInflow = lowWaterInflow,
                HighWaterInflow = highWaterInflow,
                FreshetStartTime = fictionTime
            };
            var resultDuration = minDuration;
            var resultDifference = double.MaxValue;
            // The search is brute force and returns the candidate whose integrated volume lies
            // closest to freshetVolume. If no candidate improves on the first, the result is 1
            // day. A volume beyond what 50 days can hold returns the longest candidate tried.
            for (var freshetDuration = minDuration; freshetDuration < maxDuration; freshetDuration += step)
            {
                cosHatFreshetInflow.FreshetDuration = freshetDuration;
                var sumVolume = 0.0;
                for (var time = fictionTime; time < fictionTime + freshetDuration; time += stepForward)
                {
                    // This is a rectangle-rule integral with a 1-hour step, so the volume is in
                    // flow units times seconds. When the duration is not a whole number of hours,
                    // the last rectangle overshoots the end of the flood.
                    sumVolume += cosHatFreshetInflow.GetInflow(time) * stepForward.TotalSeconds;
                }
                var difference = Math.Abs(sumVolume - freshetVolume);
                if (difference < resultDifference)
                {
                    resultDuration = freshetDuration;
                    resultDifference = difference;
                }
            }
            return resultDuration;
        }
        /// <summary>
        /// Рассчитать время начала паводка, связанного с временем пика паводка и его длительностью
        /// </summary>
        /// <param name="peakTime"></param>
        /// <param name="duration"></param>
        /// <returns></returns>
        public static DateTime StartFeshetTimeByPeakTime(DateTime peakTime, TimeSpan duration)
        {
            // The factor 0.33 is fixed and matches the default FreshetPeakRatio. A different ratio
            // set on an instance is not applied here.
            return peakTime - TimeSpan.FromDays(duration.TotalDays * 0.33);
        }

        /// <summary>
        /// меженная приточность
        /// </summary>
        public double LowWaterInflow { get; set; }
        /// <summary>
        /// приточность в максимуме паводка
        /// </summary>
        public double HighWaterInflow { get; set; }
        /// <summary>
        /// время начала искусственного паводка
        /// </summary>
        public DateTime FreshetStartTime { get; set; }
        /// <summary>
        /// отношение времени пика паводка к продолжительности паводка. по умолчанию 0.33
        /// </summary>
        public double FreshetPeakRatio { get; set; } = 0.33;
        /// <summary>
        /// продолжительность паводка. по умолчанию 14 дней
        /// </summary>
        public TimeSpan FreshetDuration { get; set; } = TimeSpan.FromDays(14);
        /// <summary>
        /// Распределение притока по многоводохранилищному каскаду
        /// </summary>
        public double[] Distribution { get; set; }
        /// <summary>
        /// Расход воды в момент времени
        /// </summary>
        public double GetInflow(DateTime time, int damIndex = 0)
        {
            var sumInflow = _CalcSumInflow(time - FreshetStartTime);
            if (Distribution == null) return sumInflow;
            var d = Distribution[damIndex];
            // A share outside [0, 1] throws. The shares are not checked to sum to 1. With no
            // Distribution, every damIndex gets the whole inflow.
            if (d < 0 || d > 1) throw new Exception();
            return sumInflow * d;
        }
        /// <summary>
        /// Рассчитать суммарный приток в паводок
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        private double _CalcSumInflow(TimeSpan time)
        {
            // Ratios of 0 or 1 would put the peak on an end of the flood and make the coefficient
            // system singular.
            if (FreshetPeakRatio <= 0 || FreshetPeakRatio >= 1) throw new Exception();
            // Outside the open interval (0, duration), the inflow stays at the low-water level.
            if (time <= TimeSpan.Zero || time >= FreshetDuration) return LowWaterInflow;
            var t = time.TotalSeconds;
            var d = FreshetDuration.TotalSeconds;
            var tPeak = d * FreshetPeakRatio;
            double A, B;
            // This solves for A and B so that the phase A*t²+B*t equals 2π at t=d and π at tPeak.
            // The flow therefore starts and ends at the low level and reaches HighWaterInflow
            // exactly at tPeak. For example, with d=1 and tPeak=0.5, A=0 and B=2π, which gives a
            // plain cosine.
            _Solve2(out A, out B, d * d, d, 2 * Math.PI, tPeak * tPeak, tPeak, Math.PI);
            return LowWaterInflow + (HighWaterInflow - LowWaterInflow) * (1 - Math.Cos(A * t * t + B * t)) / 2;
        }
        /// <summary>
        /// Решить систему уравнений второго порядка
        /// </summary>
        /// <param name="x1"></param>
        /// <param name="x2"></param>
        /// <param name="a11"></param>
        /// <param name="a12"></param>
        /// <param name="b1"></param>
        /// <param name="a21"></param>
        /// <param name="a22"></param>
        /// <param name="b2"></param>
        private void _Solve2(out double x1, out double x2, double a11, double a12, double b1, double a21, double a22, double b2)
        {
            // This is Cramer's rule for a 2×2 system. A zero determinant gives Infinity or NaN
            // rather than throwing.
            var D = _Det2(a11, a12, a21, a22);
            var D1 = _Det2(b1, a12, b2, a22);
            var D2 = _Det2(a11, b1, a21, b2);
            x1 = D1 / D;
            x2 = D2 / D;
        }
        /// <summary>
        /// матрица 2*2 и её определитель
        /// </summary>
        private double _Det2(double m11, double m12, double m21, double m22)
        {
            return m11 * m22 - m12 * m21;
        }
    }
}
