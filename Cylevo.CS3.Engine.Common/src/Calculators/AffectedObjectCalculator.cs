using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Common.Helpers;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Model.Common;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Threading;

namespace Cylevo.CS3.Engine.Common.Calculators
{
    /// <summary>
    /// Each Calculate call reassigns _idList and _allHouses, and both helpers write to them, so two
    /// calls running at the same time on one instance would share that state.
    /// </summary>
    public class AffectedObjectCalculator
    {
        /// <summary>
        /// Semantic key under which GetIntersection is asked to store each object's unclipped
        /// geometry. Calculate also stores the zone itself under this key for the
        /// outside-settlement case. PrepareAffectedObject and CalculateChildren read it back to
        /// compute what share of a settlement's area lies inside the zone.
        /// </summary>
        private const string FULL_GEOMETRY_FIELD_NAME = "OriginalGeometry";
        /// <summary>
        /// Group name used by the MOLayerName grouping when a property set has no settlement layer,
        /// so every outside-settlement node of such sets ends up under one parent.
        /// </summary>
        private const string OUTSIDE_LOCALITY = "<Здания вне границ населённых пунктов>";
        private readonly IGeoService _geoService;
        /// <summary>
        /// Maps an object type to the ids of the buildings already turned into records during the
        /// current Calculate call. PrepareAffectedObject checks and fills it so that a building
        /// intersecting several settlements is reported only once. It is null until the first
        /// Calculate call.
        /// </summary>
        private Dictionary<string, List<string>> _idList;
        /// <summary>
        /// This accumulates building footprints across settlements within one Calculate call.
        /// Calculate resets it together with _idList.
        /// </summary>
        private Primitive _allHouses = new Primitive(GeometryType.MultiPolygon,
                0);

        /// <summary>
        /// The geo service is taken from configuration when the object is built. The property list
        /// starts empty, so Calculate returns an empty list until property sets are added.
        /// </summary>
        public AffectedObjectCalculator()
        {
            _geoService = ProviderHelpers.GeoServiceFromConfig();
            AffectedObjectCalculatorProperties = new List<AffectedObjectCalculatorProperties>();
        }

        /// <summary>
        /// Настройки для расчета пострадавших объектов
        /// </summary>
        public List<AffectedObjectCalculatorProperties> AffectedObjectCalculatorProperties { get; set; }

