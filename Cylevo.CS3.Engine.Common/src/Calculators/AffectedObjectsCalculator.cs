/*
 * Estimates how many people are affected by an accident zone, returning one AffectedAddressObject
 * per settlement that the zone intersects. Calculate moves the zone into the default coordinate
 * system and queries settlements. For each settlement it takes population from its buildings when
 * they carry it, or otherwise scales the settlement's total by its share of area. It then appends
 * objects from the configured layers through CalculateForObjectInZone and can estimate open-area
 * losses. The thread-static _allHouses collects building and object footprints across both
 * methods, so CalculateForObjectInZone must run before each settlement's open-area subtraction.
 */
#region using
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Model.Common;

using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Resources;

#endregion

namespace Cylevo.CS3.Engine.Common.Calculators
{
    /// <summary>
    /// Калькулятор, считающий количество пострадавшего населения.
    /// </summary>
    public static class AffectedObjectsCalculator
    {
        /// <summary>
        /// Поле для численности населения.
        /// </summary>
        private const string POPULATION_FIELD_NAME = "Population";

        /// <summary>
        /// Поле для полной геометрии объекта.
        /// </summary>
        private const string FULL_GEOMETRY_FIELD_NAME = "OriginalGeometry";

        /// <summary>
        /// Поле для имени объекта.
        /// </summary>
        private const string NAME_FIELD = "Name";

        /// <summary>
        /// Поле названия улицы и номера дома.
        /// </summary>
        private const string ADDRESS_FIELD = "Address";

        /// <summary>
        /// The initializer runs only on the first thread that touches the class, so on any other
        /// thread this starts null until Calculate resets it. That is why CalculateForObjectInZone
        /// guards it with ??. Calling CalculateForObjectInZone on its own keeps adding to whatever
        /// the thread accumulated earlier.
        /// </summary>
        [ThreadStatic]
        static Primitive _allHouses = new Primitive(GeometryType.Polygon);

