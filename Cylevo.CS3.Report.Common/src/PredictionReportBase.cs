/*
 * Holds the data shown in a prediction report and turns it into display values. Setters sort and
 * group the raw lists, and read-only properties sum them into counts formatted as strings. Each
 * Total property returns "-" when its list is absent, the plain sum when every item has a value,
 * and a "≥" prefix when any item is unknown, using FormatNumberOfPeople. Location accepts
 * coordinates only within fixed bounds and is formatted through ReportHelper. PrepareImage builds
 * a WMS map request around a union of WKT geometries, using CommonSettings, and returns the
 * fetched map; PrepareMapSnapshot and PrepareWarningZoneImage do nothing here.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Provider.Wms;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Configurations.Reports;
using Cylevo.CS3;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Operations;

namespace Cylevo.CS3.Report.Common
{
    /// <summary>
    /// Обобщенный отчет, который описывает моделирование
    /// </summary>
    public abstract class PredictionReportBase : ReportBase
    {
        #region Static Fields

        /// <summary>
        /// Coordinates outside these bounds are rejected by SetLocation. Longitude allows ±200
        /// rather than ±180, and ReportHelper folds values beyond ±180 back into range when
        /// formatting, so 190 is shown as 170° west.
        /// </summary>
        private const double MIN_LONGITUDE = -200D;
        private const double MAX_LONGITUDE = +200D;
        private const double MIN_LATITUDE = -90D;
        private const double MAX_LATITUDE = +90D;
        /// <summary>
        /// Default factor for growing the geometry extent in PrepareImage when the snapshot options
        /// give none; the two size constants are the fallback pixel height and width of the WMS
        /// request.
        /// </summary>
        private const double SCALE_EXTENT = 1.1;
        private const int HEIGTH_MAP_SNAPSHOT = 1500;
        private const int WIDTH_MAP_SNAPSHOT = 2000;
        
        #endregion

        /// <summary>
        /// Backing field for AccidentDateTime, which stores null in place of DateTime.MinValue.
        /// </summary>
        private DateTime? _AccidentDateTime;

        #region Static Properties
        /// <summary>
        /// Добавление полного дуба записи файла данных (Например *.xml, InputData.xml, InputData.json).
        /// </summary>
        public static bool IsDebugSaveTask { get; set; }

        #endregion

        #region Public Properties

        /// <summary>
        /// Дата формирования отчета.
        /// </summary>
        public DateTime ReportDate { get; private set; } = DateTime.Now;
        /// <summary>
        /// Погода
        /// </summary>
        public Weather? Weather { get; protected set; }
        /// <summary>
        /// Описание аварии
        /// </summary>
        public string? AccidentDescription { get; protected set; }
        /// <summary>
        /// Географические координаты
        /// </summary>
        public string? Location { get; protected set; }
        /// <summary>
        /// Время
        /// </summary>
        public TimeSpan? TimeAfterAccident { get; protected set; }
        /// <summary>
        /// Дата и время аварии по местному времени (без учета временного пояса)
        /// </summary>
        public DateTime? AccidentDateTime
        {
            get
            {
                return _AccidentDateTime;
            }
            protected set
            {
                // DateTime.MinValue is treated as no value, so an unset date from a data source
                // yields null and PredictionDateTime stays null as well.
                if (value == default(DateTime?) || value == DateTime.MinValue)
                {
                    _AccidentDateTime = null;
                }
                else
                {
                    _AccidentDateTime = value;
                }
            }
        }
        /// <summary>
        /// Дата и время, на которое была выполнено моделирование
        /// </summary>
        public DateTime? PredictionDateTime
        {
            get
            {
                // Both parts are needed; an accident at 10:00 with 2 hours after it gives 12:00 on
                // the same day.
                if (TimeAfterAccident != null && AccidentDateTime != null)
                {
                    return AccidentDateTime + TimeAfterAccident;
                }
                return null;
            }
        }

        /// <summary>
        /// Снимок карты.
        /// </summary>
        public object? MapImage { get; protected set; }
        /// <summary>
        /// Снимок карты с зоной поражения.
        /// </summary>
        public object? WarningZoneImage { get; protected set; }


        /// <summary>
        /// Операции
        /// </summary>
        public OperationInfo[]? Operations { get; protected set; }
        /// <summary>
        /// Населенные пункты
        /// </summary>
        public PopulatedLocalityInfo[]? PopulatedLocalities { get; private set; }
        /// <summary>
        /// Объекты, представляющие интерес
        /// </summary>
        public ObjectOfInterestInfo[]? ObjectsOfInterest { get; private set; }
        /// <summary>
        /// Объекты, представляющие интерес
        /// </summary>
        public ObjectsOfInterestGroup[]? ObjectGroups { get; private set; }
        /// <summary>
        /// Населенные пункты в разрезе районов
        /// </summary>
        public PopulatedLocalityGroupByDestrict[]? PopulatedLocalityGroupsByDestrict { get; private set; }
        /// <summary>
        /// Здания в разрезе улиц
        /// </summary>
        public StreetsGroupByPopulatedLocality[]? StreetsGroupsByPopulatedLocality { get; private set; }
        /// <summary>
        /// Источники выброса
        /// </summary>
        public HazardousSourceInfo[]? HazardousSources { get; private set; }
        /// <summary>
        /// Сирены
        /// </summary>
        public SirenInfo[]? Sirens { get; private set; }
        /// <summary>
        /// Объекты, попавшие в зону поражения
        /// </summary>
        public PopulatedLocalityInfo[]? ObjectsInWarningZone { get; private set; }
        /// <summary>
        /// Объекты, попавшие в зону поражения, в разрезе районов
        /// </summary>
        public PopulatedLocalityGroupByDestrict[]? ObjectsInWarningZoneGroupsByDestrict { get; private set; }
        /// <summary>
        /// Название учреждения
        /// </summary>
        public string? OperatorName { get; set; }

        /// <summary>
        /// Количество населенных пунктов
        /// </summary>
        public string TotalLocalities
        {
            get
            {
                // No list at all gives "-", while an empty list gives "0" because the sum is zero
                // and the count stays exact.
                if (PopulatedLocalities == null)
                {
                    return "-";
                }
                return PopulatedLocalities.Length.ToString();
            }
        }
        /// <summary>
        /// Количество объектов, представляющих интерес
        /// </summary>
        public string TotalObjectsOfInterest
        {
            get
            {
                if (ObjectsOfInterest == null)
                {
                    return "-";
                }
                return ObjectsOfInterest.Length.ToString();
            }
        }
        /// <summary>
        /// Количество населения
        /// </summary>
        public string TotalPopulation
        {
            get
            {
                if (PopulatedLocalities == null)
                {
                    return "-";
                }
                // A locality with no population adds nothing and marks the total inexact, as does
                // a locality whose IsExactValue is false; populations 100, unknown and 50 give
                // "≥150".
                int numberOfPeople = 0;
                bool isExact = true;
                foreach (var locality in PopulatedLocalities)
                {
                    if (locality.Population != null)
                    {
                        numberOfPeople += locality.Population.Value;
                    }
                    else
                    {
                        isExact = false;
                    }

                    if (!locality.IsExactValue)
                    {
                        isExact = false;
                    }
                }
                return FormatNumberOfPeople(numberOfPeople, isExact);
            }
        }
        /// <summary>
        /// Общее количество пострадавших
        /// </summary>
        public string TotalCasualties
        {
            get
            {
                if (PopulatedLocalities == null)
                {
                    return "-";
                }
                // Unknown casualties mark the total inexact; if every locality is unknown the sum
                // is 0 and FormatNumberOfPeople returns null instead of a string.
                int numberOfPeople = 0;
                bool isExact = true;
                foreach (var locality in PopulatedLocalities)
                {
                    if (locality.Casualties != null)
                    {
                        numberOfPeople += locality.Casualties.Value;
                    }
                    else
                    {
                        isExact = false;
                    }
                }
                return FormatNumberOfPeople(numberOfPeople, isExact);
            }
        }
        /// <summary>
        /// Количество персонала на объектах, представляющих интерес
        /// </summary>
        public string TotalPersonnel
        {
            get
            {
                if (ObjectsOfInterest == null)
                {
                    return "-";
                }
                // SetObjectsOfInterest replaces a personnel count of zero with null, so an object
                // with zero staff counts as unknown here and turns the total into a "≥" value.
                int numberOfPeople = 0;
                bool isExact = true;
                foreach (var objectOfInterest in ObjectsOfInterest)
                {
                    if (objectOfInterest.Personnel != null)
                    {
                        numberOfPeople += objectOfInterest.Personnel.Value;
                    }
                    else
                    {
                        isExact = false;
                    }
                }
                return FormatNumberOfPeople(numberOfPeople, isExact);
            }
        }
        /// <summary>
        /// Количество зданий в зоне поражения
        /// </summary>
        public string TotalBuildingInWarningZone
        {
            get
            {
                if (ObjectsInWarningZone == null)
                {
                    return "-";
                }
                // Counts buildings, not people, but uses the same formatting rule.
                int numberOfBuildings = 0;
                bool isExact = true;

                foreach (var objectInWarningZone in ObjectsInWarningZone)
                {
                    if (objectInWarningZone.TotalBuildings != null)
                    {
                        numberOfBuildings += objectInWarningZone.TotalBuildings.Value;
                    }
                    else
                    {
                        isExact = false;
                    }
                }

                return FormatNumberOfPeople(numberOfBuildings, isExact);
            }
        }

        /// <summary>
        /// Количество населения в зоне поражения
        /// </summary>
        public string TotalPopulationInWarningZone
        {
            get
            {
                if (ObjectsInWarningZone == null)
                {
                    return "-";
                }
                // Same summing rule as TotalPopulation but without the IsExactValue check.
                int numberOfPeople = 0;
                bool isExact = true;
                foreach (var objectInWarningZone in ObjectsInWarningZone)
                {
                    if (objectInWarningZone.Population != null)
                    {
                        numberOfPeople += objectInWarningZone.Population.Value;
                    }
                    else
                    {
                        isExact = false;
                    }
                }

                return FormatNumberOfPeople(numberOfPeople, isExact);
            }
        }
        /// <summary>
        /// Общее количество зданий в населенных пунктах
        /// </summary>
        public string TotalBuildings
        {
            get
            {
                if (PopulatedLocalities == null)
                {
                    return "-";
                }
                // Summed over all populated localities, not only those in the warning zone.
                int numberOfBuildings = 0;
                bool isExact = true;
                foreach (var locality in PopulatedLocalities)
                {
                    if (locality.TotalBuildings != null)
                    {
                        numberOfBuildings += locality.TotalBuildings.Value;
                    }
                    else
                    {
                        isExact = false;
                    }
                }
                return FormatNumberOfPeople(numberOfBuildings, isExact);
            }
        }
        /// <summary>
        /// Количество населенных пунктов
        /// </summary>
        public string? TotalSettlements { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Установить снимок карты
        /// </summary>
        public void SetMapImage(object? mapImage)
        {
            MapImage = mapImage;
        }
        /// <summary>
        /// Установить операции
        /// </summary>
        public virtual void SetOperations(IEnumerable<Operation>? operations)
        {
            // A null argument leaves any earlier Operations untouched; otherwise each operation is
            // wrapped in a new OperationInfo.
            if (operations is not null)
            {
                Operations = operations.Select(operation => new OperationInfo(operation)).ToArray();
            }
        }
        /// <summary>
        /// Установить населенные пункты
        /// </summary>
        public void SetPopulatedLocalities(IEnumerable<PopulatedLocalityInfo> populatedLocalities)
        {
            // Sorts by Order and then Name; a null argument throws from LINQ. The sorted array is
            // grouped next, so the first item of each district group holds the district's Order
            // that comes first in this sort.
            PopulatedLocalities = populatedLocalities.OrderBy(locality => locality.Order).ThenBy(locality => locality.Name).ToArray();
            // Districts are ordered by that Order and then by district name, while localities
            // inside a group are re-sorted by name alone. For example, districts with Orders 2 and
            // 1 are listed with 1 first, each with its localities in alphabetical order.
            PopulatedLocalityGroupsByDestrict = PopulatedLocalities
                .GroupBy(locality => locality.Destrict)
                .Select(group => new PopulatedLocalityGroupByDestrict
                {
                    Destrict = group.Key,
                    Order = group.FirstOrDefault()?.Order,
                    PopulatedLocalities = group.OrderBy(locality => locality.Name).ToArray(),
                })
                .OrderBy(group => group.Order)
                .ThenBy(group => group.Destrict)
                .ToArray();

        }

        /// <summary>
        /// Установить список зданий.
        /// </summary>
        /// <param name="buildings"></param>
        public void SetBuildings(IEnumerable<BuildingInfo> buildings)
        {
            // Groups buildings first by locality and then by street. Localities are sorted by key,
            // but streets keep the order in which they first appear and buildings keep their input
            // order.
            StreetsGroupsByPopulatedLocality =
                buildings.GroupBy(building => building.PopulatedLocality)
                .Select(group => new StreetsGroupByPopulatedLocality
                {
                    PopulatedLocality = group.Key,
                    Streets = group.GroupBy(building => building.Street)
                .Select(groupByStreet => new BuildingsGroupByStreet
                {
                    Street = groupByStreet.Key,
                    Buildings = groupByStreet.ToArray()
                }
                    ).ToArray()
                })
                .OrderBy(group => group.PopulatedLocality)
                .ToArray();
        }

        /// <summary>
        /// Установить объекты, представляющие интерес
        /// </summary>
        public void SetObjectsOfInterest(IEnumerable<ObjectOfInterestInfo> objectsOfInterest)
        {
            // Sorted by Name; the array holds the caller's objects themselves, so setting
            // Personnel to null below changes them for the caller too.
            ObjectsOfInterest = objectsOfInterest.OrderBy(objectOfInterest => objectOfInterest.Name).ToArray();
            foreach (var objectOfInterest in ObjectsOfInterest)
            {
                // A zero personnel count is stored as null.
                if (objectOfInterest.Personnel == 0)
                {
                    objectOfInterest.Personnel = null;
                }
            }
        }

        /// <summary>
        /// Установить сгруппированные объекты, представляющие интерес
        /// </summary>
        /// <param name="objectsOfInterest"></param>
        public void SetGroupedObjectsOfInterest(IEnumerable<ObjectOfInterestInfo> objectsOfInterest)
        {
            // Grouping is done by ObjectsOfInterestGroup.GroupByCategory and does not touch
            // ObjectsOfInterest, so the two setters are called separately.
            ObjectGroups = ObjectsOfInterestGroup.GroupByCategory(objectsOfInterest).ToArray();
        }

        /// <summary>
        /// Установить источники выброса
        /// </summary>
        /// <param name="hazardousSources"></param>
        public void SetHazardousSources(IEnumerable<HazardousSourceInfo> hazardousSources)
        {
            // Copies the sequence into an array once, so a lazy query is evaluated here.
            HazardousSources = hazardousSources.ToArray();
        }

        /// <summary>
        /// Установить сирены
        /// </summary>
        /// <param name="sirenes"></param>
        public void SetSirens(SirenInfo[] sirenes)
        {
            // Stores the caller's array itself, so later changes to that array show in the report.
            Sirens = sirenes;
        }

        /// <summary>
        /// Установить объекты, попавшие в зону поражения
        /// </summary>
        public void SetObjectsInWarningZone(IEnumerable<PopulatedLocalityInfo> objectsInWarningZone)
        {
            // This sorts and groups the same way as SetPopulatedLocalities.
            ObjectsInWarningZone = objectsInWarningZone.OrderBy(locality => locality.Order).ThenBy(locality => locality.Name).ToArray();
            ObjectsInWarningZoneGroupsByDestrict = ObjectsInWarningZone
                .GroupBy(locality => locality.Destrict)
                .Select(group => new PopulatedLocalityGroupByDestrict
                {
                    Destrict = group.Key,
                    Order = group.FirstOrDefault()?.Order,
                    PopulatedLocalities = group.OrderBy(locality => locality.Name).ToArray(),
                })
                .OrderBy(group => group.Order)
                .ThenBy(group => group.Destrict)
                .ToArray();

        }

        /// <summary>
        /// Установить снимок карты с зоной поражения
        /// </summary>
        public void SetWarningZoneImage(object? image)
        {
            WarningZoneImage = image;
        }
        /// <summary>
        /// Установить общее кол-во населенных пунктов
        /// </summary>
        public void SetTotalSettlements(int? totalSettlements, bool isExactValue = true)
        {
            // A null count leaves any earlier TotalSettlements in place; 0 with isExactValue false
            // is stored as null.
            if (totalSettlements != null)
            {
                TotalSettlements = FormatNumberOfPeople(totalSettlements.Value, isExactValue);
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Установить координаты
        /// </summary>
        protected void SetLocation(PointD point)
        {
            // PointD carries X as longitude and Y as latitude, so the order is swapped for the
            // overload below.
            SetLocation(point.Y, point.X);
        }
        /// <summary>
        /// Установить координаты
        /// </summary>
        protected void SetLocation(double latitude, double longitude)
        {
            // Out-of-range input only writes trace warnings and leaves Location as it was; each
            // axis is checked separately, so both warnings can appear.
            if (latitude < MIN_LATITUDE || latitude > MAX_LATITUDE ||
                longitude < MIN_LONGITUDE || longitude > MAX_LONGITUDE)
            {
                if (latitude < MIN_LATITUDE || latitude > MAX_LATITUDE)
                {
                    Trace.TraceWarning("Широта эпицентра выходит за допустимые пределы");
                }

                if (longitude < MIN_LONGITUDE || longitude > MAX_LONGITUDE)
                {
                    Trace.TraceWarning("Долгота эпицентра выходит за допустимые пределы");
                }
            }
            else
            {
                // For example, latitude -33.5 and longitude 151.25 become "33°30'00.000" ЮШ;
                // 151°15'00.000" ВД".
                Location = $"{ReportHelper.FormatLatitude(latitude)}; {ReportHelper.FormatLongitude(longitude)}";
            }
        }
        /// <summary>
        /// Установить координаты
        /// </summary>
        protected void SetLocation(string location)
        {
            Location = location;
        }

        /// <summary>
        /// Преобразовать количество людей в строку.
        /// </summary>
        /// <param name="numberOfPeople">Количество людей</param>
        /// <param name="isExact">Признак, указывающий, что количество точное, иначе >=</param>
        protected string FormatNumberOfPeople(int numberOfPeople, bool isExact)
        {
            // A positive exact count gives the number and a positive inexact one gives "≥" and the
            // number. Zero or less gives "0" when exact and null when inexact, so a negative sum
            // is never shown as itself.
            if (numberOfPeople > 0)
            {
                if (isExact)
                {
                    return $"{numberOfPeople}";
                }
                else
                {
                    return $"≥{numberOfPeople}";
                }
            }
            else
            {
                if (isExact)
                {
                    return "0";
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Подготовить снимок.
        /// </summary>
        protected object? PrepareImage(IEnumerable<string> wkt, int coordSystemCode, Guid id, MapSnapshot mapSnapshotOptions)
        {
            // All WKT strings are parsed and merged into one geometry, which is then moved from
            // the given coordinate system to code 3857 before its extent is taken.
            var primitive = PrimitiveOp.Union(wkt.Select(z => Primitive.FromWkt(z)));
            primitive = Transform(primitive, coordSystemCode, 3857);

            // The id filter is always first, followed by the comma-separated filters from the
            // options with empty entries dropped; for example "a=1,,b=2" adds two.
            var filters = new List<string>
            {
                $"solutionpackageid={id}",
            };
            foreach (var filter in mapSnapshotOptions.Filter.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                filters.Add(filter);
            }

            // The size name is looked up in the report settings; a null result falls back to 1500
            // by 2000 pixels below.
            var mapImageSize = CommonSettings.Instance.ReportSettings.GetSize(mapSnapshotOptions.Size);

            var idArr = mapSnapshotOptions.Layers.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // Each layer id from the options is mapped through the report settings, and the
            // results are joined again with commas.
            string layers = string.Join(",", idArr.Select(layer => CommonSettings.Instance.ReportSettings.GetMapLayer(layer)));
            var extent = primitive.Extent;
            // The extent is grown by ScaleExtent, or by 1.1 when that is absent, so the geometry
            // has a margin around it.
            extent = ExtentF.Scale(extent, (float)(mapSnapshotOptions?.ScaleExtent ?? SCALE_EXTENT));

            var builder = new MapRequestBuilder(new Uri(CommonSettings.Instance.ReportSettings.WMSServiceURI));
            builder.Layers = layers;
            builder.BoundingBox = extent.ToWMSExtent();
            builder.Srs = $"EPSG:{extent.CoordinateSystemCode}";
            builder.Height = mapImageSize?.Heigth ?? HEIGTH_MAP_SNAPSHOT;
            builder.Width = mapImageSize?.Width ?? WIDTH_MAP_SNAPSHOT;
            foreach (var filter in filters)
            {
                builder.Filters.Add(filter);
            }
            // Returns whatever the builder's GetMap yields, typed as object so it can be stored in
            // the image properties.
            return builder.GetMap();
        }

        public Primitive Transform(Primitive primitive, int sourceCoordSystemCode, int targetCoordSystemCode)
        {
            var transformedPrimitive = primitive;
            // Equal codes skip the transformation and return the same primitive instance.
            if (sourceCoordSystemCode != targetCoordSystemCode)
            {
                var geoTransform = GeoTransform.FromCodes(sourceCoordSystemCode, targetCoordSystemCode);
                transformedPrimitive = primitive.Transform(geoTransform);
            }
            return transformedPrimitive;
        }
        #endregion
        /// <summary>
        /// Сформировать снимок карты.
        /// </summary>
        public virtual void PrepareMapSnapshot(Guid id)
        {
        }

        /// <summary>
        /// Сформировать снимок зоны поражения.
        /// </summary>
        public virtual void PrepareWarningZoneImage(Guid id, WarningZone warningZone)
        {
        }
    }
}
