/*
 * Time-stamped flow state of a hydro object, with a clone pattern that subclasses extend. Clone
 * starts from MemberwiseClone and then calls the virtual CopyPropertiesFrom on the copy. Overrides
 * such as the one in DamState can therefore replace references that the shallow copy still shares.
 */
using System;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.Flood.DamControl
{
    [DataContract]
    public class HydroObjectState: ICloneable
    {
        [DataMember]
        public HydroObject Object { get; set; }

        [DataMember]
        public DateTime Time { get; set; }

        [DataMember]
        public double Outflow { get; set; }

        [DataMember]
        public double Inflow { get; set; }

        public HydroObjectState Clone()
        {
            HydroObjectState clonedState = (HydroObjectState)MemberwiseClone();
            clonedState.CopyPropertiesFrom(this);
            return clonedState;
        }

        public virtual void CopyPropertiesFrom(HydroObjectState sourceState)
        {
            Object = sourceState.Object;
            Inflow = sourceState.Inflow;
            Outflow = sourceState.Outflow;
            Time = sourceState.Time;
        }

        /// <summary>
        /// Throws NullReferenceException when Object is null.
        /// </summary>
        public override string ToString()
        {
            // Object.ShortName; Inflow-Outflow
            return $"{Object.ShortName}; Flow: {Inflow:0.##}-{Outflow:0.##} m3/sec"; // По умолчанию вывод ToString() выдает ссылку на тип объекта
        }

        /// <summary>
        /// The explicit interface member forwards to the typed Clone, so both paths run the same
        /// copy logic.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
