#region

using System;

#endregion

namespace Cylevo.CS3.Engine.Explosion
{
    /// <summary>
    /// Калькулятор для расчета вероятности разрушения здания 
    /// </summary>
    public class BuildingDestuctionProbabilityCalculator : DamageCalculator
    {
        #region Overrides of DamageCalculator

        /// <summary>
        /// Рассчитывает значения вероятности разрушения здания
        /// </summary>
        /// <param name="overpressure">Избыточное давление</param>
        /// <param name="waveImpulse">Импульс</param>
        /// <returns></returns>
        protected override double CalculateProbitFunction(double overpressure, double waveImpulse)
        {
            // Пробит-функция для определения вероятности поражений
            var d = Math.Pow(40000/overpressure, 7.4) + Math.Pow(460/waveImpulse, 11.3);
            // Larger overpressure or impulse makes d smaller, which raises the probit. With zero
            // overpressure or impulse the divisions give infinity, so the probit becomes negative
            // infinity.
            return 5.0 - 0.22*Math.Log(d);
        }

        #endregion
    }
}
