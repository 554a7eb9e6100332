/*
 * Base description of a hydraulic object with an id, names, a safe-flow limit, coordinates and a
 * Next link, able to create its own state. River adds nothing to it.
 */
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.Flood.DamControl
{
    using Common;

    [DataContract]
    public class HydroObject
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string ShortName { get; set; }

        /// <summary>
        /// IgnoreDataMember keeps this link out of serialized data.
        /// </summary>
        [IgnoreDataMember]
        public HydroObject Next { get; set; }

        [DataMember]
        public double? MaxSafeFlow { get; set; }

        /// <summary>
        /// Without DataMember, Latitude and Longitude are not serialized under the opt-in data
        /// contract.
        /// </summary>
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public virtual HydroObjectState CreateState()
        {
            return new HydroObjectState { Object = this };
        }

        public override string ToString()
        {
            return Name + " (" + ShortName + "); Id=" + Id;
        }
    }

    public class River : HydroObject
    {
    }

}
