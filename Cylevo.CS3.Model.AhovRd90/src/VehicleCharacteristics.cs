/*
 * DataContract description of a tanker vehicle's capacity and its working, filling and travel
 * times, with a Russian-language summary from ToString. All five properties are marked
 * [DataMember].
 */
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.AhovRd90
{
    [DataContract]
    public class VehicleCharacteristics
    {
        [DataMember]
        public double Volume { get; set; }
        /// <summary>
        /// Fixed to tonnes; serialization writes it, but reading back ignores the stored value.
        /// </summary>
        [DataMember]
        public string Unit { get { return "т"; } private set { } }
        [DataMember]
        public double TravelTime { get; set; }
        [DataMember]
        public double FillingTime { get; set; }
        [DataMember]
        public double WorkTime { get; set; }

        /// <summary>
        /// Placeholders take Volume, WorkTime, FillingTime, then TravelTime, which differs from
        /// declaration order; TravelTime is printed with no unit label.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "Характеристики автоцистерны: вместимость - {0} т; время работы - {1}, мин; время заправки - {2}, мин; время в пути - {3}",
                Volume, WorkTime, FillingTime, TravelTime);
        }
    }
}
