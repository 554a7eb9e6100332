/*
 * Defines a data-contract task that holds measured input, an estimation delta and a list of
 * variants. Each variant pairs a PollutionSource with a WaterSourcePollutionResult and a pollution
 * start time. The input data checks itself through IValidatableObject, and all of its checks run
 * independently, so one input can collect several messages.
 */
using System;
using System.Collections.Generic;
using Cylevo.CS3.Model.Common;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.WaterSourcePollution
{
    [DataContract]
    public class UndefinedPollutionSourceTask
    {
        /// <summary>
        /// Variants starts as an empty list, so a new task can be filled with Add without a null
        /// check.
        /// </summary>
        public UndefinedPollutionSourceTask()
        {
            Variants = new List<UndefinedPollutionSourceTaskResultElement>();
        }

        [DataMember] public UndefinedPollutionSourceTaskInputData InputData { get; set; }
        [DataMember] public List<UndefinedPollutionSourceTaskResultElement> Variants { get; set; }
        /// <summary>
        /// IsRequired makes a data-contract deserializer reject a payload that omits this member.
        /// </summary>
        [DataMember(IsRequired = true)] public double EstimationDelta { get; set; }
    }
    [DataContract]
    public class UndefinedPollutionSourceTaskInputData : IValidatableObject
    {
        [DataMember(IsRequired = true)]
        public string AgentName { get; set; }

        [DataMember(IsRequired = true)]
        public double Concentration { get; set; }

        [DataMember(IsRequired = true)]
        public DateTime DateTime { get; set; }

        [DataMember(IsRequired = true)]
        public bool IsFreezingOver { get; set; }

        [DataMember(IsRequired = true)]
        public double WaterTemperature { get; set; }

        /// <summary>
        /// This property has no DataMember, so the data contract does not serialize it; it must be
        /// set in code, and Validate reports an error when it is missing.
        /// </summary>
        public WaterGauge WaterGauge { get; set; }

        /// <summary>
        /// Returns every failed check rather than stopping at the first; an empty list means the
        /// input is valid.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var errors = new List<ValidationResult>();
            if (string.IsNullOrEmpty(AgentName))
            {
                errors.Add(new ValidationResult("Не указано загрязняющее вещество."));
            }

            // Both checks are strict, so a value of exactly 0 is rejected just like a negative
            // one.
            if (Concentration <= 0)
            {
                errors.Add(new ValidationResult("Зафиксированная концентрация опасного вещества должна быть больше 0."));
            }
            if (WaterTemperature <= 0)
            {
                errors.Add(new ValidationResult("Температура воды должна быть больше 0 °С."));
            }

            if (WaterGauge == null)
            {
                errors.Add(new ValidationResult("Не указан водомерный створ в точке замера."));
            }
            else
            {
                // Width, depth and velocity are nullable: a null value skips its check, and only a
                // present value must be greater than 0.
                if (WaterGauge.Width != null && WaterGauge.Width <= 0)
                {
                    errors.Add(new ValidationResult("Проверьте характеристики водомерного створа в точке замера: ширина не может быть меньше 0."));
                }

                if (WaterGauge.Depth != null && WaterGauge.Depth <= 0)
                {
                    errors.Add(new ValidationResult("Проверьте характеристики водомерного створа в точке замера: грубина не может быть меньше 0."));
                }
                if (WaterGauge.Velocity != null && WaterGauge.Velocity <= 0)
                {
                    errors.Add(new ValidationResult("Проверьте характеристики водомерного створа в точке замера: скорость течения не может быть меньше 0."));
                }
                // A null or NaN roughness skips the range check. The cast runs only after the null
                // test.
                if (WaterGauge.RoughnessFactor != null && !double.IsNaN((double)WaterGauge.RoughnessFactor))
                {
                    // The bounds are inclusive: 0 and 1 pass, while -0.1 or 1.2 add an error.
                    if (WaterGauge.RoughnessFactor < 0 || WaterGauge.RoughnessFactor > 1)
                    {
                        errors.Add(new ValidationResult("Проверьте характеристики водомерного створа в точке замера: значение шероховатости должно быть в диапазоне от 0 до 1"));
                    }
                }
            }

            return errors;
        }
    }
    /// <summary>
    /// Immutable once built: the fields are set only in the constructor or by deserialization and
    /// exposed read-only. A default instance has null Source and Result.
    /// </summary>
    [DataContract]
    public struct UndefinedPollutionSourceTaskResultElement
    {
        /// <summary>
        /// The DataMember names fix the serialized keys as Source, Result and
        /// StartPollutionDateTime, so renaming these private fields leaves the wire format
        /// unchanged.
        /// </summary>
        [DataMember(Name = "Source")] private PollutionSource _pollutionSource;
        [DataMember(Name = "Result")] private WaterSourcePollutionResult _result;
        [DataMember(Name = "StartPollutionDateTime")] private DateTime _startPollutionDateTime;

        public UndefinedPollutionSourceTaskResultElement(PollutionSource pollutionSource, WaterSourcePollutionResult result, DateTime startPollutionDateTime)
        {
            _pollutionSource = pollutionSource;
            _result = result;
            _startPollutionDateTime = startPollutionDateTime;
        }

        /// <summary>
        /// Source and Result are references, so the objects they point to can still be changed
        /// through these getters even though the struct's fields cannot.
        /// </summary>
        public PollutionSource Source => _pollutionSource;
        public WaterSourcePollutionResult Result => _result;
        public DateTime StartPollutionDateTime => _startPollutionDateTime;
    }
}
