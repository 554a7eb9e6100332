/*
 * Describes a radioactive release prediction request: the prediction time, the released
 * substances, the source position and jet parameters, the Pasquill stability class, surface
 * roughness, concentration height, precipitation and optional target functions. The computed
 * RadioactivityResults travel back on the same object. Members marked IsRequired make
 * deserialization fail when missing, and the [Required] annotations serve DataAnnotations
 * validation.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Cylevo.CS3.Model.Common;
using Newtonsoft.Json;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks
{
    [DataContract]
    public class RadioactivityTask : Task
    {
        public override List<string> RequiredWeatherParameters()
        {
            return new List<string> { "WindDirection", "WindSpeed", "AirTemperature"};
        }
        
        [DataMember(IsRequired = true)]
        [Required]
        public System.DateTime PredictionDateTime { get; set; }

        [DataMember(IsRequired = true)]
        [Required]
        public List<BlowoutSubstance> Substances { get; set; }

        [DataMember(IsRequired = true)]
        public SourceCharacteristics Source { get; set; }

        [DataMember(IsRequired = true)]
        public PasquillAtmosphereStabilityClass AtmosphereStabilityClass { get; set; }

        [DataMember]
        public double SurfaceRoughness { get; set; } = 0.1;

        /// <summary>
        /// DataContractSerializer creates objects without running constructors or property
        /// initializers, so this hook restores 0.1 before members are read. A payload that omits
        /// SurfaceRoughness therefore still gets 0.1 rather than 0.
        /// </summary>
        [OnDeserializing]
        private void SetSurfaceRoughnessDefault(StreamingContext context)
        {
            SurfaceRoughness = 0.1;
        }

        [DataMember]
        public double ConcentrationHeight { get; set; }

        [DataMember]
        public PrecipitationType PrecipitationType { get; set; }

        /// <summary>
        /// Json.NET reads and writes this member as "Result", while the data contract keeps the
        /// name "Results".
        /// </summary>
        [DataMember]
        [JsonProperty("Result")]
        public Results.RadioactivityResults Results { get; set; }

        [DataMember]
        public List<TargetFunction> TargetFunctions { get; set; }
    }

    /// <summary>
    /// Names a function to evaluate, with a list of zone values and the unit those values are given
    /// in.
    /// </summary>
    [DataContract]
    public class TargetFunction
    {
        [DataMember]
        [Required]
        public string FunctionName { get; set; }

        [DataMember]
        public List<double> ZoneValues { get; set; }

        [DataMember]
        public string ZoneValuesUnit { get; set; }
    }

    [DataContract]
    public class SourceCharacteristics
    {
        [DataMember(IsRequired = true)]
        [Required]
        public double Latitude { get; set; }

        [DataMember(IsRequired = true)]
        [Required]
        public double Longitude { get; set; }

        [DataMember]
        public double? JetHeight { get; set; }

        [DataMember]
        public double? EjectionSourceThermalPower { get; set; }

        [DataMember]
        public double? JetSpeed { get; set; }

        [DataMember]
        public double? JetTemperature { get; set; }

        [DataMember]
        public double? PipeDiameter { get; set; }
    }

    /// <summary>
    /// One released substance, given by name and activity; both must appear in the payload.
    /// </summary>
    [DataContract]
    public class BlowoutSubstance
    {
        [DataMember(IsRequired = true)]
        [Required]
        public string Name { get; set; }

        [DataMember(IsRequired = true)]
        [Required]
        public double Activity { get; set; }
    }
}
