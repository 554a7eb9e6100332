/*
 * Applies the same recurrences as WaterGauge1Calculator at later gauges, adding travel time over
 * Li to each value from gauge i−1. Unlike Tf1, Tfi uses only Cfi, which is computed from the base
 * depth Hbi. Bi, Vri and Vi give width, velocity and a speed at the computed depth Hi.
 */
namespace Cylevo.CS3.Engine.Flood.DamBreak.Calculators
{
    using System;

    public static class WaterGaugeICalculator
    {
        public static double Cfi(double g, double Hbi, double Ki)
        {
            return Math.Sqrt(g * Hbi / (Ki + 1.0));
        }

        public static double Tfi(double Tfi_1, double Li, double Cfi)
        {
            return Tfi_1 + Li / 3600.0 / Cfi;
        }

        public static double Txi(double Txi_1, double Li, double Vbi)
        {
            return Txi_1 + Li / 3600.0 / Vbi;
        }

        public static double Qri(double Wc, double Txi, double Tfi, double Qbi)
        {
            // Ti returns this same Txi−Tfi difference, which must be nonzero here.
            return 2 * Wc * 1000 / 3.6 / (Txi - Tfi) + Qbi;
        }

        public static double Hi(double Hbi, double Nnim, double Qri, double Qbi, double Ki)
        {
            // With Nnim=1 and Qri equal to Qbi, Hi equals Hbi.
            return Hbi * Math.Pow(Nnim * Qri / Qbi, 1.0 / (Ki + 1.667));
        }

        public static double Cri(double Vbi, double Nni, double Npi, double Hi, double Hbi)
        {
            return Vbi / Npi / Nni * Math.Pow(Hi / Hbi, 0.667);
        }

        public static double Tgi(double Tgi_1, double Li, double Cri)
        {
            return Tgi_1 + Li / 3600.0 / Cri;
        }

        public static double Hri(double Hi, double Hbi)
        {
            return Hi - Hbi;
        }

        public static double Zri(double Zdi, double Hi)
        {
            return Zdi + Hi;
        }

        public static double Bi(double Ai, double Hi, double Ki)
        {
            // Inverts Ai, so at Hi=Hmi this returns Bmi.
            return Ai * Math.Pow(Hi, Ki);
        }

        public static double Vri(double Vbi, double Hi, double Hbi)
        {
            return Vbi * Math.Pow(Hi / Hbi, 0.667);
        }

        public static double Vi(double g, double Hi, double Ki)
        {
            // Differs from Cfi and Cf1 by halving g·Hi.
            return Math.Sqrt(g * Hi / 2 / (Ki + 1.0));
        }

        public static double Ti(double Txi, double Tfi)
        {
            return Txi - Tfi;
        }
    }
}
