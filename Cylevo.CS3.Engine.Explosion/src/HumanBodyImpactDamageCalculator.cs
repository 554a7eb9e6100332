namespace Cylevo.CS3.Engine.Explosion 
{
 using System;

 /// <summary>
 ///   Калькулятор для объекта "Импульс при воздействии на человека".
 /// </summary>
 public class HumanBodyImpactDamageCalculator : DamageCalculator
 {
  protected override double CalculateProbitFunction(double overpressure, double waveImpulse)
  {
   double p = overpressure;
   double i = waveImpulse;
   // Grows without bound as pressure or impulse approaches zero, and zero gives infinity. A larger
   // temp means a lower probit.
   double temp = 7380.0 / p + 1.3 * 1E9 / (p * i);
   return 5.0 - 2.44 * Math.Log(temp);
  }
 }
}
