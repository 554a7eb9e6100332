/*
 * Evaluates piecewise empirical formulas for a solid-explosive blast wave in terms of the reduced
 * distance R_ = R / Qef^(1/3), where Qef is the effective charge mass. Callers compute Qef, then
 * R_, then test it with CheckR_ before calling dPf or t_plus, which throw outside their ranges.
 */
namespace Cylevo.CS3.Engine.Explosion.SolidExplosive
{
    using System;
    using static System.Math;

    public static class SolidExplosiveCalculator
    {
        /// <summary>
        /// Example: R = 20 and Qef = 8 give 20 / 2 = 10.
        /// </summary>
        public static double R_(double R, double Qef) => R * Pow(Qef, -1 / 3.0);

        public static double Qef(double epsilon, double alfa, double Mvv) => (1 - epsilon) * alfa * Mvv;

        public static double dPf(double R_)
        {
            if (R_ >= 1.2 && R_ < 17.8)
            {
                // Example: R_ = 10 gives 100 * (0.91 + 4.56 / 10) / 10 ≈ 13.66.
                return 100*(0.91 + ((3.5 + (10.6 / R_)) / R_))/R_;
            }

            if (R_ >= 17.8 && R_ <= 1000)
            {
                return 420 * Pow(R_, -1.45);
            }

            throw new Exception($"Для данных приведенных расстояний методика не применима R_= {R_}");
        }

        public static double tay_plus(double R_, double Qef)
        {
            if (R_ >= 1.2 && R_ < 10)
            {
                return 1.7 * Pow(Qef, 1/3.0) * Sqrt(R_);
            }

            if (R_ >= 10 && R_ < 1000)
            {
                return 6.594 * Pow(Qef, 1/3.0) * Pow(Log10(0.4 * R_), 0.4);
            }

            throw new Exception($"Для данных приведенных расстояний методика не применима R_= {R_}");
        }

        public static double t_plus(double R_, double Qef)
        {
            if (R_ >= 1.2 && R_ < 1000)
            {
                return 350 * Pow(Qef, 1 / 3.0) / R_;
            }

            throw new Exception($"Для данных приведенных расстояний методика не применима R_= {R_}");
        }

        public static bool CheckR_(double R_)
        {
            return R_ >= 1.2 && R_ < 1000;
        }
    }
}
