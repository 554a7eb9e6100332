using Cylevo.CS3.Model.Common;
using System;

namespace Cylevo.CS3.Engine.Common
{
    /// <summary>
    /// Физические преобразования величин
    /// </summary>
    public static class PhysicsHelper
    {
        /// <summary>
        /// Абсолютный ноль, °C
        /// </summary>
        private const double AbsoluteZeroInCelsius = -273.15;

        /// <summary>
        /// Количество паскалей в одном миллиметре ртутного столба
        /// </summary>
        private const double PascalsPerMillimetreOfMercury = 133.322368421053;

        /// <summary>
        /// Удельная теплоемкость воздуха, Дж/(кг·К)
        /// </summary>
        private const double DefaultAirHeatCapacity = 1007.0;

        /// <summary>
        /// Перевод температуры из градусов Цельсия в кельвины
        /// </summary>
        /// <param name="temperatureInCelsius">Температура, °C</param>
        /// <returns>Температура, K</returns>
        public static double ToKelvin(double temperatureInCelsius)
        {
            // Subtracting -273.15 adds it, so 20 °C gives 293.15 K.
            var result = temperatureInCelsius - AbsoluteZeroInCelsius;
            // Below absolute zero is rejected. Exactly -273.15 °C gives 0 K and passes.
            if (result < 0.0)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(temperatureInCelsius),
                    string.Format("Температура физически не может быть ниже {0} °C", AbsoluteZeroInCelsius));
            }

            return result;
        }

        /// <summary>
        /// Перевод температуры из градусов Цельсия в кельвины
        /// </summary>
        /// <param name="temperatureInCelsius">Температура, °C</param>
        /// <returns>Температура, K, или null, если температура не задана</returns>
        public static double? ToKelvin(double? temperatureInCelsius)
        {
            if (temperatureInCelsius.HasValue)
            {
                return ToKelvin(temperatureInCelsius.Value);
            }

            return null;
        }

        /// <summary>
        /// Перевод температуры из кельвинов в градусы Цельсия
        /// </summary>
        /// <param name="temperatureInKelvin">Температура, K</param>
        /// <returns>Температура, °C</returns>
        public static double ToCelsius(double temperatureInKelvin)
        {
            // 0 K is allowed and gives -273.15 °C.
            if (temperatureInKelvin < 0.0)
            {
                throw new ArgumentOutOfRangeException(nameof(temperatureInKelvin), "Температура физически не может быть ниже 0 K");
            }

            return AbsoluteZeroInCelsius + temperatureInKelvin;
        }

        /// <summary>
        /// Перевод давления из миллиметров ртутного столба в паскали
        /// </summary>
        /// <param name="pressureInMillimetreOfMercury">Давление, мм рт. ст.</param>
        /// <returns>Давление, Па</returns>
        public static double ToPascal(double pressureInMillimetreOfMercury)
        {
            if (pressureInMillimetreOfMercury < 0.0)
            {
                throw new ArgumentOutOfRangeException(nameof(pressureInMillimetreOfMercury), "Давление не может быть отрицательным");
            }

            // For example, 760 mm Hg times 133.322368421053 gives about 101325 Pa.
            return pressureInMillimetreOfMercury * PascalsPerMillimetreOfMercury;
        }

        /// <summary>
        /// Атмосферное давление в паскалях
        /// </summary>
        /// <param name="weather">Погода</param>
        /// <returns>Давление, Па, или null, если давление не задано</returns>
        public static double? AirPressureInPascal(this Weather weather)
        {
            // Weather.AirPressure is treated as mm Hg; a negative value throws from ToPascal.
            if (weather.AirPressure.HasValue)
            {
                return ToPascal(weather.AirPressure.Value);
            }

            return null;
        }

        /// <summary>
        /// Удельная теплоемкость воздуха
        /// </summary>
        /// <param name="weather">Погода</param>
        /// <returns>Теплоемкость, Дж/(кг·К)</returns>
        public static double AirHeatCapacity(Weather weather)
        {
            // The weather argument is not read; a constant is returned.
            return DefaultAirHeatCapacity;
        }
    }
}
