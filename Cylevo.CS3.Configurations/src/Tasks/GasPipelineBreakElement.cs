using System.Configuration;

namespace Cylevo.CS3.Configurations.Tasks
{
    /// <summary>
    /// Gas pipeline break settings. Units are in the summaries: pressure in Pa, times in s,
    /// distances in m.
    /// </summary>
    public class GasPipelineBreakElement : ConfigurationElement
    {
        /// <summary>
        /// Атмосферное давление (Па)
        /// </summary>
        [ConfigurationProperty("aAtmospherePressure", IsRequired = false, DefaultValue = 100000.0)]
        public double AtmospherePressure
        {
            get
            {
                return (double)this["aAtmospherePressure"];
            }
        }

        /// <summary>
        /// Средняя температура газа (C)
        /// </summary>
        [ConfigurationProperty("averageGasTemperature", IsRequired = false, DefaultValue = 10.0)]
        public double AverageGasTemperature
        {
            get
            {
                return (double)this["averageGasTemperature"];
            }
        }

        /// <summary>
        /// Шаг расчета фронта ударной волны взрыва ТВС (м)
        /// </summary>
        [ConfigurationProperty("blastWaveCalculationStep", IsRequired = false, DefaultValue = 10.0)]
        public double BlastWaveCalculationStep
        {
            get
            {
                return (double)this["blastWaveCalculationStep"];
            }
        }

        /// <summary>
        /// Время остановки работы компрессионной станции (с)
        /// </summary>
        [ConfigurationProperty("compressorStopTime", IsRequired = false, DefaultValue = 361.2)]
        public double CompressorStopTime
        {
            get
            {
                return (double)this["compressorStopTime"];
            }
        }

        /// <summary>
        /// Время перемещения (эвакуации) в ближайшее здание (с)
        /// </summary>
        [ConfigurationProperty("escapeToNearestBuildingTime", IsRequired = false, DefaultValue = 20.0)]
        public double EscapeToNearestBuildingTime
        {
            get
            {
                return (double)this["escapeToNearestBuildingTime"];
            }
        }

        /// <summary>
        /// Максимальный радиус вычисления плотности теплового потока огненного шара (м)
        /// </summary>
        [ConfigurationProperty("flameHeatFlowCalculationRadius", IsRequired = false, DefaultValue = 2000.0)]
        public double FlameHeatFlowCalculationRadius
        {
            get
            {
                return (double)this["flameHeatFlowCalculationRadius"];
            }
        }

        /// <summary>
        /// Шаг расчета плотности теплового потока огненного шара при ТВС (м)
        /// </summary>
        [ConfigurationProperty("flameHeatFlowCalculationStep", IsRequired = false, DefaultValue = 20.0)]
        public double FlameHeatFlowCalculationStep
        {
            get
            {
                return (double)this["flameHeatFlowCalculationStep"];
            }
        }

        /// <summary>
        /// Шаг по времени подсчета выхода газа (с)
        /// </summary>
        [ConfigurationProperty("gasEjectionCalculationTimeStep", IsRequired = false, DefaultValue = 1.0)]
        public double GasEjectionCalculationTimeStep
        {
            get
            {
                return (double)this["gasEjectionCalculationTimeStep"];
            }
        }

        /// <summary>
        /// Тип провайдера свойств газов
        /// </summary>
        [ConfigurationProperty("gasProviderType", IsRequired = false,
        DefaultValue = "Cylevo.CS3.Provider.GasPipelineBreak.Xml.XmlGasProvider, Cylevo.CS3.Provider.GasPipelineBreak.Xml")]
        public string GasProviderType
        {
            get
            {
                return (string)this["gasProviderType"];
            }
        }

        /// <summary>
        /// Тип грунта
        /// </summary>
        [ConfigurationProperty("groundType", IsRequired = false, DefaultValue = 2)]
        public int GroundType
        {
            get
            {
                return (int)this["groundType"];
            }
        }

        /// <summary>
        /// Лямбда
        /// </summary>
        [ConfigurationProperty("lambda", IsRequired = false, DefaultValue = 0.00869)]
        public double Lambda
        {
            get
            {
                return (double)this["lambda"];
            }
        }

        /// <summary>
        /// Время отключения линейного крана после разрыва сигнализатором (с)
        /// </summary>
        [ConfigurationProperty("linearValveCutOffTime", IsRequired = false, DefaultValue = 361.2)]
        public double LinearValveCutOffTime
        {
            get
            {
                return (double)this["linearValveCutOffTime"];
            }
        }

        /// <summary>
        /// Максимальное время выдержки под огнем (с)
        /// </summary>
        [ConfigurationProperty("maxHeatDamageTime", IsRequired = false, DefaultValue = 300.0)]
        public double MaxHeatDamageTime
        {
            get
            {
                return (double)this["maxHeatDamageTime"];
            }
        }

        /// <summary>
        /// Максимальный период анализа (с)
        /// </summary>
        [ConfigurationProperty("maxTime", IsRequired = false, DefaultValue = 600.0)]
        public double MaxTime
        {
            get
            {
                return (double)this["maxTime"];
            }
        }

        /// <summary>
        /// Минимальное опасное избыточного давление (Па)
        /// </summary>
        [ConfigurationProperty("minDangerousExcessPressure", IsRequired = false, DefaultValue = 5000.0)]
        public double MinDangerousExcessPressure
        {
            get
            {
                return (double)this["minDangerousExcessPressure"];
            }
        }

        /// <summary>
        /// Минимальный тепловой урон
        /// </summary>
        [ConfigurationProperty("minHeatDamage", IsRequired = false, DefaultValue = 0.3)]
        public double MinHeatDamage
        {
            get
            {
                return (double)this["minHeatDamage"];
            }
        }

        /// <summary>
        /// Скорости передвижения людей (тип одежды)
        /// </summary>
        [ConfigurationProperty("peopleClothesType", IsRequired = false, DefaultValue = 2)]
        public int PeopleClothesType
        {
            get
            {
                return (int)this["peopleClothesType"];
            }
        }

        /// <summary>
        /// Сценарий вывода людей из зоны опасного теплового воздействия
        /// </summary>
        [ConfigurationProperty("peopleEvacuationScenario", IsRequired = false, DefaultValue = 8)]
        public int PeopleEvacuationScenario
        {
            get
            {
                return (int)this["peopleEvacuationScenario"];
            }
        }

        /// <summary>
        /// Средняя относительная влажность (%)
        /// </summary>
        [ConfigurationProperty("relativeHumidity", IsRequired = false, DefaultValue = 60.0)]
        public double RelativeHumidity
        {
            get
            {
                return (double)this["relativeHumidity"];
            }
        }

        /// <summary>
        /// Базовая скорость передвижения людей (м/с)
        /// </summary>
        [ConfigurationProperty("runSpeed", IsRequired = false, DefaultValue = 5.0)]
        public double RunSpeed
        {
            get
            {
                return (double)this["runSpeed"];
            }
        }
    }
}
