using System;

namespace Cylevo.CS3.Engine.Explosion 
{
 /// <summary>
 ///   Калькулятор для объекта "Барабанные перепонки человека".
 /// </summary>
 public class HumanTympanumDamageCalculator: DamageCalculator
 {
  protected override double CalculateProbitFunction(double overpressure, double waveImpulse)
  {
   // Depends only on overpressure; the impulse is ignored. Log of zero overpressure gives negative
   // infinity.
   return -12.6 + 1.524 * Math.Log(overpressure);
  }
 }
}