        /// <summary>
        /// Расчет.
        /// </summary>
        /// <param name="geoProvider"> Поставщик геоданных. </param>
        /// <param name="settlementLayerName"> Имя слоя с населенными пунктами. </param>
        /// <param name="buildingsLayerName"> Имя слоя с домами. </param>
        /// <param name="wkt"> Геометрия, задающая зону поражения (в wkt). </param>
        /// <param name="coordSystemCode"> Координатная система, в которой задана геометрия. </param>
        /// <param name="accidentDateTime"> Дата и время инцидента. </param>
        /// <param name="affectedPeopleBriefCalculator"> Вычисление сводной инфомации по пострадавшим. </param>
        /// <param name="affectedPeopleBriefInOpenAreaCalculator"> Вычисление сводной фнформации по пострадавшим на открытой местности. </param>
        /// <param name="includeBuilding"> Использовать ли населения зданий. </param>
        public static List<AffectedObject> Calculate(IGeoService geoProvider, string settlementLayerName,
            string buildingsLayerName, string wkt, int coordSystemCode, DateTime accidentDateTime,
            Func<MapObject, int, AffectedPeopleBrief> affectedPeopleBriefCalculator = null,
            Func<Primitive, double?, AffectedPeopleBrief, AffectedPeopleBrief> affectedPeopleBriefInOpenAreaCalculator = null,
            Func<MapObject, AffectedObject, AffectedObject> updateAffectedObject = null,
            bool includeBuilding = true)
        {
            var zone = Primitive.FromWkt(wkt);
            // Reset per call so footprints from a previous call on this thread are not subtracted
            // from this call's settlements.
            _allHouses = new Primitive(GeometryType.Polygon);

            var currentCoordSystemCode = CommonSettings.Instance.DefaultCS;
            // Every later query passes currentCoordSystemCode, so the zone must be in that system
            // before the settlement intersection.
            if (coordSystemCode != currentCoordSystemCode)
            {
                // конвертируем геометрию в текущую СК.
                var gt = GeoTransform.FromCodes(coordSystemCode, currentCoordSystemCode);
                zone = zone.Transform(gt);
            }
            zone.FullNormalize();

            // The provider is asked to keep each settlement's full geometry under
            // OriginalGeometry, which the area ratio below needs.
            var settlements = geoProvider.GetIntersection(settlementLayerName, zone, currentCoordSystemCode, null, FULL_GEOMETRY_FIELD_NAME);

            List<AffectedObject> result = new List<AffectedObject>();

            // По всем населенным пунктам.
            foreach (var settlement in settlements)
            {
                var name = settlement.Semantics.TryGetValue<string>(NAME_FIELD, "");
                Trace.WriteLine(string.Format("Определяем численность зарегистрированного населения и количество пострадавших в населенном пункте '{0}'.", name));

                var areaDependRatio = 0.0;

                // The cast throws if the field holds a non-Primitive value.
                Primitive fullGeometry = (Primitive)settlement.Semantics[FULL_GEOMETRY_FIELD_NAME];
                if (fullGeometry != null)
                {
                    fullGeometry.FastNormalize();
                    var area = fullGeometry.GetArea();
                    // Share of the settlement covered by the returned geometry, clamped to 1. For
                    // example, 50 / 200 gives 0.25. If the full geometry is absent the ratio stays
                    // 0, so a known population later scales to 0, not to -1.
                    areaDependRatio = settlement.Geometry.GetArea() / area;
                    if (areaDependRatio > 1.0)
                        areaDependRatio = 1.0;
                }

                int population = 0;
                List<AffectedObject> houseInfos = null;

                // An empty array, not null, lets the Length checks and FirstOrDefault below run
                // when buildings are excluded.
                MapObject[] houses = new MapObject[0];

                // выбираем объекты. В первую очередь - дома.
                if (includeBuilding && !string.IsNullOrEmpty(buildingsLayerName))
                {
                    houses = geoProvider.GetIntersection(buildingsLayerName, settlement.Geometry, currentCoordSystemCode, null, FULL_GEOMETRY_FIELD_NAME).ToArray();
                }

                var house = houses.FirstOrDefault();
                object popValue = null;
                // Only the first house is inspected. Houses are listed individually if it has a
                // Population field or if an update callback is given. In that case houses lacking
                // the field count as 0 through the default on the next population read.
                if (house != null && (house.Semantics.TryGetValue(POPULATION_FIELD_NAME, out popValue) || updateAffectedObject != null))
                {
                    Trace.WriteLine(string.Format("Выбрано {0} домов.",
                                                  houses.Length));

                    houseInfos = new List<AffectedObject>();
                    foreach (var h in houses)
                    {
                        var streetName = h.Semantics.TryGetValue<string>(ADDRESS_FIELD, string.Empty);

                        var houseIndex = h.Semantics.TryGetValue<int>(POPULATION_FIELD_NAME, 0);

                        AffectedPeopleBrief data = null;
                        if (affectedPeopleBriefCalculator != null)
                        {
                            data = affectedPeopleBriefCalculator(h, houseIndex);
                        }

                        // AffectedArea is 1 because each house is counted whole, unlike the
                        // settlement's fractional share.
                        var houseInfo = new AffectedAddressObject()
                                           {
                                               Name = streetName,
                                               PopulationInAccidentZone = houseIndex,
                                               AffectedArea = 1,
                                               AffectedPeopleInfo = data,
                                               Type = AddressObjectType.House
                                           };

                        if (updateAffectedObject != null)
                        {
                            // The callback must return an AffectedAddressObject or null, otherwise
                            // this cast throws InvalidCastException.
                            houseInfo = (AffectedAddressObject) updateAffectedObject(h, houseInfo);
                        }

                        houseInfos.Add(houseInfo);
                    }
                }
                else
                {
                    Trace.TraceInformation(
                        string.Format("В населенном пункте '{0}' отсутствуют данные о численности зарегистрированного населения по домам (поле {1}). ",
                                      name, POPULATION_FIELD_NAME) +
                        "Для расчета используем кол-во зарегистрированных во всем населенном пункте.");

                    // Fallback when there are no usable houses: the settlement's own total is
                    // scaled by the area share and truncated. For example, 1000 × 0.25 gives 250.
                    if (!settlement.Semantics.TryGetValue<int>(POPULATION_FIELD_NAME, out population))
                    {
                        Trace.TraceInformation(string.Format("Населенный пункт '{0}' - не указано количество населения.", name) +
                            " Количество пострадавших определяется только в % соотношении площадей.");
                        // -1 marks an unknown population, so the block at 494 assigns neither
                        // PopulationInAccidentZone nor a brief.
                        population = -1;
                    }
                    else
                        population = (int)(population * areaDependRatio);
                }

        

                var settlementInfo = new AffectedAddressObject
                                         {
                                             Name = name,
                                             AffectedArea = areaDependRatio,
                                             Type = AddressObjectType.Settlement
                                         };

                // The callback may replace the settlement object. The house list and population
                // are applied to whatever it returns, so a null result throws at 494.
                if (updateAffectedObject != null)
                {
                    settlementInfo = (AffectedAddressObject) updateAffectedObject(settlement, settlementInfo);
                }


                // When houses are listed, the settlement holds them as children and gets no
                // population or brief of its own.
                if (houseInfos != null)
                    settlementInfo.ChildObjects = houseInfos;
                else if (population >= 0)
                {
                    AffectedPeopleBrief data = null;

                    if (affectedPeopleBriefCalculator != null)
                    {
                        data = affectedPeopleBriefCalculator(settlement, population);
                    }

                    settlementInfo.AffectedPeopleInfo = data;
                    settlementInfo.PopulationInAccidentZone = population;
                }

                Trace.WriteLine(
                    string.Format(
                        "Определяем численность населения и потери для объектов заинтересованности в границах населенного пункта '{0}'.",
                        name));

                // считаем число населения по другим потребителям.
                var objectsInZone = CalculateForObjectInZone(geoProvider, settlement.Geometry, accidentDateTime, affectedPeopleBriefCalculator,
                    updateAffectedObject);

                // Objects the callback turned into other AffectedObject types are dropped here,
                // since only address objects can be children.
                settlementInfo.AddChilds(objectsInZone.Where(o=> o is AffectedAddressObject).Cast<AffectedAddressObject>().ToList());

                // считаем потери на открытой местности.
                if (affectedPeopleBriefInOpenAreaCalculator != null)
                {
                    Trace.WriteLine("Определяем потери на открытой местности.");

                    // House footprints are merged after CalculateForObjectInZone has already added
                    // the polygon objects of the configured layers. Both sets are therefore
                    // excluded from the open area.
                    if (houses.Length != 0)
                    {
                        _allHouses = _allHouses.Union(
                            PrimitiveOp.Union(houses.Select(h => h.Geometry).ToArray()));
                    }

                    // Because _allHouses is cumulative, footprints from earlier settlements of
                    // this call are also subtracted; they affect the result only where they overlap
                    // this settlement.
                    var openArea = settlement.Geometry.Substruction(_allHouses);
                    // The open-area calculator receives the remaining area, a null value and the
                    // current brief. Its result replaces the brief, so it must carry forward any
                    // data it wants to keep.
                    settlementInfo.AffectedPeopleInfo =
                        affectedPeopleBriefInOpenAreaCalculator(openArea, null, settlementInfo.AffectedPeopleInfo);
                }

                result.Add(settlementInfo);
            }

            return result;
        }

