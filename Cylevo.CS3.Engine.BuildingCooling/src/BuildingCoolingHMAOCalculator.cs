/*
 * Estimates cooling time from a computed inner wall surface temperature and the density and heat
 * capacity of the wall material. It returns zero when outside air is not colder than inside, or
 * when the minimum temperature exceeds the wall surface temperature. A missing MinTemperature is
 * filled from settings onto the building itself. An unparsable or undefined material string falls
 * back to Material.Base.
 */
using System;

using Cylevo.CS3.Model.BuildingCooling;
using Cylevo.CS3.Configurations;
using System.Diagnostics;

namespace Cylevo.CS3.Engine.BuildingCooling
{
    public class BuildingCoolingHMAOCalculator
    {
        private const double R_Inner = 0.115;
        private const double R_Full = 2;
        private const double R_Total = 1.85;
        private const double L = 0.81;
        public TimeSpan Calculate(FreezeHouse building, double temperature)
        {
            double innerTemperature = CommonSettings.Instance.TaskSettings.BuildingCoolingTask.GetBuildingTemperature(building.BuildingType);
            
            // This early return also keeps the divisor (innerTemperature - temperature) in the
            // final formula above zero.
            if(temperature >= innerTemperature)
            {
                Trace.TraceWarning(string.Format("Температура окружающего воздуха {0}, больше или равна температуре в здании {1} °C", temperature, innerTemperature));
                return TimeSpan.Zero;
            }

            // The wall surface sits about 0.112 of the inside-outside difference below the inner
            // temperature: inner 20 and outside -30 give 20 - 0.112 * 50 ≈ 14.41.
            double temperatureInnerWall = CalculateTemperatureInnerWall(innerTemperature, temperature);
            
            if (!building.MinTemperature.HasValue)
            {
                Trace.WriteLine("Для здания с идентификатором " + building.Id + " не задана, до которой допустимо остывание здания. Значение будет взято из настроек.");
                building.MinTemperature = CommonSettings.Instance.TaskSettings.BuildingCoolingTask.GetBuildingCoolingTemperature(building.BuildingType);
            }

            // An equal value passes and makes the final numerator zero, so the result is zero.
            if (building.MinTemperature.Value > temperatureInnerWall)
            {
                Trace.TraceError(string.Format("Минимальная допустимая температура {0} °C выше температуры внутренней поверхности стены {1} °C", building.MinTemperature.Value, temperatureInnerWall));
                return TimeSpan.Zero;
            }
            
            Material material = Cylevo.CS3.Model.BuildingCooling.Material.Base;
            try
            {
                // Enum.Parse throws on null, empty or unknown names, which the catch handles, but
                // it also accepts numeric strings that map to no member, which IsDefined catches.
                material = (Material)Enum.Parse(typeof(Material), building.Material);
                if(!Enum.IsDefined(typeof(Material), material))
                {
                    Trace.TraceError(string.Format("{0} не является базовым значением перечисления Material. ", material) + 
                        "Проверьте настройки задачи в конфигурационном файле.");
                    Trace.TraceInformation("Расчет будет произведен по наихудшему варианту.");
                    material = Material.Base;
                }
            }
            catch
            {
                Trace.TraceError("Не удалось конвертировать материал стен. Проверьте настройки задачи в конфигурационном файле.");
                Trace.TraceInformation("Расчет будет произведен по наихудшему варианту.");
                material = Material.Base;
            }

    
            double density = Get_Density(material);
            double heatCapacity = GetHeatCapacity(material);
            
            // For inner 20, outside -30, wall 14.41, minimum 10 and the default material: (4.41 /
            // 50)² ≈ 0.00778, times 0.64, 0.81, 1700, 520 and 1.85² gives about 12200 seconds,
            // roughly 3.4 hours.
            return TimeSpan.FromSeconds(0.64 * Math.Pow((temperatureInnerWall - building.MinTemperature.Value) / (innerTemperature - temperature), 2) * L * heatCapacity * density * Math.Pow(R_Total, 2));

        }

        private double CalculateTemperatureInnerWall(double innerTemperature, double temperature)
        {
            return innerTemperature - 0.75 * Math.Pow(0.0575, 2.0 / 3) * (innerTemperature - temperature);
        }

        /// <summary>
        /// Material.Base and every member other than Brick and Reinforced_concrete fall to the
        /// default case.
        /// </summary>
        private double Get_Density(Material material)
        {
            switch (material)
            {
                case Material.Brick:
                    return 1800;
                case Material.Reinforced_concrete:
                    return 2300;
                default:
                    return 520;
            }
        }

        

        private double GetHeatCapacity(Material material)
        {
            switch(material)
            {
                case Material.Brick:
                    return 880;
                case Material.Reinforced_concrete:
                    return 840;
                default:
                    return 1700;
            }
        }
    }
}
