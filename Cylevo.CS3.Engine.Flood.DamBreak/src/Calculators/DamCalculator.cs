/*
 * Computes depth Hc, speed Vc and discharge Qc at the dam section from the power-law shape (Ap,
 * Kp) over depth Hbp−P. It then computes a duration Tc from Wbp or Wc, Nb and Qc. Tc seeds Tx0 in
 * WaterGauge0Calculator.
 */
namespace Cylevo.CS3.Engine.Flood.DamBreak.Calculators
{
    using System;

    public static class DamCalculator
    {
        public static double Hc(double Hbp, double P, double Kp)
        {
            // With Kp=0 the factor is (2/3)², so Hbp−P = 9 gives 4.
            return (Hbp - P) * Math.Pow((2 * Kp + 2) / (2 * Kp + 3), 2);
        }

        public static double Vc(double g, double Hc, double Kp)
        {
            return Math.Sqrt(g * Hc / (Kp + 1));
        }

        public static double Qc(double Ap, double Kp, double Vc, double Hc)
        {
            // The power-law area Ap·Hc^(Kp+1)/(Kp+1) multiplied by Vc.
            return Ap / (Kp + 1.0) * Vc * Math.Pow(Hc, Kp + 1.0);
        }

        public static double Kc(double Nb, double K0)
        {
            return Nb - K0 - 1.5;
        }

        public static double Tc(double Kc, double P, double Wbp, double Nb, double Qc, double Hbp, double Wc, double Hbq)
        {
            // An exact zero test picks the formula that avoids dividing by Kc, so values near zero
            // still take the other branch. There, as in Wc, the larger of P and Hbq sets the lower
            // level.
            if (Kc == 0)
            {
                return Wc * 1000.0 / 3.6 / Qc * 4.324 / Math.Pow(Nb, 0.667);
            }
            else
            {
                if (P > Hbq)
                {
                    return Wbp * Nb * 1000.0 / 3.6 / Qc / Kc * (1 - Math.Pow(P / Hbp, Kc));
                }
                else
                {
                    return Wbp * Nb * 1000.0 / 3.6 / Qc / Kc * (1 - Math.Pow(Hbq / Hbp, Kc));
                }
            }
        }
    }
}