        /// <summary>
        /// Checked between layers, objects and steps. Left at its default, the token is never
        /// cancelled and the checks never throw. Once cancelled, an OperationCanceledException
        /// leaves Calculate and the partial results are lost.
        /// </summary>
        public CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// Осуществляет расчета населения для объектов в зоне ЧС.
        /// </summary>
        /// <param name="accidentDateTime">Дата начала ЧС</param>
        /// <param name="geometryFilter">Геометрия зоны ЧС</param>
        /// <param name="coordSystemCode">Код системы координат для интерпретации геометрии зоны ЧС, если не указана в geometryFilter</param>
        /// <returns>Коллекция объектов заинтересованности с численностью населения</returns>
        public List<AffectedObject> Calculate(DateTime accidentDateTime, Primitive geometryFilter, int? coordSystemCode = null)
        {
            var beginAffectedObject = new List<AffectedObject>();
            // Both shared fields are reset here, before the early return, so leftovers from a
            // previous call never leak into this one.
            _idList = new Dictionary<string, List<string>>();
            _allHouses = new Primitive(GeometryType.MultiPolygon, 0);
            // A null or empty zone returns the empty list before the coordinate system is checked,
            // so no ArgumentException is thrown for it.
            if (geometryFilter == null || geometryFilter.IsEmpty)
                return beginAffectedObject;
            
            // The geometry's own coordinate system code wins. The parameter is used only when that
            // code is 0, and it must be positive; otherwise an ArgumentException is thrown. Every
            // later query passes DefaultCS, so the zone has to be transformed into it first.
            if (geometryFilter.CoordinateSystemCode != default (int))            
                geometryFilter = _geoService.Transform(geometryFilter, geometryFilter.CoordinateSystemCode, CommonSettings.Instance.DefaultCS);
            else if (coordSystemCode != null && coordSystemCode > 0)            
                geometryFilter = _geoService.Transform(geometryFilter, (int)coordSystemCode, CommonSettings.Instance.DefaultCS);
            else 
                throw new ArgumentException("Не задан код системы координат", "coordSystemCode");            
            
            // Normalizes the zone in place before it is used for intersections and subtractions.
            PrimitiveOp.FullNormalize(geometryFilter);
            // Property sets run in list order, and the order matters because each set with a
            // settlement layer shrinks geometryFilter for the sets after it.
            foreach (var property in AffectedObjectCalculatorProperties)
            {
                var affectedPeopleString = property.AffectedPeopleBriefCalculator != null ? "и количество пострадавших " : string.Empty;

                List<MapObject> mapObjects = new List<MapObject>();
                // Without a settlement layer, the whole remaining zone becomes one
                // pseudo-settlement. Its Geometry and OriginalGeometry are the same primitive, so
                // the area share computed in PrepareAffectedObject compares equal areas.
                if (String.IsNullOrEmpty(property.SettlementLayerName))
                {
                    Trace.TraceInformation("Поиск объектов застройки вне населенных пунктов.");
                    var mapObject = new MapObject(geometryFilter);
                    mapObject.Semantics[CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.NameFieldName] = "Объекты вне границы населенного пункта";
                    mapObject.Semantics[FULL_GEOMETRY_FIELD_NAME] = geometryFilter;
                    mapObjects.Add(mapObject);
                }
                else
                {
                    Trace.TraceInformation("Поиск населенных пунктов в зоне ЧС по слою " + property.SettlementLayerName + ".");
                    // Each returned settlement carries its geometry clipped to the zone as
                    // Geometry and its full outline under FULL_GEOMETRY_FIELD_NAME.
                    mapObjects = _geoService.GetIntersection(property.SettlementLayerName, geometryFilter, CommonSettings.Instance.DefaultCS, originalGeometryFieldName: FULL_GEOMETRY_FIELD_NAME).ToList();
                }
                foreach (var mapObject in mapObjects)
                {
                    var name = mapObject.Semantics.TryGetValue<string>(CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.NameFieldName, "");
                    Trace.TraceInformation("Определяем численность зарегистрированного населения "
                        + affectedPeopleString + "в населенном пункте '" + name + "'.");

                    var affectedObject = PrepareAffectedObject(mapObject, property, accidentDateTime);
                    // Real settlements are always kept. The pseudo-settlement is kept only when
                    // PrepareAffectedObject found building children for it.
                    if (!string.IsNullOrEmpty(property.SettlementLayerName) || affectedObject.ChildObjects.Any())
                    {
                        //Для случая, если не указан слой с населенными пунктами и для сформированной зоны ЧС не найдено объектов застройки
                        //потери не подсчитываются, т.к. в зоне ЧС нет объектов, по которым можно определить их.
                        if (property.IncludeBuilding && property.IncludeLayerObjects)
                        {
                            Trace.TraceInformation("Определяем численность населения " + affectedPeopleString + "для объектов заинтересованности в границах населенного пункта '" + name + "'.");
                            // The predicate is true for objects whose id and type match a building
                            // child already on this node, and CalculateForObjectInZone skips
                            // those, so layer objects do not duplicate buildings. Only
                            // AffectedAddressObject results are appended.
                            var affectedObjects = this.CalculateForObjectInZone(mapObject.Geometry, accidentDateTime, property,
                                (id, objectType) => affectedObject.ChildObjects.Cast<AffectedAddressObject>().Any(c => string.Equals(c.ObjectType, objectType) && string.Equals(c.Id, id)));
                            affectedObject.AddChilds(affectedObjects.Where(o => o is AffectedAddressObject).Cast<AffectedAddressObject>().ToList());
                        }

                        if (property.AffectedPeopleBriefInOpenAreaCalculator != null)
                        {
                            Trace.TraceInformation("Определяем потери на открытой местности.");
                            CancellationToken.ThrowIfCancellationRequested();
                            //Для определения потерь на открытой местности определяем территорию не занятую ни одним объектом заинтересованности
                            var openArea = PrimitiveOp.Substruction(mapObject.Geometry, _allHouses);
                            affectedObject.AffectedPeopleInfo = property.AffectedPeopleBriefInOpenAreaCalculator(openArea, null, affectedObject.AffectedPeopleInfo);
                        }

                        if (!string.IsNullOrEmpty(property.MOLayerName))
                        {
                            //Для определения объектов застройки и объекта на открытой местности вне границ НП создаем объект заинтересованности (ГО) - Здания вне НП
                            string moName = OUTSIDE_LOCALITY;

                            // The name is looked up at the centre of the full settlement outline,
                            // not the clipped part. The first match's name is used, and when
                            // nothing is found moName becomes null, which then serves as a group
                            // name.
                            if (!string.IsNullOrEmpty(property.SettlementLayerName))
                            {
                                var settlementGeometry = (Primitive)mapObject.Semantics.TryGetValue(FULL_GEOMETRY_FIELD_NAME);
                                var point = PrimitiveFactory.Point(settlementGeometry.CoordinateSystemCode, PrimitiveOp.GetCenter(settlementGeometry));
                                var mos = _geoService.GetObjects(property.MOLayerName, point);
                                moName = mos.FirstOrDefault()?.Semantics.TryGetValue<string>(CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.NameFieldName, "");
                            }

                            // Nodes are grouped by name. The first node with a given name creates
                            // a Locality parent, and later nodes with the same name are appended
                            // to that parent.
                            var existedObject = beginAffectedObject.Cast<AffectedAddressObject>().SingleOrDefault(o => o.Name == moName);
                            if (existedObject == null)
                            {
                                existedObject = new AffectedAddressObject
                                {
                                    Name = moName,
                                    Type = AddressObjectType.Locality
                                };
                                existedObject.ChildObjects.Add(affectedObject);
                                beginAffectedObject.Add(existedObject);
                            }
                            else
                            {
                                existedObject.ChildObjects.Add(affectedObject);
                            }
                        }
                        else
                        {
                            // Without an MOLayerName, settlement nodes are returned as a flat
                            // list.
                            beginAffectedObject.Add(affectedObject);
                        }
                    }
                }

                // After a set with a settlement layer, the union of the full settlement outlines
                // is cut out of the zone. For example, if the zone covers settlements A and B plus
                // fields, a later set without a settlement layer then processes only the fields.
                if (mapObjects.Any() && !string.IsNullOrEmpty(property.SettlementLayerName))
                {
                    var vectors = mapObjects.Select(s => (Primitive)s.Semantics[FULL_GEOMETRY_FIELD_NAME]);
                    var buildingsUnion = PrimitiveOp.Union(vectors);
                    //Если был указан слой с населенными пунктами - из общей ЧСобласти исключаем ту часть, где найдены полигоны НП,
                    //поскольку на данной территории уже не требуется расчет объектов заинтересованности и они уже обработаны
                    geometryFilter = PrimitiveOp.Substruction(geometryFilter, buildingsUnion);
                }
            }
            // Returns either top-level grouping parents or settlement nodes, depending on each
            // set's MOLayerName.
            return beginAffectedObject;
        }

