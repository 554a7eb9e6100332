/*
 * Computes the building probit as 5 − 0.26·ln of the powered ratios 17500/overpressure and
 * 290/impulse, added together.
 */
namespace Cylevo.CS3.Engine.Explosion
{
 using System;

 /// <summary>
 /// Калькулятор для объекта "Средние зданий".
 /// </summary>
 public class MediumBuildingDamageCalculator : DamageCalculator
 {
  protected override double CalculateProbitFunction(double overpressure, double waveImpulse)
  {
   double temp = Math.Pow(17500.0 / overpressure, 8.4) + Math.Pow(290.0 / waveImpulse, 9.3);
   return 5 - 0.26 * Math.Log(temp);
  }
 }
}