        /// <summary>
        /// Расчет пострадавших объектов, распределенных согласно карте (ссылка на карту указана в настройках).
        /// </summary>
        /// <param name="geoProvider"> Провайдер геоданных. </param>
        /// <param name="geometry"> Ограничивающая область. </param>
        /// <param name="dt">Выбранная дата инцидента.</param>
        /// <param name="affectedPeopleBriefCalculator"> Функция вычисления сводной по пострадавшим. </param>
        /// <param name="updateAffectedObject"> Функция обновления ассоциированных с пострадавшим объектов.</param>
        public static List<AffectedObject> CalculateForObjectInZone(IGeoService geoProvider, Primitive geometry, DateTime dt,
            Func<MapObject, int, AffectedPeopleBrief> affectedPeopleBriefCalculator,
            Func<MapObject, AffectedObject, AffectedObject> updateAffectedObject)
        {
            List<AffectedObject> objectsInfo = new List<AffectedObject>();

            // Layer names come from settings separated by ';' with empty entries removed. An empty
            // setting yields no layers and an empty list.
            foreach (var layerName in CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.ObjectsInZoneLayerName.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Trace.WriteLine(string.Format("Определяем численность населения и потери для слоя '{0}'.", layerName));

                var currentCoordSystemCode = CommonSettings.Instance.DefaultCS;

                var objs = geoProvider.GetIntersection(layerName, geometry, currentCoordSystemCode, null, FULL_GEOMETRY_FIELD_NAME).ToArray();
                // Whether the layer has data is judged from its first object only.
                var obj = objs.FirstOrDefault();

                // The whole layer is skipped when the first object is missing or its Population
                // value is null.
                if (obj != null && obj.Semantics.TryGetValue(POPULATION_FIELD_NAME) != null)
                {
                    Trace.WriteLine(string.Format("Выбрано {0} объектов из слоя '{1}'.", objs.Length, layerName));

                    // Получение списка домов.
                    foreach (var o in objs)
                    {
                        var name = o.Semantics.TryGetValue<string>(ADDRESS_FIELD, string.Empty);

                        // The delegate is read from the first object of the layer and then invoked
                        // for each object o. Objects are skipped when it is not a
                        // GetPopulationByTime.
                        GetPopulationByTime getPopulationByTime = obj.Semantics[POPULATION_FIELD_NAME] as GetPopulationByTime;

                        if (getPopulationByTime != null)
                        {
                            // Population is nullable. The brief is computed only when the delegate
                            // returns a value, but the entry is added either way.
                            var population = getPopulationByTime.Invoke(o, dt);

                            AffectedPeopleBrief data = null;

                            if (affectedPeopleBriefCalculator != null && population.HasValue)
                            {
                                data = affectedPeopleBriefCalculator(o, population.Value);
                            }

                            // Objects from these layers are typed as houses regardless of their
                            // layer.
                            var addressInfo = new AffectedAddressObject
                            {
                                Name = name,
                                PopulationInAccidentZone = population,
                                AffectedArea = 1,
                                AffectedPeopleInfo = data,
                                Type = AddressObjectType.House
                            };

                            if (updateAffectedObject != null)
                            {
                                // The callback's result is added as returned, whatever
                                // AffectedObject type it is. Calculate keeps only address objects
                                // from this list.
                                objectsInfo.Add(updateAffectedObject(o, addressInfo));
                            }
                            else
                            {
                                objectsInfo.Add(addressInfo);
                            }
                        }
                    }

                    if (objs.Length != 0)
                    {
                        // Only polygon geometries join _allHouses, so point or line objects never
                        // reduce the open area.
                        var geometries = objs.Where(o => o.Geometry.GeometryType == GeometryType.Polygon).Select(o => o.Geometry).ToArray();
                        if (geometries.Length != 0)
                        {
                            // Runs even when every object in the layer was skipped at 579, because
                            // footprints depend only on the geometries.
                            _allHouses = (_allHouses ?? new Primitive(GeometryType.Polygon)).Union(
                                PrimitiveOp.Union(geometries));
                        }
                    }
                }
                else
                {
                    Trace.WriteLine(string.Format("Отсутствуют данные для слоя '{0}'.", layerName));

                }
            }


            return objectsInfo;
        }
    }
}
