/*
 * Position of one valve within a particular dam state. Time and Dam are read through the DamState
 * back-reference, so both throw when that reference is null.
 */
using System;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.Flood.DamControl
{
    [DataContract]
    public class ValveState : ICloneable
    {
        [DataMember]
        public DamState DamState { get; set; }

        [IgnoreDataMember]
        public DateTime Time => DamState.Time;

        [IgnoreDataMember]
        public Dam Dam => DamState.Object;

        [DataMember]
        public Valve Valve { get; set; }

        [DataMember]
        public double Position { get; set; }

        /// <summary>
        /// Shallow copy that still points at the old DamState. DamState.CopyPropertiesFrom
        /// reassigns it afterwards.
        /// </summary>
        public ValveState Clone()
        {
            return (ValveState)MemberwiseClone();
        }

        /// <summary>
        /// DamState is copied only when asked for, because the owning dam state sets this reference
        /// to itself.
        /// </summary>
        public void CopyPropertiesFrom(ValveState sourceState, bool isCopyDamState = false)
        {
            Valve = sourceState.Valve;
            Position = sourceState.Position;

            if (isCopyDamState)
            {
                DamState = sourceState.DamState;
            }
        }

        public override string ToString()
        {
            // Dam.ShortName-Valve.Index; Position; Time
            var damId = Dam.ShortName ?? Dam.Name;
            return $"{damId}-{Valve.Index}: {Position}; {Time}"; // По умолчанию вывод ToString() выдает ссылку на тип объекта
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
