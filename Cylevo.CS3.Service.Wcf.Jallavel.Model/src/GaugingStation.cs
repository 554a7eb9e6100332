/*
 * Describes a gauging station by its coordinates, an optional name and a list of timed water level
 * readings.
 */
namespace Cylevo.CS3.Service.Wcf.Jallavel.Model
{
    [System.Runtime.Serialization.DataContractAttribute]
    [System.Runtime.Serialization.KnownType(typeof(WaterLevel))]
    public class GaugingStation
    {
        /// <summary>
        /// Only objects built in code get the empty list; DataContractSerializer skips
        /// constructors, so after deserialization the list comes from the required element.
        /// </summary>
        public GaugingStation()
        {
            Measurements = new Measurements();
        }
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public double Latitude { get; set; }


        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public double Longitude { get; set; }


        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public Measurements Measurements { get; set; }


        [System.Runtime.Serialization.DataMemberAttribute]
        public string Name { get; set; }
    }
}
