/*
 * Report data objects that turn model entities (addresses, buildings, localities, objects of
 * interest, hazardous sources, operations, parameters) into display text and group totals. The
 * info classes derive from AffectablePopulatedObjectInfo, whose nullable Population, Casualties
 * and Value each ToString writes as "; Label: value" pieces, trimming the leading separator at the
 * end. The street and district groups recompute their totals on every property read and mark a
 * total as a lower bound with a "≥" prefix when some member lacks a value. OperationInfo wraps an
 * Operation and flattens its resources, amount and durations into one list of Resource entries.
 */
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Operations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Cylevo.CS3.Report.Common
{
    /// <summary>
    /// Adds a free-form address and district to the population figures; ToString puts the address
    /// first and only prints fields that are non-empty or have a value.
    /// </summary>
    public class AddressObjectInfo : AffectablePopulatedObjectInfo
    {
        public string Address { get; set; }
        public string Destrict { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(Address))
                sb.Append(Address);
            if (!string.IsNullOrEmpty(Destrict))
                sb.AppendFormat("; Destrict: {0}", Destrict);
            if (Population.HasValue)
                sb.AppendFormat("; Population: {0}", Population);
            if (Casualties.HasValue)
                sb.AppendFormat("; Casualties: {0}", Casualties);
            if (Value.HasValue)
                sb.AppendFormat("; Value: {0}", Value);
            // Removes the "; " left at the front when Address is empty, so a record with only
            // Population 50 prints "Population: 50".
            return sb.ToString().TrimStart(';', ' ');
        }
    }

    /// <summary>
    /// Base for every reportable object; null Population, Casualties or Value means the figure is
    /// unknown, not zero.
    /// </summary>
    public class AffectablePopulatedObjectInfo
    {
        public int? Population { get; set; }

        public int? Casualties { get; set; }

        public double? Value { get; set; }

        /// <summary>
        /// Defaults to true; set it to false when Population is only a known minimum rather than an
        /// exact count.
        /// </summary>
        public bool IsExactValue { get; set; } = true;

        public AffectedPeopleBrief AffectedPeopleBrief { get; set; }

        public string PopulationDisplayValue
        {
            get
            {
                // A lifted comparison on int?, so a null Population counts as not greater than
                // zero. Population 120 gives "120" when exact and "≥120" when not; null or 0 gives
                // "0" when exact and null when not.
                if (Population > 0)
                    return IsExactValue ? Population.ToString() : string.Format("≥{0}", Population);
                else if (IsExactValue)
                    return "0";
                return null;
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            if (Population.HasValue)
                sb.AppendFormat("; Population: {0}", Population);
            if (Casualties.HasValue)
                sb.AppendFormat("; Casualties: {0}", Casualties);
            if (Value.HasValue)
                sb.AppendFormat("; Value: {0}", Value);
            return sb.ToString().TrimStart(';', ' ');
        }
    }

    /// <summary>
    /// A building address made from locality, street and number; when Address is set it takes the
    /// place of street and number in ToString.
    /// </summary>
    public class BuildingInfo : AddressObjectInfo
    {
        public string PopulatedLocality { get; set; }
        public string Street { get; set; }
        public string BuildingNumber { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            if (!String.IsNullOrEmpty(PopulatedLocality))
                sb.Append(PopulatedLocality ?? "");

            // Street and building number are only used as a fallback when no combined Address is
            // present.
            if (String.IsNullOrEmpty(Address))
            {
                if (!string.IsNullOrEmpty(Street))
                    sb.Append(", " + Street);
                if (!string.IsNullOrEmpty(BuildingNumber))
                    sb.Append(", " + BuildingNumber);
            }
            else
            {
                sb.Append(Address);
            }
            if (Population.HasValue)
                sb.AppendFormat("; Population: {0}", Population);
            if (Casualties.HasValue)
                sb.AppendFormat("; Casualties: {0}", Casualties);
            if (Value.HasValue)
                sb.AppendFormat("; Value: {0}", Value);
            return sb.ToString().TrimStart(';', ' ');
        }
    }

    /// <summary>
    /// One street's buildings with totals; Buildings must be set before any total is read, since
    /// the loops dereference it.
    /// </summary>
    public class BuildingsGroupByStreet
    {
        public string Street { get; set; }
        public BuildingInfo[] Buildings { get; set; }

        /// <summary>
        /// Adds up the known populations and turns the result inexact if any building has none.
        /// Populations 10, null and 5 give "≥15"; an empty array gives "0"; all null gives null.
        /// </summary>
        public string TotalPopulation
        {
            get
            {
                var total = 0;
                var isExact = true;
                foreach (var building in Buildings)
                {
                    if (building.Population.HasValue)
                        total += building.Population.Value;
                    else
                        isExact = false;
                }
                return _FormatNumberOfPeople(total, isExact);
            }
        }

        /// <summary>
        /// Same summing rule as TotalPopulation, applied to Casualties.
        /// </summary>
        public string TotalCasualties
        {
            get
            {
                var total = 0;
                var isExact = true;
                foreach (var building in Buildings)
                {
                    if (building.Casualties.HasValue)
                        total += building.Casualties.Value;
                    else
                        isExact = false;
                }
                return _FormatNumberOfPeople(total, isExact);
            }
        }

        /// <summary>
        /// The street name followed by each building number, e.g. Street "Main" with numbers 1 and
        /// 3 gives "Main, 1, 3".
        /// </summary>
        public string BuildingAddresses
        {
            get
            {
                var str = new StringBuilder();
                str.Append(Street);
                foreach (var building in Buildings)
                {
                    str.Append(", " + building.BuildingNumber);
                }
                return str.ToString();
            }
        }

        /// <summary>
        /// Same rule as PopulationDisplayValue: a positive total is shown as is, or with "≥" if
        /// inexact; zero is "0" only when exact, otherwise null.
        /// </summary>
        private string _FormatNumberOfPeople(int numberOfPeople, bool isExact)
        {
            if (numberOfPeople > 0)
                return isExact ? numberOfPeople.ToString() : string.Format("≥{0}", numberOfPeople);
            else if (isExact)
                return "0";
            return null;
        }
    }

    public class HazardousSourceInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public string Zone { get; set; }
        public string HazardType { get; set; }

        /// <summary>
        /// Joins Name, Zone, HazardType and Description with "; ", skipping empty parts; Name is
        /// always first even when null or empty.
        /// </summary>
        public override string ToString()
        {
            var s = Name;
            if (!string.IsNullOrEmpty(Zone))
                s += "; " + Zone;
            if (!string.IsNullOrEmpty(HazardType))
                s += "; " + HazardType;
            if (!string.IsNullOrEmpty(Description))
                s += "; " + Description;
            return s;
        }
    }

    public class ObjectOfInterestInfo : AddressObjectInfo
    {
        public string Name { get; set; }
        public string Category { get; set; }
        public string Head { get; set; }
        public string Phone { get; set; }
        public int? Personnel { get; set; }
        /// <summary>
        /// The true flag makes any compiled use of Adress an error; the property only forwards to
        /// Address.
        /// </summary>
        [Obsolete("Исправить на Address", true)]
        public string Adress { get => Address; set => Address = value; }
        public double? Distance { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Unlike the other infos, prints Personnel instead of Population.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(Name))
                sb.Append(Name);
            if (!string.IsNullOrEmpty(Address))
                sb.AppendFormat("; Adress: {0}", Address);
            if (!string.IsNullOrEmpty(Destrict))
                sb.AppendFormat("; Destrict: {0}", Destrict);
            if (!string.IsNullOrEmpty(Category))
                sb.AppendFormat("; Category: {0}", Category);
            if (!string.IsNullOrEmpty(Head))
                sb.AppendFormat("; Head: {0}", Head);
            if (Personnel.HasValue)
                sb.AppendFormat("; Personnel: {0}", Personnel);
            if (Casualties.HasValue)
                sb.AppendFormat("; Casualties: {0}", Casualties);
            if (Value.HasValue)
                sb.AppendFormat("; Value: {0}", Value);
            return sb.ToString().TrimStart(';', ' ');
        }
    }

    /// <summary>
    /// A category bucket of objects of interest that can be enumerated directly and reports
    /// personnel and casualty totals through ReportHelper.
    /// </summary>
    public class ObjectsOfInterestGroup : IEnumerable<ObjectOfInterestInfo>
    {
        /// <summary>
        /// Uses LINQ GroupBy, so grouping is deferred until the result is enumerated, and each
        /// group's Objects is the grouping itself; objects with a null Category form their own
        /// group.
        /// </summary>
        public static IEnumerable<ObjectsOfInterestGroup> GroupByCategory(IEnumerable<ObjectOfInterestInfo> objectsOfInterest)
        {
            return objectsOfInterest.GroupBy(objectOfInterest => objectOfInterest.Category)
                .Select(group => new ObjectsOfInterestGroup(group.Key, group));
        }

        public string Category { get; set; }
        public IEnumerable<ObjectOfInterestInfo> Objects { get; set; }
        /// <summary>
        /// Enumerates Objects on each read, so with a deferred sequence the work repeats every
        /// call.
        /// </summary>
        public int Count { get { return Objects.Count(); } }

        /// <summary>
        /// Delegates to ReportHelper.CalculateTotal with a selector for Personnel; the IsExact
        /// properties below make the matching ReportHelper.IsExactTotal calls.
        /// </summary>
        public int? TotalPersonnel { get { return ReportHelper.CalculateTotal(Objects, objectOfInterest => objectOfInterest.Personnel); } }
        public int? TotalCasualties { get { return ReportHelper.CalculateTotal(Objects, objectOfInterest => objectOfInterest.Casualties); } }

        public bool IsExactTotalPersonnel { get { return ReportHelper.IsExactTotal(Objects, objectOfInterest => objectOfInterest.Personnel); } }
        public bool IsExactTotalCasualties { get { return ReportHelper.IsExactTotal(Objects, objectOfInterest => objectOfInterest.Casualties); } }

        public ObjectsOfInterestGroup() { }

        public ObjectsOfInterestGroup(string category, IEnumerable<ObjectOfInterestInfo> objects)
        {
            this.Category = category;
            this.Objects = objects;
        }

        public string ToString()
        {
            return string.Format("{0}: Count={1}", Category, Objects.Count());
        }

        /// <summary>
        /// Both enumerators hand out the enumerator of Objects, so a foreach over the group walks
        /// its objects.
        /// </summary>
        public IEnumerator<ObjectOfInterestInfo> GetEnumerator()
        {
            return Objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Objects.GetEnumerator();
        }
    }

    /// <summary>
    /// Read-only wrapper around one Operation used to list what the operation needs.
    /// </summary>
    public class OperationInfo
    {
        public Operation Operation { get; }

        /// <summary>
        /// Builds a new list on every read, in a fixed order: forces and equipment, resources, then
        /// synthetic entries for amount, cycle count, cycle duration and total duration. Returns
        /// null when there is no Operation.
        /// </summary>
        public IEnumerable<Resource> ResourcesForcesAndEquipment
        {
            get
            {
                if (Operation is null)
                    return null;
                var resources = new List<Resource>();
                if (Operation.ForcesAndEquipment != null)
                    resources.AddRange(Operation.ForcesAndEquipment);
                if (Operation.Resources != null)
                    resources.AddRange(Operation.Resources);

                // The operation's amount is added as a ResourceAmount whose type carries the
                // operation's Units, so it shows up alongside the real resources.
                if (Operation.Amount.HasValue)
                    resources.Add(new ResourceAmount
                    {
                        Type = new ResourceType { Name = "Объём работы", Units = Operation.Units },
                        Amount = Operation.Amount.Value
                    });

                // Cycle count and cycle length exist only on CyclicOperation, so they are added
                // only for that subtype.
                if (Operation is CyclicOperation)
                {
                    var cyclicOperation = (CyclicOperation)Operation;
                    if (cyclicOperation.NumCycles.HasValue)
                        resources.Add(new ResourceAmount
                        {
                            Type = new ResourceType { Name = "Циклы" },
                            Amount = cyclicOperation.NumCycles.Value
                        });
                    // TimeSpan values become hours, so a 90-minute cycle is stored as Amount 1.5
                    // with units "ч".
                    if (cyclicOperation.CycleDuration.HasValue)
                        resources.Add(new ResourceAmount
                        {
                            Type = new ResourceType { Name = "Длительность цикла", Units = "ч" },
                            Amount = cyclicOperation.CycleDuration.Value.TotalHours
                        });
                }

                if (Operation.Duration.HasValue)
                    resources.Add(new ResourceAmount
                    {
                        Type = new ResourceType { Name = "Длительность операции", Units = "ч" },
                        Amount = Operation.Duration.Value.TotalHours
                    });

                return resources;
            }
        }

        public OperationInfo(Operation operation)
        {
            this.Operation = operation;
        }

        /// <summary>
        /// Needs a non-null Operation. The amount is followed directly by its units, so amount 12
        /// with units "m" gives "12m", and a 150-minute duration gives "2.5 ч".
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(Operation.Name))
                sb.Append(Operation.Name);
            if (Operation.Amount.HasValue)
            {
                if (sb.Length > 0)
                    sb.Append("; ");
                sb.AppendFormat("{0}", Operation.Amount);
                if (!string.IsNullOrEmpty(Operation.Units))
                    sb.Append(Operation.Units);
            }
            if (Operation.Duration.HasValue)
            {
                if (sb.Length > 0)
                    sb.Append("; ");
                sb.AppendFormat("{0:0.#} ч", Operation.Duration.Value.TotalHours);
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// A named value for the report whose constructor splits a trailing units suffix off its
    /// description.
    /// </summary>
    public class ParameterInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public object Value { get; set; }
        public string Units { get; set; }

        /// <summary>
        /// The last comma separates units when it and what follows are under 10 characters: "Depth,
        /// m" has length 8 and its comma at 5, so Description is "Depth" and Units is "m".
        /// Otherwise Units is "". A null description leaves both null.
        /// </summary>
        public ParameterInfo(string description, object value)
        {
            if (description != null)
            {
                var unitsIndex = description.LastIndexOf(',');
                if (unitsIndex != -1 && (description.Length - unitsIndex) < 10)
                {
                    this.Description = description.Substring(0, unitsIndex);
                    this.Units = description.Substring(unitsIndex + 1).Trim();
                }
                else
                {
                    this.Description = description;
                    this.Units = "";
                }
            }
            // A boxed int equal to int.MinValue is treated as no value, so Value stays null for it
            // as well as for null.
            if(value != null && !value.Equals(int.MinValue))
                this.Value = value;
        }

        public override string ToString()
        {
            // Gives "Name; Description; Value; Units", leaving out Name and Units when they are
            // empty.
            var s = string.IsNullOrEmpty(Name) ? "" : Name + "; ";
            s += string.Format("{0}; {1}", Description, Value);
            if (!string.IsNullOrEmpty(Units))
                s += "; " + Units;
            return s;
        }
    }

    /// <summary>
    /// The localities of one district with summed population, casualties and building counts.
    /// </summary>
    public class PopulatedLocalityGroupByDestrict
    {
        public PopulatedLocalityInfo[] PopulatedLocalities { get; set; }
        public string Destrict { get; set; }
        public string Order { get; set; }

        public string TotalPopulation
        {
            get
            {
                var total = 0;
                var isExact = true;
                foreach (var populatedLocality in PopulatedLocalities)
                {
                    if (populatedLocality.Population.HasValue)
                        total += populatedLocality.Population.Value;
                    else
                        isExact = false;

                    // A locality whose own population is only a minimum also makes the district
                    // total a minimum; the casualty and building totals don't check this flag.
                    if (!populatedLocality.IsExactValue)
                        isExact = false;
                }
                return _FormatNumberOfPeople(total, isExact);
            }
        }

        public string TotalCasualties
        {
            get
            {
                var total = 0;
                var isExact = true;
                foreach (var populatedLocality in PopulatedLocalities)
                {
                    if (populatedLocality.Casualties.HasValue)
                        total += populatedLocality.Casualties.Value;
                    else
                        isExact = false;
                }
                return _FormatNumberOfPeople(total, isExact);
            }
        }

        /// <summary>
        /// Distance and Value come from the first locality only and are null when the array is
        /// empty.
        /// </summary>
        public double? Distance
        {
            get { return PopulatedLocalities.FirstOrDefault()?.Distance; }
        }

        public double? Value
        {
            get { return PopulatedLocalities.FirstOrDefault()?.Value; }
        }
        /// <summary>
        /// Uses the people formatter for building counts too, so a locality with no count gives a
        /// "≥" total or null.
        /// </summary>
        public string TotalBuildings
        {
            get
            {
                var total = 0;
                var isExact = true;
                foreach (var populatedLocality in PopulatedLocalities)
                {
                    if (populatedLocality.TotalBuildings.HasValue)
                        total += populatedLocality.TotalBuildings.Value;
                    else
                        isExact = false;
                }
                return _FormatNumberOfPeople(total, isExact);
            }
        }

        private string _FormatNumberOfPeople(int numberOfPeople, bool isExact)
        {
            if (numberOfPeople > 0)
                return isExact ? numberOfPeople.ToString() : string.Format("≥{0}", numberOfPeople);
            else if (isExact)
                return "0";
            return null;
        }
    }

    /// <summary>
    /// A settlement with distance, travel time and building count; ToString prints only name,
    /// district, category and the population figures.
    /// </summary>
    public class PopulatedLocalityInfo : AddressObjectInfo
    {
        public string Name { get; set; }
        public string FullName { get; set; }
        public string Category { get; set; }
        public double? Distance { get; set; }
        public TimeSpan? Time { get; set; }
        public int? TotalBuildings { get; set; }
        public string Order { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(Name))
                sb.Append(Name);
            if (!string.IsNullOrEmpty(Destrict))
                sb.AppendFormat("; Destrict: {0}", Destrict);
            if (!string.IsNullOrEmpty(Category))
                sb.AppendFormat("; Category: {0}", Category);
            if (Population.HasValue)
                sb.AppendFormat("; Population: {0}", Population);
            if (Casualties.HasValue)
                sb.AppendFormat("; Casualties: {0}", Casualties);
            if (Value.HasValue)
                sb.AppendFormat("; Value: {0}", Value);
            return sb.ToString().TrimStart(';', ' ');
        }
    }
}
