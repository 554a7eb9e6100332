/*
 * Static double formulas that build a heat radiation intensity step by step, with no shared state.
 * Spill diameter d comes from area, then m_ and flame height L, then Ef. The ratios a and b feed A
 * through F, and those feed Fv and Fh, which Fq combines; tay and q close the chain. Since each
 * method takes earlier results as arguments, callers must evaluate them in that order. Angles are
 * in radians, as Math uses.
 */
using System;

namespace Cylevo.CS3.Engine.Fire.PoolFire
{
    /// <summary>
    /// Every member is static, so nothing depends on an instance.
    /// </summary>
    public class PoolFireCalculator
    {

        public const double g = 9.81;//ускорение свободного падения

        /// <summary>
        /// Интенсивность теплового излучения, [кВт/м2]
        /// </summary>
        /// <param name="Ef">Среднеповерхностная плотность теплового излучения пламени, [кВт/м2]</param>
        /// <param name="Fq">Угловой коэффициент облученности</param>
        /// <param name="tay">Коэффициент пропускания атмос-ой среды</param>
        /// <returns>Интенсивность теплового излучения, [кВт/м2]</returns>
        public static double q(double Ef, double Fq, double tay)
        {
            // Plain product, e.g. Ef=50, Fq=0.5, tay=0.9 gives 22.5.
            return Ef * Fq * tay;
        }


        public static double Ef(double d)
        {
            // Blends 140 and 20 by exp(-0.12d): d=0 gives 140, d=10 gives about 56.1, and large d
            // tends to 20.
            return 140.0 * Math.Exp(-0.12 * d) + 20.0 * (1 - Math.Exp(-0.12 * d));
        }

        public static double Ef(double m_, double Hcg, double L, double d)
        {
            // The (1 + 4L/d) divisor shrinks the result as the flame gets taller relative to the
            // diameter.
            return 0.4 * m_ * Hcg / (1 + 4 * L / d);
        }


        public static double m_(double Hcg, double Lg, double Cp, double Tb, double Ta)
        {
            // If Tb is below Ta, the denominator falls under Lg and the result grows.
            return 0.001 * Hcg / (Lg + Cp * (Tb - Ta));
        }

        public static double Fq(double Fv, double Fh)
        {
            // Vector length of the two components, e.g. 0.3 and 0.4 give 0.5.
            return Math.Sqrt(Math.Pow(Fv, 2) + Math.Pow(Fh, 2));
        }


        public static double Fv(double A, double B, double C, double E, double D, double tay, double F, double a, double b)
        {
            // Here tay is an angle passed to Sin and Cos, not the transmittance from tay(X, d).
            return 1.0 / Math.PI
                * (-E * Math.Atan(D)
                    + E * (Math.Pow(a, 2) + Math.Pow(b + 1, 2) - 2 * b * (1 + a * Math.Sin(tay))) / A / B * Math.Atan(A * D / B)
                    + Math.Cos(tay) / C * (Math.Atan(((a * b - Math.Pow(F, 2) * Math.Sin(tay)) / F / C))
                        + Math.Atan(Math.Pow(F, 2) * Math.Sin(tay) / F / C)));
        }


        public static double Fh(double A, double B, double C, double E, double D, double tay, double F, double a, double b)
        {
            // Atan(1/D) reaches π/2 when D is zero at b=1, because the division gives infinity.
            return 1.0 / Math.PI
                * (Math.Atan(1 / D) + Math.Sin(tay) / C * (Math.Atan(((a * b - Math.Pow(F, 2) * Math.Sin(tay)) / F / C))
                    + Math.Atan(Math.Pow(F, 2) * Math.Sin(tay) / F / C)) - (Math.Pow(a, 2) + Math.Pow(b + 1, 2) - 2 * (b + 1 + a * b * Math.Sin(tay))) / A / B * Math.Atan(A * D / B));
        }

        public static double a(double L, double d)
        {
            // L=3 and d=2 give a=3.
            return 2 * L / d;
        }

        public static double b(double X, double d)
        {
            // X=10 and d=2 give b=10; values of b below 1 make D and F return NaN.
            return 2 * X / d;
        }

        public static double A(double a, double b, double tay)
        {
            return Math.Sqrt(Math.Pow(a, 2) + Math.Pow((b + 1), 2) - 2 * a * (b + 1) * Math.Sin(tay));
        }

        public static double B(double a, double b, double tay)
        {
            return Math.Sqrt(Math.Pow(a, 2) + Math.Pow((b - 1), 2) - 2 * a * (b - 1) * Math.Sin(tay));
        }

        public static double C(double b, double tay)
        {
            return Math.Sqrt(1 + (Math.Pow(b, 2) - 1) * Math.Pow(Math.Cos(tay), 2));
        }

        public static double D(double b)
        {
            return Math.Sqrt((b - 1) / (b + 1));
        }

        public static double E(double a, double b, double tay)
        {
            return a * Math.Cos(tay) / (b - a * Math.Sin(tay));
        }

        public static double F(double b)
        {
            return Math.Sqrt(Math.Pow(b, 2) - 1);
        }

        /// <param name="F">Площадь пролива, [м2]</param>
        /// <returns>Диаметр пролива, [м]</returns>
        public static double d(double F)
        {
            return Math.Sqrt(4 * F / Math.PI);
        }

        /// <summary>
        /// Высота пламени, [м]
        /// </summary>
        /// <param name="d">Диаметр пролива, [м]</param>
        /// <param name="u">Скорость ветра, [м/с]</param>
        /// <returns>Высота пламени, [м]</returns>
        public static double L(double m_, double pa, double g, double d, double u)
        {
            // At u=1 and above, the exponent is 0.67 with an extra u^0.21 factor; below 1 it is
            // 0.61 with no wind term. The g parameter hides the class constant, so callers pass it
            // explicitly.
            if (u >= 1)
            {
                return 55.0 * d * Math.Pow(m_ / pa / Math.Sqrt(g * d), 0.67) * Math.Pow(u, 0.21);
            }
            else
            {
                return 42.0 * d * Math.Pow(m_ / pa / Math.Sqrt(g * d), 0.61);
            }
        }

        public static double u0(double w0, double m_, double g, double d, double pp)
        {
            return w0 / Math.Pow(m_ * g * d / pp, 1.0 / 3);
        }

        public static double teta(double u0)
        {
            if (u0 < 1)
            {
                // Acos(1) is 0, so u0 below 1 means zero angle.
                return Math.Acos(1);
            }
            else
            {
                // u0=4 gives Acos(0.5), about 1.047 rad.
                return Math.Acos(Math.Pow(u0, -0.5));
            }
        }

        public static double tay(double X, double d)
        {
            // Equals 1 when X is 0.5d and exceeds 1 for closer X.
            return Math.Exp(-0.0007 * (X - 0.5 * d));
        }

        public static double TimeExpositionPoolFire(double t0, double x, double u)
        {
            // t0=5, x=30, u=4 gives 12.5; u=0 gives infinity.
            return t0 + x / u;
        }

    }
}
