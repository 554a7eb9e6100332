/*
 * Stateless formulas that the caller chains by hand, feeding one result into another: tд goes into
 * tmах and e, and Са, J, Q and e are multiplied in Сmах. Z and Сmах feed Dtз, and tmах with Dtз
 * gives tф and tх. Because nothing is shared, Dtз must be computed before tф or tх. The Section
 * averages reduce an array of sections to single values.
 */
using System;
using System.Linq;

namespace Cylevo.CS3.Source.WaterSourcePollution
{
    public static class WaterSourcePollutionCalculator
    {
        public static double tmах(double tд, double to)
        {
            // Division binds first, so half of to is added; e.g. tд=2, to=4 gives 4.
            return tд + to / 2;
        }

        public static double tд(double L, double V)
        {
            // e.g. L=36, V=5 gives 36/18 = 2.
            return L / (3.6 * V);
        }

        public static double V(double Q, double B, double H)
        {
            // Inverse of Q: zero B or H gives infinity or NaN rather than throwing.
            return Q / (B * H);
        }

        public static double Q(double V, double B, double H)
        {
            return V * B * H;
        }

        public static double Сmах(double Са, double J, double Q, double e)
        {
            return Са * J * Q * e;
        }

        public static double Са(double r)
        {
            return 1000 * r;
        }

        public static double J(double q, double j, double Q)
        {
            // e.g. q=1, j=1, Q=3 gives 0.25.
            return q / (j * Q + q);
        }

        public static double q(double W, double Y, double to)
        {
            return (W * Y) / (3600 * to);
        }

        public static double Q_2(double Z, double tmax, double to)
        {
            // Returns 1 unless both conditions hold; e.g. Z=4 gives 3.1415/5 ≈ 0.628.
            return (Z > 3 && tmax > to) ? (3.1415 / (1 + Z)) : 1;
        }

        public static double Z(double D, double tmax, double V, double to)
        {
            return (D * tmax) / (6 * V * to);
        }

        public static double e(double K, double tд)
        {
            // K=0 gives 1; K·tд=24 gives about 0.368.
            return Math.Exp(-K * tд / 24);
        }

        public static double Dtз(double to, double Z, double Свз, double Cmax)
        {
            // Zero when Свз equals Cmax.
            return to * (1 + Z) * (1 - Свз / Cmax);
        }

        public static double tф(double tmax, double Dtз)
        {
            // tф and tх sit symmetrically around tmax, Dtз apart.
            return tmax - Dtз / 2;
        }

        public static double tх(double tmax, double Dtз)
        {
            return tmax + Dtз / 2;
        }

        public static double V_(Section[] sections)
        {
            // Harmonic mean weighted by L; e.g. L=1 with V=1 and V=3 gives 1.5. An empty array
            // gives NaN.
            return sections.Sum(s => s.L) / sections.Sum(s => s.L / s.V);
        }

        public static double B_(Section[] sections)
        {
            // Arithmetic mean weighted by L, the same pattern as H_ and n_.
            return sections.Sum(s => s.B * s.L) / sections.Sum(s => s.L);
        }

        public static double H_(Section[] sections)
        {
            return sections.Sum(s => s.H * s.L) / sections.Sum(s => s.L);
        }

        public static double n_(Section[] sections)
        {
            return sections.Sum(s => s.n * s.L) / sections.Sum(s => s.L);
        }
    }
}
