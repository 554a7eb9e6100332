/*
 * Describes a reservoir dam as a serializable hydro object with its valves, level and volume
 * bounds, pre-flooding targets and outflow limit, and builds its first runtime state. CreateState
 * returns a DamState at the minimum level with one ValveState per valve; each valve state starts
 * at position zero and points back at the new DamState. The SpillwayType enum lets several alias
 * names share the numeric values of FreshetSpillway and Turbine.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Flood.DamControl;

namespace Cylevo.CS3.Model.Flood.DamControl
{
    public enum SpillwayType
    {
        [System.ComponentModel.Description("Паводковый водосброс")]
        FreshetSpillway,
        [System.ComponentModel.Description("Донный водосброс")]
        BottomSpillway,
        [System.ComponentModel.Description("Автоматический водосброс")]
        AutoSpillway,
        [System.ComponentModel.Description("Турбины ГЭС")]
        Turbine,
        [System.ComponentModel.Description("Рыбоход")]
        Fish,
        /// <summary>
        /// The aliases from here down reuse existing values, so for example Main and
        /// EmergencySpillway compare equal to FreshetSpillway and cannot be told apart once stored.
        /// </summary>
        [System.ComponentModel.Description("Паводковый водосброс")] Spillway = FreshetSpillway,
        [System.ComponentModel.Description("Паводковый водосброс")] Regular = FreshetSpillway,
        [System.ComponentModel.Description("Паводковый водосброс")] Main = FreshetSpillway,
        [System.ComponentModel.Description("Паводковый водосброс")] EmergencySpillway = FreshetSpillway,
        [System.ComponentModel.Description("Паводковый водосброс")] Сhannel = FreshetSpillway,
        [System.ComponentModel.Description("Турбины ГЭС")] ОероГЭС = Turbine
    }

    [DataContract]
    public class Dam : HydroObject
    {
        [DataMember]
        public Valve[] Valves { get; set; }

        [DataMember]
        public double MinLevel { get; set; }
        [DataMember]
        public double OptimalLevel { get; set; }
        [DataMember]
        public double MaxLevel { get; set; }
        [DataMember]
        public double? PreFloodingLevel { get; set; }

        [DataMember]
        public double MinVolume { get; set; }
        [DataMember]
        public double MaxVolume { get; set; }
        [DataMember]
        public double OptimalVolume { get; set; }
        [DataMember]
        public double? PreFloodingVolume { get; set; }

        [DataMember]
        public double MaxOutflow { get; set; }

        [DataMember]
        public double HeightSystemCorrection { get; set; }

        public override HydroObjectState CreateState()
        {
            var damState = new DamState
            {
                Object = this,
                Level = this.MinLevel
            };
            // ValveStates stays null when Valves is null. damState is created before this line so
            // that each valve state can hold the back-reference.
            damState.ValveStates = Valves?.Select(valve => new ValveState { DamState = damState, Valve = valve, Position = 0 }).ToArray();
            return damState;
        }

        /// <summary>
        /// Numbers use the 0.## pattern in the current culture, so a MinLevel of 100.456 prints as
        /// 100.46.
        /// </summary>
        public override string ToString()
        {
            // DamName (ShortName); Levels; Capacities
            return $"{Name} ({ShortName}); H: {MinLevel:0.##} .. {MaxLevel:0.##} m; W: {MinVolume:0.##} .. {MaxVolume:0.##} m3"; // По умолчанию вывод ToString() выдает ссылку на тип объекта
        }
    }
    
}
