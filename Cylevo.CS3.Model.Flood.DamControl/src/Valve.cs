/*
 * Fixed description of one dam valve: its id, owning dam, index, spillway type, discreteness flag,
 * minimum level, maximum position and outflow, and a positions array.
 */
using System;
using System.Runtime.Serialization;

using Cylevo.CS3.Model.Common.Helpers;

namespace Cylevo.CS3.Model.Flood.DamControl
{
    [DataContract]
    public class Valve: ICloneable
    {
        [DataMember]
        public string ValveId { get; set; } // Для привязки агрегата к узлу гидросхемы

        [DataMember]
        public Dam Dam { get; set; }

        [DataMember]
        public int Index { get; set; }

        [DataMember]
        public SpillwayType SpillwayType { get; set; }

        [DataMember]
        public bool IsDiscrete { get; set; } = false;

        [DataMember]
        public double MinLevel { get; set; }

        [DataMember]
        public double MaxPosition { get; set; }

        [DataMember]
        public double MaxOutflow { get; set; }

        [DataMember]
        public double[] Positions { get; set; }


        /// <summary>
        /// Shallow copy: the clone shares the Dam reference and the Positions array with the
        /// original.
        /// </summary>
        public Valve Clone()
        {
            return (Valve)MemberwiseClone();
        }

        /// <summary>
        /// Needs Dam to be set. It uses ShortName and falls back to Name when ShortName is null, so
        /// a dam with ShortName null, Name A and Index 2 prints as A-2.
        /// </summary>
        public override string ToString()
        {
            // Dam.ShortName-Valve.Index: 0 .. MaxPosition; 0 .. MaxOutflow
            var damId = Dam.ShortName ?? Dam.Name;
            return $"{damId}-{Index}: 0 .. {MaxPosition}; 0 .. {MaxOutflow} m3/sec; MinLevel: {MinLevel}; {ReflectionHelper.GetDescription(SpillwayType)}";
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }

}
