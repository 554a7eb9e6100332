#region

using System.Collections.Generic;
using System.Linq;

#endregion

namespace Cylevo.CS3.Engine.Explosion
{
    /// <summary>
    /// Абстрактный класс, отвечающий за расчет вероятностей поражения
    /// </summary>
    public abstract class DamageCalculator
    {
        /// <summary>
        /// The constructor is protected because only subclasses that define the probit formula
        /// create instances.
        /// </summary>
        protected DamageCalculator()
        {
        }

        #region Public methods

        /// <summary>
        /// Вычисляет функцию (избыточное давление, импульса)
        /// </summary>
        /// <param name="overpressure">Избыточное давление</param>
        /// <param name="waveImpulse">Импульс</param>
        /// <returns></returns>
        public virtual double Calculate(double overpressure, double waveImpulse)
        {
            // The probit value is turned into a probability by ProbitFunction. Subclasses only
            // supply the probit formula.
            return ProbitFunction.Function(CalculateProbitFunction(overpressure, waveImpulse));
        }

        /// <summary>
        /// Рассчитывает вероятность поражения
        /// </summary>
        /// <param name="wave">Значения волны</param>
        public void Calculate(IEnumerable<WaveValue> wave)
        {
            // Empty wave values are skipped and keep their existing ExtendedValue.
            foreach (WaveValue value in wave.Where(value => !value.IsEmpty))
            {
                value.ExtendedValue = Calculate(value.Overpressure, value.WaveImpulse);
            }
        }

        #endregion

        #region Abstract methods

        /// <summary>
        /// Рассчитыввает значение, через которое будет вычислена вероятность поражения
        /// </summary>
        /// <param name="overpressure">Избыточное давление</param>
        /// <param name="waveImpulse">Импульс</param>
        /// <returns></returns>
        protected abstract double CalculateProbitFunction(double overpressure, double waveImpulse);

        #endregion
    }
}
