/*
 * Carries results over the first reach to gauge 1. Each time is the previous time plus travel time
 * over L1. Qr1 spreads Wc over the span Tx1−Tf1 on top of Qb1, and H1 is then derived from Qr1.
 */
using System;

namespace Cylevo.CS3.Engine.Flood.DamBreak.Calculators
{
    public static class WaterGauge1Calculator
    {
        public static double Cf1(double g, double H1, double K1)
        {
            return Math.Sqrt(g * H1 / (K1 + 1.0));
        }

        public static double Tf1(double Tf0, double L1, double Cf1, double Cf0)
        {
            // Travel time uses the mean of Cf0 and Cf1, since 2·L1/(Cf0+Cf1) = L1/mean. Dividing
            // by 3600 gives hours when L1 is in metres and speeds are in m/s.
            return Tf0 + 2 * L1 / 3600.0 / (Cf0 + Cf1);
        }

        public static double Tx1(double Tx0, double L1, double Vb1)
        {
            return Tx0 + L1 / 3600.0 / Vb1;
        }

        public static double Qr1(double Wc, double Tx1, double Tf1, double Qb1)
        {
            // When Tx1 equals Tf1 the divisor is zero.
            return 2 * Wc * 1000 / 3.6 / (Tx1 - Tf1) + Qb1;
        }

        public static double H1(double Hb1, double Nn1, double Qr1, double Qb1, double K1)
        {
            return Hb1 * Math.Pow(Nn1 * Qr1 / Qb1, 1.0 / (K1 + 1.667));
        }

        public static double Cr1(double Vb1, double Nn1, double Np1, double H1, double Hb1)
        {
            // Gives the same value as Cri, which divides by the two roughness-named factors in the
            // other order.
            return Vb1 / Nn1 / Np1 * Math.Pow(H1 / Hb1, 0.667);
        }

        public static double Tg1(double Tr0, double L1, double Cr1)
        {
            return Tr0 + L1 / 3600.0 / Cr1;
        }

        public static double Hr1(double H1, double Hb1)
        {
            return H1 - Hb1;
        }

        public static double Zr1(double Zdi, double Hi)
        {
            return Zdi + Hi;
        }
    }
}