        /// <summary>
        /// Layer names come from ObjectsInZoneLayerName, split on ';' with empty entries dropped,
        /// so "a;;b" yields a and b. Objects of each layer that intersect geometry become Dwalling
        /// records with AffectedArea 1. Objects for which the predicate is true are skipped, and a
        /// null predicate skips every object, although their footprints still reach _allHouses. The
        /// method is public but writes to _allHouses, which only Calculate resets.
        /// </summary>
        public List<AffectedObject> CalculateForObjectInZone(Primitive geometry, DateTime dt, AffectedObjectCalculatorProperties property, Func<string, string, bool> affectedAddresserObjectContains)
        {
            var affectedPeopleString = property.AffectedPeopleBriefCalculator != null ? "и количество пострадавших " : string.Empty;
            var affectedObjectsList = new List<AffectedObject>();
            foreach (var layerName in CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.ObjectsInZoneLayerName.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                CancellationToken.ThrowIfCancellationRequested();
                Trace.WriteLine("Определяем численность населения " + affectedPeopleString + "для слоя '" + layerName + "'.");
                var mapObjectIntersected = _geoService.GetIntersection(layerName, geometry, CommonSettings.Instance.DefaultCS, originalGeometryFieldName: FULL_GEOMETRY_FIELD_NAME).ToArray();
                var mapObject = mapObjectIntersected.FirstOrDefault();
                if (mapObject != null)
                {
                    Trace.WriteLine(String.Format("Выбрано {0} объектов из слоя '{1}'.", mapObjectIntersected.Length, layerName));
                    foreach (var o in mapObjectIntersected)
                    {
                        CancellationToken.ThrowIfCancellationRequested();
                        var name = o.Semantics.TryGetValue<string>(CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.NameFieldName, string.Empty);
                        var address = o.Semantics.TryGetValue<string>(CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.AddressFieldName, string.Empty);
                        var idhouse = o.Semantics.TryGetValue<string>(CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.IdFieldName, string.Empty);
                        // The object type falls back to the layer name when the type field is
                        // absent. This type and the id together form the key used by the
                        // predicate.
                        var objectHouseType = o.Semantics.TryGetValue<string>(CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.ObjectTypeFieldName, layerName);
                        if (affectedAddresserObjectContains == null || affectedAddresserObjectContains(idhouse, objectHouseType))
                            continue;
                        int? population = null;
                        // The population source is decided by the first object of the layer. If
                        // that object's population field holds a GetPopulationByTime delegate, the
                        // delegate is called for every object o with dt; otherwise each object's
                        // own field is read. If the first object lacks the field, population stays
                        // null for the whole layer, and a null delegate result also stays null
                        // here.
                        if (mapObject.Semantics.TryGetValue(CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.PopulationFieldName) != null)
                        {
                            if (mapObject.Semantics[CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.PopulationFieldName] is GetPopulationByTime d)
                                population = d(o, dt);
                            else
                                population = o.Semantics.TryGetValue<int?>(CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.PopulationFieldName);
                        }

                        AffectedPeopleBrief affectedPeopleBrief = null;
                        // A casualty brief is produced only when a calculator is configured and
                        // the population is known.
                        if (property.AffectedPeopleBriefCalculator != null && population != null)
                            affectedPeopleBrief = property.AffectedPeopleBriefCalculator(o, population.Value);

                        AffectedAddressObject aao = new AffectedAddressObject
                        {
                            Id = idhouse,
                            Name = name,
                            Address = address,
                            PopulationInAccidentZone = population,
                            AffectedArea = 1,
                            AffectedPeopleInfo = affectedPeopleBrief,
                            Type = AddressObjectType.Dwalling,
                            ObjectType = objectHouseType
                        };

                        // The UpdateAffectedObject hook may replace the record, and its result is
                        // stored as returned.
                        affectedObjectsList.Add(property.UpdateAffectedObject != null ? property.UpdateAffectedObject(o, aao) : aao);
                    }
                    if (mapObjectIntersected.Length > 0)
                    {
                        // Only MultiPolygon geometries are unioned into _allHouses, so point or
                        // line objects do not reduce the open area. The clipped Geometry is used,
                        // not the stored full outline.
                        var arrPrimitive = mapObjectIntersected.Where(o => o.Geometry.GeometryType == GeometryType.MultiPolygon).Select(o => o.Geometry).ToArray();
                        if (arrPrimitive.Length > 0)
                            _allHouses = PrimitiveOp.Union(_allHouses, PrimitiveOp.Union(arrPrimitive));
                    }
                }
                else
                    Trace.WriteLine("выбрано 0 объектов из слоя '" + layerName + "'.");
            }

            return affectedObjectsList;
        }

