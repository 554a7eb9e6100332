/*
 * Builds a probit from overpressure and wave impulse with a fixed pressure of 101325 and a body
 * mass of 70, then hands it to ProbitFunction.
 */
namespace Cylevo.CS3.Engine.Explosion 
{
 using System;
 using System.Collections.Generic;
 using System.Linq;

 /// <summary>
 ///   Калькулятор поражения людей.
 /// </summary>
 [Obsolete]
 public static class HumanDamageProbabilityCalculator
 {
  public static double Calculate(double overpressure, double waveImpulse)
  {
   double po = 101325;
   double mo = 70.0;

   double t3 = waveImpulse / (Math.Pow(mo, 1.0 / 3.0) * Math.Pow(po, 0.5));
   double t4 = 1.0 + overpressure / po;
   double temp = 4.2 / t4 + 1.3 / t3;
   return ProbitFunction.Function(5 - 5.74 * Math.Log(temp));
  }

  public static void Calculate(IEnumerable<WaveValue> wave)
  {
   // Empty values are skipped; every other value has its ExtendedValue overwritten in place.
   foreach (var waveValue in wave.Where(value => !value.IsEmpty))
   {
    waveValue.ExtendedValue = Calculate(waveValue.Overpressure, waveValue.WaveImpulse);
   }
  }
 }
}
