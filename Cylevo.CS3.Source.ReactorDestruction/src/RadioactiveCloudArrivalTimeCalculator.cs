using System;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.ReactorDestruction;
using Cylevo.CS3.Source.ReactorDestruction.Utils;

namespace Cylevo.CS3.Source.ReactorDestruction
{
    /// <summary>
    /// Время подхода радиоактивного облака к точке на оси следа: расстояние, делённое на среднюю
    /// скорость переноса облака.
    /// </summary>
    public class RadioactiveCloudArrivalTimeCalculator
    {
        public static readonly RadioactiveCloudArrivalTimeCalculator Instance = new RadioactiveCloudArrivalTimeCalculator();

        /// <summary>
        /// Время подхода облака (ч) к точке, удалённой на <paramref name="x"/> км по оси следа
        /// </summary>
        public double CalculateRadioactiveCloudArrivalTime(ReactorDestructionInputData inputData, double x)
        {
            if (x <= 0)
            {
                return 0;
            }
            double speed = _GetTransferSpeed(inputData.Weather.AtmosphereState.Value, inputData.Weather.Wind.Speed.Value);
            return x / speed;
        }

        /// <summary>
        /// Средняя скорость переноса облака (км/ч) на 1 м/с скорости ветра: инверсия 5, изотермия 6,
        /// конвекция 7; ветер слабее 1 м/с считается равным 1 м/с.
        /// </summary>
        private double _GetTransferSpeed(AtmosphereState atmosphereState, double windSpeed)
        {
            double factor;
            if (atmosphereState == AtmosphereState.Inversion)
            {
                factor = 5;
            }
            else if (atmosphereState == AtmosphereState.Isothermy)
            {
                factor = 6;
            }
            else if (atmosphereState == AtmosphereState.Convection)
            {
                factor = 7;
            }
            else
            {
                throw new InvalidCaseException();
            }
            return factor * Math.Max(windSpeed, 1);
        }
    }
}
