using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.Common
{
    /// <summary>
    /// An address object in a zone. Its population and casualty figures are either set directly or
    /// derived from child address objects.
    /// </summary>
    [DataContract]
    public class AffectedAddressObject : AffectedObject
    {
        private int? _populationInAccidentZone;

        private AffectedPeopleBrief _affectedPeopleInfo;

        public AffectedAddressObject()
        {
            ChildObjects = new List<AffectedObject>();
            // By default casualty info is not derived from the children; the AffectedPeopleInfo
            // getter returns null unless a value is set.
            IsCalcByChildren = false;
        }

        /// <summary>
        /// Makes a deep copy of the child tree. Children that are not an AffectedAddressObject
        /// are shared, not copied. AffectedPeopleInfo is a class, so the clone shares the
        /// same instance. PopulationInAccidentZone is read through the getter, so a derived total
        /// becomes a fixed value in the clone. The result is always of the base type, so subclass
        /// fields are not copied.
        /// </summary>
        public AffectedAddressObject CloneAffectedAddressObject()
        {
            return new AffectedAddressObject()
            {
                Address = this.Address,
                AffectedArea = this.AffectedArea,
                AffectedPeopleInfo = this.AffectedPeopleInfo,
                Id = this.Id,
                IsCalcByChildren = this.IsCalcByChildren,
                Name = this.Name,
                ObjectType = this.ObjectType,
                PopulationInAccidentZone = this.PopulationInAccidentZone,
                Type = this.Type,
                ChildObjects = this.ChildObjects.Select(o => o is AffectedAddressObject ? ((AffectedAddressObject)o).CloneAffectedAddressObject() : o).ToList()
            };
        }

        /// <summary>
        /// Получает или задает площадь территории, на которую оказывается воздействие,
        /// или в пределах которой образовалась негативная природная обстановка
        /// </summary>
        [DataMember]
        public double AffectedArea { get; set; }

        /// <summary>
        /// Получает или задает дочерние объекты
        /// </summary>
        [DataMember]
        public IList<AffectedObject> ChildObjects { get; set; }

        /// <summary>
        /// Получает или задает количество населения на зону поражения
        /// </summary>
        [DataMember]
        public int? PopulationInAccidentZone
        {
            get
            {
                if (_populationInAccidentZone != null)
                {
                    return _populationInAccidentZone;
                }

                // Only AffectedAddressObject children count. Other AffectedObject children carry
                // no population. Children with null are skipped; if none has a value, the result
                // is null.
                var childsWithPopulation = ChildObjects.Where(o => o is AffectedAddressObject).Where(o => ((AffectedAddressObject)o).PopulationInAccidentZone != null);

                if (childsWithPopulation.Count() > 0)
                {
                    return childsWithPopulation.Sum(o => ((AffectedAddressObject)o).PopulationInAccidentZone);
                }

                return null;
            }

            set
            {
                _populationInAccidentZone = value;
            }
        }

        /// <summary>
        /// Получает или задает информацию о пораженных людях
        /// </summary>
        [DataMember]
        public AffectedPeopleBrief AffectedPeopleInfo
        {
            get
            {
                if (_affectedPeopleInfo != null)
                {
                    return _affectedPeopleInfo;
                }

                // Without IsCalcByChildren this returns null, because the stored field is known to
                // be null at this point.
                if (!IsCalcByChildren)
                {
                    return _affectedPeopleInfo;
                }

                // A new summary is built on each read. Changes to it are not stored.
                return GetAffectedPeopleInfo(ChildObjects.Where(o => o is AffectedAddressObject).Cast<AffectedAddressObject>());
            }
            set
            {
                _affectedPeopleInfo = value;
            }
        }

        /// <summary>
        /// Получает или задает тип объекта
        /// </summary>
        [DataMember]
        public AddressObjectType Type { get; set; }

        /// <summary>
        /// Получает или задает строковое представление типа объекта
        /// </summary>
        [DataMember]
        public string ObjectType { get; set; }

        /// <summary>
        /// Получает или задает строковое представление адреса объекта
        /// </summary>
        [DataMember]
        public string Address { get; set; }

        /// <summary>
        /// Получает или задает признак того, что информация о массовых потерях среди населения
        /// и людских потерях должна вычисляться по данным дочерних объектов
        /// </summary>
        public bool IsCalcByChildren { get; set; }

        /// <summary>
        /// A child counts only if it has Killed or Injured. Within the counted children, nulls are
        /// skipped, so an all-null field sums to 0.
        /// </summary>
        AffectedPeopleBrief GetAffectedPeopleInfo(IEnumerable<AffectedAddressObject> childObjects)
        {
            var childsWithInjured = childObjects.Where(o => o.AffectedPeopleInfo != null && o.AffectedPeopleInfo.AffectedPeople != null);

            var cas = new DetailedCasualties();
            var childs = childObjects.Where(o => o.AffectedPeopleInfo != null && (o.AffectedPeopleInfo.Casualties.Killed != null || o.AffectedPeopleInfo.Casualties.Injured != null));
            if (childs.Count() > 0)
            {
                cas = new DetailedCasualties()
                {
                    Killed = childs.Sum(o => o.AffectedPeopleInfo.Casualties.Killed),
                    SeriouslyInjured = childs.Sum(o => o.AffectedPeopleInfo.Casualties.SeriouslyInjured),
                    SlightlyInjured = childs.Sum(o => o.AffectedPeopleInfo.Casualties.SlightlyInjured)
                };
            }

            return new AffectedPeopleBrief()
            {
                AffectedPeople = childsWithInjured.Count() > 0 ? childsWithInjured.Sum(o => o.AffectedPeopleInfo.AffectedPeople) : (int?)null,
                Casualties = cas
            };
        }

        public void AddChilds(IList<AffectedAddressObject> childs)
        {
            // An empty list changes nothing, and ChildObjects keeps its current instance.
            if (!childs.Any())
            {
                return;
            }

            // Union drops duplicates by default equality. The list instance is replaced.
            var newChilds = childs.Distinct().Where(o => !ChildObjects.Contains(o)).ToList();
            ChildObjects = ChildObjects.Union(childs).ToList();

            // Only an explicitly set total is adjusted. A derived total already follows
            // ChildObjects.
            if (_populationInAccidentZone != null)
            {
                var withPopulation = newChilds.Where(o => o.PopulationInAccidentZone != null);
                if (withPopulation.Count() > 0)
                {
                    _populationInAccidentZone += withPopulation.Sum(o => o.PopulationInAccidentZone);
                }
            }

            // The stored summary is adjusted by the new children only. A null stored field counts
            // as 0, so the children's values are not lost.
            if (_affectedPeopleInfo != null)
            {
                var addInfo = GetAffectedPeopleInfo(newChilds);
                if (addInfo.AffectedPeople != null)
                {
                    _affectedPeopleInfo.AffectedPeople = (_affectedPeopleInfo.AffectedPeople ?? 0) + addInfo.AffectedPeople.Value;
                }
                if (addInfo.Casualties != null)
                {
                    if (addInfo.Casualties.Killed != null)
                    {
                        _affectedPeopleInfo.Casualties.Killed = (_affectedPeopleInfo.Casualties.Killed ?? 0) + addInfo.Casualties.Killed.Value;
                    }
                }
                if (addInfo.Casualties != null)
                {
                    if (addInfo.Casualties.SeriouslyInjured != null)
                    {
                        _affectedPeopleInfo.Casualties.SeriouslyInjured = (_affectedPeopleInfo.Casualties.SeriouslyInjured ?? 0) + addInfo.Casualties.SeriouslyInjured.Value;
                    }
                }
                if (addInfo.Casualties != null)
                {
                    if (addInfo.Casualties.SlightlyInjured != null)
                    {
                        _affectedPeopleInfo.Casualties.SlightlyInjured = (_affectedPeopleInfo.Casualties.SlightlyInjured ?? 0) + addInfo.Casualties.SlightlyInjured.Value;
                    }
                }
            }
        }


    }
}
