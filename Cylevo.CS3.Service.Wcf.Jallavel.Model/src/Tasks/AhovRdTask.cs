/*
 * Input for a chemical spill calculation. It holds the chemical storage, the prediction time, the
 * neutralization timings, the vehicle data and a slot for results. It also overrides the base
 * weather check with one that needs enough data to fix the vertical stability of the atmosphere.
 * The constructor sets the title and a prediction time four hours after the base DateTime, which
 * the Task constructor has already set to the current local time.
 */
using System;
using System.Diagnostics;
using Cylevo.CS3.Model.AhovRd90;
using Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results;


namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks
{

    [System.Runtime.Serialization.DataContractAttribute]
    public class AhovRdTask : Task
    {
        public AhovRdTask()
        {
            // The base constructor runs first, so DateTime is already set: a task created at 10:00
            // predicts for 14:00. A deserialized task skips this and takes the value from the
            // required member.
            PredictionDateTime = DateTime.AddHours(4);
            Title = "Разлив АХОВ";
        }

        /// <summary>
        /// A null Weather returns false. A set AtmosphereState returns true whatever else is
        /// missing. Otherwise both Cloudiness and SnowCover must be present, so a cloudiness of 5
        /// with no snow cover returns false. Each rejection is written to the trace.
        /// </summary>
        public override bool CheckWeather()
        {
            bool result = false;

            if (Weather == null)
            {
                Trace.TraceInformation("Проверка данных о погоде: погода не задана.");
                
            }else if (!Weather.AtmosphereState.HasValue)
            {
                if (!Weather.Cloudiness.HasValue
                    || !Weather.SnowCover.HasValue)
                {
                    Trace.TraceInformation("Проверка данных о погоде: отсутствуют данные для определения типа вертикальной устойчивости атмосферы.");
                }
                else
                {
                    result = true;
                }
            }
            else
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Required, so deserialization throws when the element is missing; the value itself may
        /// still be null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public ChemicalStorage ChemicalStorage
        {
            get;
            set;
        }

        [System.Runtime.Serialization.DataMemberAttribute]
        public bool IsPopulationInformed { get; set; }

        /// <summary>
        /// Дата и время прогноза
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public DateTime PredictionDateTime { get; set; }

        /// <summary>
        /// Optional, and null when absent.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public AhovRdResults Results { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public TimeSpan StartNeutralizationTime { get; set; }

        /// <summary>
        /// Nullable, so "not given" differs from zero; StartNeutralizationTime cannot tell these
        /// apart and defaults to TimeSpan.Zero.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public TimeSpan? TimeToNeutralization { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public VehicleCharacteristics VehicleCharacteristics { get; set; }

        
    }
}
