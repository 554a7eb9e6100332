using System.Runtime.Serialization;
namespace Cylevo.CS3.Model.Common
{
    /// <summary>
    /// Пострадавший объект
    /// </summary>
    [DataContract]
    [KnownType(typeof(AffectedAddressObject))]
    [KnownType(typeof(FloodingZoneAddressObject))]
    [KnownType(typeof(ForestFireZoneAddressObject))]
    [KnownType(typeof(WaterSourcePollutionAffectedObjects))]
    [KnownType(typeof(AhovRd90AddressObject))]
    public class AffectedObject
    {
        /// <summary>
        /// Получает или задает идентификатор объекта
        /// </summary>
        [DataMember]
        public string Id { get; set; }

        /// <summary>
        /// Получает или задает имя объекта в зоне (например, деревня Спутник, Одинбург, р. Дунай)
        /// </summary>
        [DataMember]
        public string Name { get; set; }
    }
}
