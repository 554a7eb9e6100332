/*
 * Static formulas for a dam-break estimate: levels, a power-law section fit (exponent and
 * coefficient), base-flow values scaled by depth, and volumes and percentages. Each method is a
 * pure function of its arguments. Callers chain them, feeding results such as Ki, Hbi, Nb, Wbp or
 * Wc into later calls and into the dam and gauge calculators.
 */
using System;

namespace Cylevo.CS3.Engine.Flood.DamBreak.Calculators
{
    public static class DamBreakCalculator
    {
        /// <summary>
        /// Standard gravity in m/s², the value expected for the g parameter of the speed formulas.
        /// </summary>
        public const double g = 9.80665;

        public static double Zd0(double Zv, double Hv)
        {
            return Zv - Hv;
        }

        public static double Zdi(double Zmi, double Hmi)
        {
            return Zmi - Hmi;
        }

        public static double Ki(double B1i, double Bmi, double Z1i, double Zdi, double Hmi)
        {
            // The exponent is the log of the width ratio over the log of the level ratio. For
            // example, B1i=40, Bmi=20 and (Z1i−Zdi)/Hmi=4 give ln2/ln4 = 0.5. A level ratio of 1
            // makes the denominator zero, which yields infinity or NaN rather than an exception.
            return Math.Log(B1i / Bmi) / Math.Log((Z1i - Zdi) / Hmi);
        }

        public static double Ai(double Bmi, double Hmi, double Ki)
        {
            // Chosen so that Bmi = Ai·Hmi^Ki. With Bmi=20, Hmi=4 and Ki=0.5 it is 20/2 = 10.
            return Bmi / Math.Pow(Hmi, Ki);
        }

        public static double Hbi(double Hmi, double Hg)
        {
            return Hmi + Hg;
        }

        public static double Bbi(double Bmi, double Hbi, double Hmi)
        {
            // Width scales linearly with the depth ratio, while Vbi scales velocity by its 0.667
            // power.
            return Bmi * Hbi / Hmi;
        }

        public static double Vbi(double Vmi, double Hbi, double Hmi)
        {
            return Vmi * Math.Pow(Hbi / Hmi, 0.667);
        }

        public static double Qbi(double Hbi, double Bbi, double Vbi, double Ki)
        {
            // Ki = −1 makes the divisor zero.
            return Hbi * Bbi * Vbi / (Ki + 1.0) / 1.55;
        }

        public static double Nb(double Hb, double Sb, double Wb)
        {
            return Hb * Sb / Wb;
        }

        public static double En(double Hbp, double Hb, double Nb)
        {
            // The result is a percentage: Hbp=5, Hb=10 and Nb=2 give 0.25·100 = 25.
            return Math.Pow(Hbp / Hb, Nb) * 100.0;
        }

        public static double P(double Hn, double Hp)
        {
            return Hn - Hp;
        }

        public static double Wbp(double Wb, double Eb)
        {
            // Eb is read as a percentage, so Wb=200 and Eb=25 give 50.
            return Wb * Eb / 100.0;
        }

        public static double Wc(double Wbp, double Hbp, double P, double Nb, double Hbi)
        {
            // The larger of P and Hbi sets the lower level, and ties give the same result in
            // either branch. For example, Wbp=100, Hbp=10, Nb=2, P=5 and Hbi=3 give 100·(1−0.25) =
            // 75.
            if (P > Hbi)
            {
                return Wbp * (1 - Math.Pow(P / Hbp, Nb));
            }
            else
            {
                return Wbp * (1 - Math.Pow(Hbi / Hbp, Nb));
            }
        }

        public static double K0(double Bb, double Bmi, double Hb, double Hm1)
        {
            // Uses the same log-ratio form as Ki, fitted between width Bb at Hb and Bmi at Hm1.
            return Math.Log(Bb / Bmi) / Math.Log(Hb / Hm1);
        }

        public static double A0(double Bb, double Hb, double K0)
        {
            return Bb / Math.Pow(Hb, K0);
        }

        public static double Ap(double Bp, double Hp, double Kp)
        {
            return Bp / Math.Pow(Hp, Kp);
        }

        public static double Ep(double A0, double Ap, double K0, double Hbp, double P, double Kp)
        {
            // Integrating A·h^K from 0 to H gives A·H^(K+1)/(K+1), so this is the Ap-section area
            // over depth Hbp−P divided by the A0-section area over Hbp, as a percentage.
            return Ap * (K0 + 1) * Math.Pow(Hbp - P, Kp + 1) / A0 / (Kp + 1) / Math.Pow(Hbp, K0 + 1) * 100.0;
        }
    }
}
