/*
 * Starting values at the dam for the gauge chain: depth H0 from Qc relative to Qb1, level Zr0 =
 * Zd0 + H0, zero front times, and Tx0 taken directly from Tc.
 */
using System;

namespace Cylevo.CS3.Engine.Flood.DamBreak.Calculators
{
    public static class WaterGauge0Calculator
    {
        public static double H0(double Hb1, double Qc, double Qb1, double K1)
        {
            // When Qc equals Qb1, H0 equals Hb1.
            return Hb1 * Math.Pow(Qc / Qb1, 1.0 / (K1 + 1.667));
        }

        public static double Hr0(double H0, double Hb0)
        {
            return H0 - Hb0;
        }

        public static double Tf0()
        {
            return 0.0;
        }

        public static double Tg0()
        {
            return 0.0;
        }

        public static double Tx0(double Tc)
        {
            return Tc;
        }

        public static double Zr0(double Zd0, double H0)
        {
            return Zd0 + H0;
        }

        public static double Cf0(double g, double H0, double K1)
        {
            return Math.Sqrt(g * H0 / (K1 + 1.0));
        }
    }
}
