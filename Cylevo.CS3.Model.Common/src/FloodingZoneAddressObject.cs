using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.Common
{
    /// <summary>
    /// Адресный объект в зоне затопления
    /// </summary>
    [DataContract]
    public class FloodingZoneAddressObject : AffectedAddressObject
    {
        public FloodingZoneAddressObject()
        {
        }

        /// <summary>
        /// Copies from a base object the way AhovRd90AddressObject does: ChildObjects and
        /// AffectedPeopleInfo are shared references.
        /// </summary>
        public FloodingZoneAddressObject(AffectedAddressObject obj)
        {
            this.Id = obj.Id;
            this.Type = obj.Type;
            this.AffectedArea = obj.AffectedArea;
            this.AffectedPeopleInfo = obj.AffectedPeopleInfo;
            this.ChildObjects = obj.ChildObjects;
            this.Name = obj.Name;
            this.PopulationInAccidentZone = obj.PopulationInAccidentZone;
            this.ObjectType = obj.ObjectType;
            this.Address = obj.Address;
        }

        /// <summary>
        /// Получает или задает глубину затопления объекта, м
        /// </summary>
        [DataMember]
        public double Depth { get; set; }
    }
}
