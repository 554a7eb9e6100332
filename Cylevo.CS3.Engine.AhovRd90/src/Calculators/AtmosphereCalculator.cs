/*
 * Maps each of three AtmosphereType values to a fixed K5 and a fixed K8 coefficient, using two
 * lookup dictionaries that the static constructor fills once.
 */
namespace Cylevo.CS3.Engine.AhovRd90.Calculators
{
    using System.Collections.Generic;
    using Cylevo.CS3.Model.AhovRd90;

    public static class AtmosphereCalculator
    {
        /// <summary>
        /// _k5 and _k8 hold the same three keys; the static constructor builds them and later code
        /// only reads them.
        /// </summary>
        private static readonly Dictionary<AtmosphereType, double> _k5;

        private static readonly Dictionary<AtmosphereType, double> _k8;

        static AtmosphereCalculator()
        {
            _k5 = new Dictionary<AtmosphereType, double>
            {
                { AtmosphereType.Inversion, 1.0 },
                { AtmosphereType.Isothermy, 0.23 },
                { AtmosphereType.Disinsersion, 0.08 }
            };

            _k8 = new Dictionary<AtmosphereType, double>
            {
                { AtmosphereType.Inversion, 0.081 },
                { AtmosphereType.Isothermy, 0.133 },
                { AtmosphereType.Disinsersion, 0.235 }
            };
        }

        /// <summary>
        /// Reads the dictionary directly, so an AtmosphereType other than the three stored keys
        /// throws KeyNotFoundException; K8 behaves the same way.
        /// </summary>
        public static double K5(AtmosphereType atmosphereType)
        {
            return _k5[atmosphereType];
        }

        public static double K8(AtmosphereType atmosphereType)
        {
            return _k8[atmosphereType];
        }
    }
}
