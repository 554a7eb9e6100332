namespace Cylevo.CS3.Engine.Explosion 
{
 using System;

 /// <summary>
 ///   Калькулятор для объекта "Тяжёлые контузии".
 /// </summary>
 public class HumanContusionDamageCalculator : DamageCalculator
 {
  /// <summary>
  ///   Атмосферное давление
  /// </summary>
  private const double ATMOSPHERE_PRESSURE = 101325;

  /// <summary>
  ///   Масса человека
  /// </summary>
  private const double HUMAN_MASS = 70;

  protected override double CalculateProbitFunction(double overpressure, double waveImpulse)
  {
   double p = ATMOSPHERE_PRESSURE;
   double m = HUMAN_MASS;
   // Impulse is scaled by body mass and atmospheric pressure, and overpressure is taken relative
   // to atmospheric pressure.
   double t1 = waveImpulse / (Math.Pow(m, 1.0 / 3.0) * Math.Pow(p, 0.5));
   double t2 = 1.0 + overpressure / p;
   double temp = 4.2 / t2 + 1.3 / t1;
   return 5 - 5.74 * Math.Log(temp);
  }
 }
}
