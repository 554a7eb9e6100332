namespace Cylevo.CS3.Engine.AhovRd90.Calculators
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Cylevo.CS3.Engine.Common;
    using Cylevo.CS3.Engine.Common.MyMath;
    using Cylevo.CS3.Model.AhovRd90;
    using Cylevo.CS3.Model.Operations;

    /// <summary>
	/// Калькулятор для проведения синхронных расчетов для оценки химической обстановки при авариях (разрушениях) на химически опасных объектах и транспорте, перевозящем химические вещества.
	/// </summary>
	public static class AhovRd90Calculator
    {
		/// <summary>
		/// Формула 1.
		/// </summary>
		public static double Qe1(double k1, double k3, double k5, double k7, double q0)
		{
            // Equivalent amount of the primary cloud, as the product of the coefficients and the
            // released amount q0.
            return k1 * k3 * k5 * k7 * q0;
		}

		/// <summary>
		/// Формула 2.
		/// </summary>
		public static double Q0(double d, double vx)
		{
			// Q0 = d * Vx
			return d * vx;
		}

		/// <summary>
		/// Формула 3.
		/// </summary>
		public static double Q0(double n, double d, double vg)
		{
			// Q0 = n * d * Vg / 100
			return n * d * vg / 100;
		}

		/// <summary>
		/// Формула 4.
		/// </summary>
		public static double K1(double cp, double dT, double dH)
		{
			// K1 = Cp * (DT / DH)
			return cp * dT / dH;
		}

		/// <summary>
		/// Формула 5.
		/// </summary>
		public static double K7()
		{
			return 1.0;
		}

		/// <summary>
		/// Формула 6.
		/// </summary>
		public static double Qe2(double k1, double k2, double k3, double k4, double k5, double k6, double k7, double q0, double h, double d)
		{
			// Qэ2 = (1 - K1) * K2 * K3 * K4 * K5 * K6 * K7 * Q0 / h / d
			return (1.0 - k1) * k2 * k3 * k4 * k5 * k6 * k7 * q0 / h / d;
		}

		/// <summary>
		/// Формула 7.
		/// </summary>
		public static double K6(double n, double t)
		{
			// Times under 1 are raised to 1, so K6 is never below 1 for n of 1 or more.
			if (t < 1.0)
			{
				t = 1.0;
			}

			// The smaller of n and t is raised to the power 0.8. Example: n = 4 and t = 2 give
			// 2^0.8 ≈ 1.74.
			if (n < t)
			{
				// K6 = N^0.8
				return Math.Pow(n, 0.8);
			}
			else
			{
				// K6 = T^0.8
				return Math.Pow(t, 0.8);
			}
		}

		/// <summary>
		/// Формула 8.
		/// </summary>
		public static double K2(double p, double m)
		{
			// K2 = 8.1e-06 * P * sqrt(M)
			return 8.1e-06 * p * Math.Sqrt(m);
		}

		/// <summary>
		/// Формула 9.
		/// </summary>
		public static double GInfectionFull(double g1, double g2)
		{
			// The larger depth is kept in full and the smaller one is halved. Example: depths of
			// 10 and 4 give 12.
			double maxG = Math.Max(g1, g2);
			double minG = Math.Min(g1, g2);
			return maxG + minG / 2;
		}

		/// <summary>
		/// Формула 10.
		/// </summary>
		public static double GTransferAir(double n, double v)
		{
			return n * v;
		}

		/// <summary>
		/// Формула 11.
		/// </summary>
		public static double GInfectionCalculate(double gInfectionFull, double gTransferAir)
		{
			// The zone depth is limited by how far the air can carry the cloud in the elapsed
			// time.
			return Math.Min(gInfectionFull, gTransferAir);
		}

		/// <summary>
		/// Формула 12.
		/// </summary>
		public static double SInfectionPossible(double gInfection, double hi)
		{
			return 0.00872 * Math.Pow(gInfection, 2) * hi;
		}

		/// <summary>
		/// Формула 13.
		/// </summary>
		public static double SInfectionActual(double k8, double gInfection, double n)
		{
			return k8 * Math.Pow(gInfection, 2) * Math.Pow(n, 0.2);
		}

		/// <summary>
		/// Формула 14.
		/// </summary>
		public static double Time(double x, double v)
		{
			return x / v;
		}

		/// <summary>
		/// Формула 15.
		/// </summary>
		public static double T(double h, double d, double k2, double k4, double k7)
		{
			// h divided by k2, k4 and k7 in turn, so a zero coefficient gives infinity rather than
			// an exception.
			return h * d / k2 / k4 / k7;
		}

		/// <summary>
		/// Формула 16.
		/// </summary>
		public static double Qe(double k4, double k5, IList<double> k2, IList<double> k3, IList<double> k6, IList<double> k7, IList<double> q, IList<double> d)
		{
			double v = 20.0 * k4 * k5;
			// The lists are matched by index, so all of them must be at least as long as k2.
			double sum = k2.Select((t, i) => t * k3[i] * k6[i] * k7[i] * q[i] / d[i]).Sum();
			return v * sum;
		}

        /// <summary>
        /// Вычислить Hi.
        /// Коэффициент, зависящий от скорости ветра.
        /// </summary>
		/// <param name="windSpeed">Скорость ветра в м/с.</param>
		/// <returns>Значение коэффициента для заданной скорости ветра.</returns>
		public static double HiCalculate(double windSpeed)
        {
            // The thresholds are half-open: below 0.5 gives 360, then up to and including 1 gives
            // 180, up to and including 2 gives 90, and above 2 gives 45.
            if (windSpeed < 0.0)
            {
                throw new Exception("Ñêîðîñòü âåòðà íå ìîæåò áûòü ìåíüøå íóëÿ");
            }

            if (windSpeed < 0.5)
            {
                return 360.0;
            }

            if (windSpeed <= 1.0)
            {
                return 180.0;
            }

            if (windSpeed <= 2.0)
            {
                return 90.0;
            }

            return 45.0;
        }
        
		/// <summary>
		/// Формула 12.
		/// </summary>
		public static double SPossible(double depthContaminationZone, double windSpeed)
		{
			return 0.00872 * Math.Pow(depthContaminationZone, 2) * HiCalculate(windSpeed);
		}

		/// <summary>
		/// Формула 13.
		/// </summary>
		public static double SActual(double k8, double depthContaminationZone, double timeAfterAccident)
		{
			return k8 * Math.Pow(depthContaminationZone, 2) * Math.Pow(timeAfterAccident, 0.2);
		}
	} // AhovRd90Calculator
}
