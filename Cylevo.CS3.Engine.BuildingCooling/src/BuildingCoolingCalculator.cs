/*
 * Estimates how long a FreezeHouse can go before its interior cools from the settings' inner
 * temperature for its BuildingType to its minimum allowed temperature, at the given outside
 * temperature. Missing AccumulationCoefficient and MinTemperature values are taken from settings
 * and written back onto the building, so the caller's object changes and later calls skip this
 * defaulting. A TemperatureLossTable gives the hourly loss rate, and the temperature gap divided
 * by that rate is the result in hours.
 */
using System;
using Cylevo.CS3.Model.BuildingCooling;
using System.Diagnostics;
using Cylevo.CS3.Configurations;

namespace Cylevo.CS3.Engine.BuildingCooling
{
    public class BuildingCoolingCalculator
    {
        public TimeSpan Calculate(FreezeHouse building, double temperature)
        {
            if (!building.AccumulationCoefficient.HasValue)
            {
                Trace.WriteLine("Для здания с идентификатором " + building.Id + " не задан коэффициент аккумуляции." +
                    string.Format(" Значение будет взято из настроек: {0}", Cylevo.CS3.Configurations.CommonSettings.Instance.TaskSettings.BuildingCoolingTask.AccumulationCoefficient));
                building.AccumulationCoefficient = CommonSettings.Instance.TaskSettings.BuildingCoolingTask.AccumulationCoefficient;
            }
            double innerTemperature = CommonSettings.Instance.TaskSettings.BuildingCoolingTask.GetBuildingTemperature(building.BuildingType);
            
            if (!building.MinTemperature.HasValue)
            {
                Trace.WriteLine("Для здания с идентификатором " + building.Id + " не задана, до которой допустимо остывание здания. Значение будет взято из настроек.");
                building.MinTemperature = CommonSettings.Instance.TaskSettings.BuildingCoolingTask.GetBuildingCoolingTemperature(building.BuildingType);                
                // A configured default above the inner temperature also throws, with a hint to
                // check the configuration file; an equal value is allowed and gives a zero
                // duration.
                if (building.MinTemperature.Value > innerTemperature)
                {
                    throw new Exception(string.Format("Температура, до которой допустимо остывание здания, не может быть больше {0} °C.", innerTemperature) + 
                        "Проверьте настройки в конфигурационном файле.");
                }
            }
            else if (building.MinTemperature.Value > innerTemperature)
            {
                throw new Exception(string.Format("Температура, до которой допустимо остывание здания, не может быть больше {0} °C", innerTemperature));
            }
            TemperatureLossTable table = new TemperatureLossTable();
            double temperatureLossRate = table.GetTemperatureLossRate(building.AccumulationCoefficient.Value, temperature);
            // For example, inner 18, minimum 8 and a rate of 2 give (18 - 8) / 2 = 5 hours.
            return TimeSpan.FromHours((innerTemperature - building.MinTemperature.Value) / temperatureLossRate);
        }
    }
}
