namespace Cylevo.CS3.Engine.Common
{
    /// <summary>
    /// Shared constants in SI units; temperatures are in degrees Celsius, so add
    /// -AbsoluteZeroTemperature to get kelvin, for example 20 °C gives 293.15 K.
    /// </summary>
    public static class PhysicalConstants
    {   
        /// <summary>
        /// Универсальная газовая постоянная Дж/(моль∙°C).
        /// </summary>
        public const double UniversalGasConstant = 8.3144;

        /// <summary>
        /// Ускорение свободного падения м/с2.
        /// </summary>
        public const double GravityAcceleration = 9.81;
        
        /// <summary>
        /// Плотность воздуха при нормальных условиях кг/м3
        /// </summary>
        public const double DefaultAirDensity = 1.2754;

        /// <summary>
        /// Давление воздуха Па 
        /// </summary>
        public const double DefaultAirPressure = 101_325;

        /// <summary>
        /// Абсолютный ноль °C 
        /// </summary>
        public const double AbsoluteZeroTemperature = -273.15;

        /// <summary>
        /// Молярная масса воздуха, кг/моль.
        /// </summary>
        public const double AirMolarMass = .02897;
    }
}
