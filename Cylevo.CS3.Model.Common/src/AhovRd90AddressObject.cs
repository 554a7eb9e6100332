/*
 * Extends the address object with Distance and Time. The copying constructor takes the source's
 * fields, sharing its child list and affected-people instance. PopulationInAccidentZone is read
 * through its getter, so a derived total becomes a fixed value in the copy.
 */
using System;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.Common
{
    [DataContract]
    public class AhovRd90AddressObject : AffectedAddressObject
    {
        public AhovRd90AddressObject()
        {
        }

        /// <summary>
        /// IsCalcByChildren is not copied and keeps its default.
        /// </summary>
        public AhovRd90AddressObject (AffectedAddressObject obj)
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

        [DataMember]
        public double Distance { get; set; }

        [DataMember]
        public DateTime? Time { get; set; }
    }
}
