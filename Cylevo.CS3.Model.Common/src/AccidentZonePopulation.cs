/*
 * Builds a tree of zone objects whose population and affected-people summary are either stored
 * explicitly or, when nothing is stored, derived on each read by summing the children recursively.
 * The two getters share one rule: a stored non-null value wins and the children are ignored.
 * AddChild and AddChilds append children and, only when a total is already stored, raise it by the
 * new children's values. A derived total needs no update because the next read includes the new
 * children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.Common
{
    [DataContract]
    public class AccidentZonePopulation
    {
        /// <summary>
        /// Null means the population is derived from ChildObjects on every read. A non-null value
        /// is a fixed total that the add methods increase.
        /// </summary>
        private int? _populationInAccidentZone;

        /// <summary>
        /// Null means the affected-people brief is rebuilt from the children on every read.
        /// </summary>
        private AffectedPeopleBrief _affectedPeopleInfo;

        public AccidentZonePopulation()
        {
            // Starting with an empty list lets the getters and AddChild enumerate and add without
            // a null check.
            ChildObjects = new List<AccidentZonePopulation>();
        }

        /// <summary>
        /// Получает или задает дочерние объекты
        /// </summary>
        [DataMember]
        public IList<AccidentZonePopulation> ChildObjects { get; set; }

        /// <summary>
        /// Получает или задает имя объекта в зоне (например, деревня Спутник, Одинбург)
        /// </summary>
        [DataMember]
        public string Name { get; set; }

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

                // Each child's own getter may derive its value from its children, so the sum runs
                // through the whole subtree.
                var childsWithPopulation = ChildObjects.Where(o => o.PopulationInAccidentZone != null);

                // With no children, or only children reporting null, the result stays null rather
                // than 0. Example: children with 100, null and 250 give 350.
                if (childsWithPopulation.Count() > 0)
                {
                    return childsWithPopulation.Sum(o => o.PopulationInAccidentZone);
                }

                return null;
            }

            set
            {
                _populationInAccidentZone = value;
            }
        }

        /// <summary>
        /// Получает или задает площадь территории, на которую оказывается воздействие,
        /// или в пределах которой образовалась негативная природная обстановка
        /// </summary>
        [DataMember]
        public double AffectedArea { get; set; }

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
                // The derived brief is a new object on each read, so changes made to it are not
                // kept. Only the setter stores a brief.
                return GetAffectedPeopleInfo(ChildObjects);
            }
            set
            {
                _affectedPeopleInfo = value;
            }
        }

        /// <summary>
        /// Totals the given children into a new brief. Casualty sums are taken only when at least
        /// one child has Killed or Injured set. Enumerable.Sum over int? skips nulls, so each field
        /// then becomes a number. Example: one child with Killed 2 and another with
        /// SeriouslyInjured 3 give Killed 2, SeriouslyInjured 3 and SlightlyInjured 0.
        /// </summary>
        AffectedPeopleBrief GetAffectedPeopleInfo(IList<AccidentZonePopulation> childObjects)
        {
            var childsWithInjured = childObjects.Where(o => o.AffectedPeopleInfo != null && o.AffectedPeopleInfo.AffectedPeople.HasValue);

            // When no child reports casualties, the result keeps an empty DetailedCasualties with
            // every field null.
            var cas = new DetailedCasualties();
            var childs = childObjects.Where(o => o.AffectedPeopleInfo != null && (o.AffectedPeopleInfo.Casualties.Killed.HasValue || o.AffectedPeopleInfo.Casualties.Injured.HasValue));
            if (childs.Count() > 0)
            {
                cas = new DetailedCasualties()
                {
                    Killed = childs.Sum(o => o.AffectedPeopleInfo.Casualties.Killed),
                    SeriouslyInjured = childs.Sum(o => o.AffectedPeopleInfo.Casualties.SeriouslyInjured),
                    SlightlyInjured = childs.Sum(o => o.AffectedPeopleInfo.Casualties.SlightlyInjured)
                };
            }

            // AffectedPeople stays null when no child reports it, unlike the casualty fields.
            return new AffectedPeopleBrief()
            {
                AffectedPeople = childsWithInjured.Count() > 0 ? childsWithInjured.Sum(o => o.AffectedPeopleInfo.AffectedPeople) : (int?)null,
                Casualties = cas
            };
        }

        /// <summary>
        /// Updates only the stored population. The stored affected-people brief is left as it was,
        /// while a derived one picks up the child on its next read.
        /// </summary>
        public void AddChild(AccidentZonePopulation child)
        {
            ChildObjects.Add(child);
            // When no total is stored there is nothing to update, because the getter already sums
            // the new child.
            if (_populationInAccidentZone != null)
            {
                if (child.PopulationInAccidentZone != null)
                {
                    _populationInAccidentZone += child.PopulationInAccidentZone.Value;
                }
            }
        }

        /// <summary>
        /// Обновить агрегированные параметры "Количество населения на зону поражения" и
        /// "Пострадавшие люди", исходя из текущих значений параметров дочерних объектов
        /// </summary>
        public void AddChilds(IList<AccidentZonePopulation> childs)
        {
            // Except removes children already present and duplicates within the argument. Example:
            // existing [A, B] and argument [B, C, C] give added [C] and ChildObjects [A, B, C].
            var addedChilds = childs.Except(ChildObjects).ToList();
            // ChildObjects is replaced with a new list, so code holding the old list reference no
            // longer sees later changes.
            ChildObjects = ChildObjects.Union(childs).ToList();

            if (_populationInAccidentZone != null)
            {
                // Only the newly added children are counted, so children that were already present
                // are not added to the stored total twice.
                var withPopulation = addedChilds.Where(o => o.PopulationInAccidentZone != null);
                if (withPopulation.Count() > 0)
                {
                    _populationInAccidentZone += withPopulation.Sum(o => o.PopulationInAccidentZone);
                }
            }

            // The stored brief is changed in place, so any holder of the instance passed to the
            // setter sees the new totals.
            if (_affectedPeopleInfo != null)
            {
                // GetAffectedPeopleInfo always returns non-null Casualties. Its fields are null
                // when none of the new children report casualties, and in that case nothing below
                // is added.
                var addInfo = GetAffectedPeopleInfo(addedChilds);
                if (addInfo.AffectedPeople != null)
                {
                    // A null stored AffectedPeople counts as 0, so the children's value is not lost.
                    _affectedPeopleInfo.AffectedPeople = (_affectedPeopleInfo.AffectedPeople ?? 0) + addInfo.AffectedPeople.Value;
                }
                if (addInfo.Casualties != null)
                {
                    if (addInfo.Casualties.Killed != null)
                    {
                        // A null stored count is treated as 0. Example: stored Killed null plus 2
                        // from the new children gives 2.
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
