/*
 * Runtime state of a dam: its level, its volume and one state per valve, added to the inherited
 * flow fields. CopyPropertiesFrom gives the copy its own ValveState objects and points each of
 * them back at this state, which is how Clone also copies the valves.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.Flood.DamControl
{
    [DataContract]
    public class DamState : HydroObjectState
    {
        [DataMember]
        public new Dam Object { get => (Dam)base.Object; set => base.Object = value; }

        [DataMember]
        public double Level { get; set; }
        [DataMember]
        public double Volume { get; set; }

        [DataMember]
        public ValveState[] ValveStates { get; set; }

        public new DamState Clone()
        {
            return (DamState)base.Clone();
        }

        public override void CopyPropertiesFrom(HydroObjectState sourceState)
        {
            base.CopyPropertiesFrom(sourceState);

            var sourceStateDam = (DamState)sourceState;
            Level = sourceStateDam.Level;
            Volume = sourceStateDam.Volume;
            if (sourceStateDam.ValveStates == null)
            {
                ValveStates = null;
                return;
            }

            // After MemberwiseClone the clone still shares the source's array, so the array is
            // rebuilt from cloned valve states instead of being overwritten in place.
            if (ValveStates == null || ValveStates == sourceStateDam.ValveStates)
            {
                ValveStates = sourceStateDam.ValveStates
                    .Select(sourceValveState => sourceValveState.Clone())
                    .ToArray();
            }
            // An existing array is reused element by element, so both sides must hold the same
            // number of valve states.
            if (ValveStates.Length != sourceStateDam.ValveStates.Length)
            {
                throw new Exception();
            }
            for (int i = 0; i < ValveStates.Length; i++)
            {
                ValveStates[i].CopyPropertiesFrom(sourceStateDam.ValveStates[i]);
                ValveStates[i].DamState = this;
            }
        }

        public override string ToString()
        {
            // Volume is shown in millions, so 12500000 prints as 12.5 mln m3.
            return $"{Object.ShortName}; H: {Level:0.##} m; W: {Volume / 1e6:0.##} mln m3; Flow: {Inflow:0.##}-{Outflow:0.##} m3/sec";
        }
    }
}