        /// <summary>
        /// Builds the CityArea node for one settlement. Its AffectedArea is the share of the
        /// settlement lying inside the zone. Its children are building records when building-level
        /// counting applies. A settlement-wide figure scaled by the share is used when building
        /// counting does not run, when the settlement's UseBuildingFieldName value is 0, or when
        /// UseFullSettlementPopulation is set. It also adds building footprints to _allHouses for
        /// the open-area step.
        /// </summary>
        private Cylevo.CS3.Model.Common.AffectedAddressObject PrepareAffectedObject(MapObject settlement, AffectedObjectCalculatorProperties property, DateTime accidentDateTime)
        {
            CancellationToken.ThrowIfCancellationRequested();
            var nameCommon = settlement.Semantics.TryGetValue<string>(CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.NameFieldName, "");
            double commonArea = 0;
            var settlementGeometry = (Primitive)settlement.Semantics[FULL_GEOMETRY_FIELD_NAME];
            // A missing OriginalGeometry leaves commonArea at 0.
            if (settlementGeometry != null)
            {
                settlementGeometry.FastNormalize();
                // The share is the clipped area divided by the full area: with a 10 km² outline
                // and 4 km² inside the zone it is 0.4. FastNormalize changes the stored outline in
                // place, and a ratio above 1 is capped to 1.
                var areaGeometry = PrimitiveOp.GetArea(settlementGeometry);
                commonArea = PrimitiveOp.GetArea(settlement.Geometry) / areaGeometry;
                if (commonArea > 1)
                    commonArea = 1;
            }
            //Если УРП не указано - используем расчет по домам для всех населенных пунктов, если указан в 0 - пропускаем расчет по домам
            int? isUseBuilding = settlement.Semantics.TryGetValue<int?>(CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.UseBuildingFieldName);

            var totalPopulation = 0;
            var objects = new List<AffectedObject>();

            var mapObjectBuildings = new MapObject[0];
            var mapObjectIntersected = new MapObject[0];
            // Buildings are first queried against the clipped geometry. If none are found, a
            // second query against the full outline fills only mapObjectIntersected, which affects
            // only the decision below; the loop walks mapObjectBuildings, which stays empty in
            // that case. With IncludeBuilding off or no layer name, both arrays are empty and
            // building counting is off.
            if (property.IncludeBuilding && !string.IsNullOrEmpty(property.BuildingsLayerName))
            {
                mapObjectBuildings = _geoService.GetIntersection(property.BuildingsLayerName, settlement.Geometry, CommonSettings.Instance.DefaultCS, originalGeometryFieldName: FULL_GEOMETRY_FIELD_NAME).ToArray();
                if (mapObjectBuildings.Length == 0)
                    mapObjectIntersected = _geoService.GetIntersection(property.BuildingsLayerName, settlementGeometry, CommonSettings.Instance.DefaultCS, originalGeometryFieldName: FULL_GEOMETRY_FIELD_NAME).ToArray();
                else
                    mapObjectIntersected = mapObjectBuildings;
            }
            var mapObject = mapObjectIntersected.FirstOrDefault();
            // True as soon as any intersected building carries the population field at all,
            // whatever its value.
            var doNotHavePeopleInObjects = mapObjectIntersected.Any(o => o.Semantics.TryGetValue(CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.PopulationFieldName, out object people));
            // Building-level counting runs when at least one building was found and either some
            // building has a population field or density calculation is enabled in settings.
            bool calcPopFromDensity = mapObject != null && (doNotHavePeopleInObjects || CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.CalcPopulationFromDensity);

            //ADD:Подсчет потерь в домах (строениях), для далее расчета по населенным пунктам и соответственно при
            // вычислении потерь в населенных пунктах необходимо вычитать потери в домах.
            // роверяю на наличие полей с кол-вом населения в домах (строениях), если нет, то расчет по населенному пункту (FIELD_POPULATION_DWORLLING)

            if (calcPopFromDensity)
            {
                Trace.WriteLine(string.Format("Выбрано {0} домов.", mapObjectBuildings.Length));
                foreach (var o in mapObjectBuildings)
                {
                    CancellationToken.ThrowIfCancellationRequested();

                    var nameHouse = o.Semantics.TryGetValue<string>(CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.NameFieldName, string.Empty);
                    var address = o.Semantics.TryGetValue<string>(CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.AddressFieldName, string.Empty);
                    var idhouse = o.Semantics.TryGetValue<string>(CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.IdFieldName, string.Empty);
                    var objectHouseType = o.Semantics.TryGetValue<string>(CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.ObjectTypeFieldName, property.BuildingsLayerName);
                    // A building already recorded under the same type for an earlier settlement of
                    // this call is skipped with a warning.
                    if (_idList.Any(ot => string.Equals(ot.Key, objectHouseType) && ot.Value.Any(i => string.Equals(i, idhouse))))
                    {
                        Trace.TraceWarning($"Объект с идентификатором {idhouse} вид объекта {objectHouseType} уже добавлен в список ");
                        continue;
                    }
                    int? populationInHouse = null;
                    if (o.Semantics.TryGetValue(CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.PopulationFieldName) != null)
                    {
                        if (o.Semantics[CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.PopulationFieldName] is GetPopulationByTime d)
                            populationInHouse = d(o, accidentDateTime).GetValueOrDefault();
                        else
                            populationInHouse = o.Semantics.TryGetValue<int?>(CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.PopulationFieldName, null);
                    }

                    // Density counting applies to buildings whose population came out as 0 or
                    // is missing. A GetPopulationByTime delegate that returns null is turned into
                    // 0 above, so it also reaches this branch.
                    if ((populationInHouse == null || populationInHouse == 0) && CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.CalcPopulationFromDensity)
                    {
                        var checkResidental = o.Semantics.TryGetValue(CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.IsResidental.SourceFieldMapping);
                        // Only a mapped residential value that is a string parsing to the integer
                        // 1 qualifies; a missing field or any other value leaves the population as
                        // it was.
                        if (checkResidental != null && int.TryParse((string)CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.IsResidental.GetValue(checkResidental, null), out int residental) && residental == 1)
                        {
                            // Density is used as floor area per resident: population =
                            // ceil(fullArea / density), so 250 / 18 = 13.9 gives 14. With no
                            // stored area on a MultiPolygon, footprint × levels is used instead:
                            // 120 × 3 = 360 gives 20 at density 18. Levels below 1 count as 1. If
                            // density or area is not positive, nothing changes.
                            var density = settlement.Semantics.TryGetValue<double>(CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.PopulationDensityField);
                            var fullArea = o.Semantics.TryGetValue<double>(CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.FullAreaField);
                            if (fullArea == 0 && o.Geometry.GeometryType == GeometryType.MultiPolygon)
                            {
                                var levels = o.Semantics.TryGetValue<int>(CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.BuildingLevelField, 1);
                                if (levels < 1)
                                    levels = 1;
                                fullArea = AreaOp.CalcArea(o.Geometry) * levels;
                            }
                            if (density > 0 && fullArea > 0)
                                populationInHouse = (int)Math.Ceiling(fullArea / density);
                        }
                    }

                    AffectedPeopleBrief affectedPeopleBrief = null;
                    if (property.AffectedPeopleBriefCalculator != null && populationInHouse != null)
                        affectedPeopleBrief = property.AffectedPeopleBriefCalculator(o, populationInHouse.Value);

                    AffectedAddressObject aao = new AffectedAddressObject
                    {
                        Id = idhouse,
                        Name = string.IsNullOrEmpty(nameHouse) ? address : nameHouse,
                        Address = address,
                        PopulationInAccidentZone = populationInHouse,
                        AffectedArea = 1,
                        AffectedPeopleInfo = affectedPeopleBrief,
                        Type = AddressObjectType.Dwalling,
                        ObjectType = objectHouseType
                    };
                    // The id is recorded under its type even when the hook later alters the
                    // record, so later settlements skip this building.
                    if (_idList.ContainsKey(objectHouseType))
                    {
                        _idList[objectHouseType].Add(idhouse);
                    }
                    else
                    {
                        _idList[objectHouseType] = new List<string>() { idhouse };
                    }
                    if (property.UpdateAffectedObject != null)
                        aao = (AffectedAddressObject)property.UpdateAffectedObject(o, aao);
                    objects.Add(aao);
                }
            }
            // The settlement-wide figure is truncated after scaling: 1234 residents with a share
            // of 0.37 give 456.58, which becomes 456. A missing figure yields -1, and
            // UseFullSettlementPopulation keeps the unscaled value.
            if (!calcPopFromDensity || isUseBuilding == 0 || property.UseFullSettlementPopulation)//если расчет по домам не выполняется, то расчет по НПМО 
            {
                if (!calcPopFromDensity)
                    Trace.TraceInformation("В населенном пункте '" + nameCommon + "' отсутствуют данные о численности зарегистрированного населения по домам (поле " + CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.PopulationFieldName + "). Для расчета используем кол-во зарегистрированных во всем населенном пункте.");
                else Trace.TraceInformation("Исходя из настроек, для определения численности населения используем кол-во зарегистрированных во всем населенном пункте.");
                if (!settlement.Semantics.TryGetValue<int>(CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.PopulationFieldName, out totalPopulation))
                {
                    Trace.TraceInformation("Населенный пункт '" + nameCommon + "' - не указано количество населения. Количество пострадавших определяется только в % соотношении площадей.");
                    totalPopulation = -1;
                }
                else if (property.UseFullSettlementPopulation)
                    Trace.TraceInformation("Используется кол-во зарегистрированных во всем населенном пункте '" + nameCommon + "'.");
                else
                    totalPopulation = (int)(totalPopulation * commonArea);
            }

            var commonIdstring = settlement.Semantics.TryGetValue<string>(CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.IdFieldName, string.Empty);
            var objectTypeString = settlement.Semantics.TryGetValue<string>(CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.ObjectTypeFieldName, string.Empty);
            // The node starts without a population; it gets one only in the block below.
            var commonAffectedObject = new AffectedAddressObject
            {
                Id = commonIdstring,
                Name = nameCommon,
                AffectedArea = commonArea,
                Type = AddressObjectType.CityArea,
                ObjectType = string.IsNullOrEmpty(objectTypeString) ? property.SettlementLayerName : objectTypeString,
                IsCalcByChildren = true
            };

            // The hook runs before the population and children are set, so it sees neither, and
            // any ChildObjects it assigns are replaced below.
            if (property.UpdateAffectedObject != null)
                commonAffectedObject = (AffectedAddressObject)property.UpdateAffectedObject(settlement, commonAffectedObject);

            // Uses the same condition as the settlement-wide block above. Only a positive total is
            // stored, so -1 or 0 leaves the node without its own population or brief.
            if (isUseBuilding == 0 || !calcPopFromDensity || property.UseFullSettlementPopulation/*то делать просто расчет по НПМО*/)
            {
                if (totalPopulation > 0)
                {
                    AffectedPeopleBrief affectedPeopleBrief = null;
                    if (property.AffectedPeopleBriefCalculator != null)
                        affectedPeopleBrief = property.AffectedPeopleBriefCalculator(settlement, totalPopulation);

                    commonAffectedObject.AffectedPeopleInfo = affectedPeopleBrief;
                    commonAffectedObject.PopulationInAccidentZone = totalPopulation;
                }
            }
            // The children are the building records; the list is empty when building counting did
            // not run or found nothing new.
            commonAffectedObject.ChildObjects = objects;
            //для расчета потерь на открытой местности создается плащ вокруг всех объектов заинтересованности, поэтому формируем список всех геометрий зданий
            // что бы далее не создавать отдельный слой пересечением площадей, что само по себе карта не выполняет
            if (property.AffectedPeopleBriefInOpenAreaCalculator != null)
            {
                CancellationToken.ThrowIfCancellationRequested();
                Trace.WriteLine("Определяем территорию, занятую домами для определения потерь на открытой местности.");
                // Only MultiPolygon buildings from the clipped query are added, and only when an
                // open-area calculator is set, whether or not building counting ran.
                if (mapObjectBuildings.Length > 0)
                    _allHouses = PrimitiveOp.Union(_allHouses, PrimitiveOp.Union(mapObjectBuildings.Where(o => o.Geometry.GeometryType == GeometryType.MultiPolygon).Select(h => h.Geometry).ToArray()));
            }
            return commonAffectedObject;
        }

        /// <summary>
        /// Returns a child count rounded up, or null when there is no source. With a map object,
        /// considerAffectedArea scales by the clipped-to-full area share, capped at 1. A configured
        /// child field takes priority. Next comes a given popCount × ChildPercent, which is not
        /// scaled by the share. Last comes the population field × share × ChildPercent. Without a
        /// map object, only the popCount path applies.
        /// </summary>
        public static int? CalculateChildren(MapObject mapObject, int? popCount = null, bool considerAffectedArea = false/*для вычисления пересечения с ЧС*/)
        {
            if (mapObject != null)
            {
                var commonArea = 1d;
                if (considerAffectedArea)
                {
                    var settlementGeometry = (Primitive)mapObject.Semantics[FULL_GEOMETRY_FIELD_NAME];
                    if (settlementGeometry != null)
                    {
                        settlementGeometry.FastNormalize();
                        var areaGeometry = PrimitiveOp.GetArea(settlementGeometry);
                        commonArea = PrimitiveOp.GetArea(mapObject.Geometry) / areaGeometry;
                        if (commonArea > 1)
                            commonArea = 1;
                    }
                }

                // Once the child field is configured and found, its value decides the result, with
                // no fallback: a null value returns null. For example, 37 children with a share of
                // 0.5 give 18.5, which becomes 19.
                if (!string.IsNullOrEmpty(CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.ChildPopulationField) && mapObject.Semantics.TryGetValue<int?>(CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.ChildPopulationField, out int? cCount))
                {
                    if (cCount.HasValue)
                        return (int)Math.Ceiling(cCount.Value * commonArea);
                    return null;
                }

                // ChildPercent is multiplied directly, so it acts as a fraction: popCount 120 with
                // 0.18 gives 21.6, which becomes 22.
                if (popCount != null)
                    return (int)Math.Ceiling((int)popCount * CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.ChildPercent);

                // A missing population makes n null through nullable arithmetic, so null is
                // returned. For example, 500 × 0.4 × 0.2 = 40.
                var p = mapObject.Semantics.TryGetValue<int?>(CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.PopulationFieldName);
                var n = p * commonArea;
                if (n != null)
                    return (int)Math.Ceiling((double)(n * CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.ChildPercent));

                return null;
            }
            else
            {
                // Without a map object, only the explicit popCount can give a count, and it is
                // never scaled by an area share.
                if (popCount != null)
                    return (int)Math.Ceiling((int)popCount * CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.ChildPercent);
                return null;
            }
        }
    }
}
