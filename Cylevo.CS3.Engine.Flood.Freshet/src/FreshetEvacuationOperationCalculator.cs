/*
 * Estimates the rescuers, boats and land vehicles needed to evacuate people from a freshet flood
 * zone, and builds an operation tree of evacuation routes. GetRequiredForces reads layer names
 * from the freshet task settings and moves the flood zone into the default coordinate system. It
 * then gathers urban and rural evacuee objects, either from map layers and the population provider
 * or from caller-supplied objects split at 300 people. It derives the flooded town area and the
 * rescuer count, then hands the populated objects to _PlanEvacuation. _PlanEvacuation finds
 * evacuation points in a ring around the zone, gets routes from a route calculator, and turns the
 * route distances into craft counts, cycle times and nested operations. The transport types must
 * be prepared before planning, because planning reads their speed, boarding time and capacity.
 */
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Configurations.Tasks;
using Cylevo.CS3.Engine.Common.Helpers;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Engine.Evacuation;
using Cylevo.CS3.Model.Evacuation;
using Cylevo.CS3.Model.Flood.Freshet;
using Cylevo.CS3.Model.Operations;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Kernel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Cylevo.CS3.Engine.Flood.Freshet
{
    public class FreshetEvacuationOperationCalculator
    {
        private const double DAT_TIME_COEFFICIENT = 1.5;
        private const double UNDERWATER_CONDITIONS_COEFFICIENT = 1.25;
        /// <summary>
        /// One rescuer per 300 urban residents; rural evacuee objects are counted separately in
        /// GetRequiredForces.
        /// </summary>
        private const double NUM_RESCUERS_PER_URBAN_PEOPLE = 1d / 300;
        private const double WATER_FLOW_VELOCITY = 1.5;
        private const double TRANSPORT_OPERATING_FACTOR = 1.2;

        /// <summary>
        /// Besides converting minutes to hours, this 60 is reused in _FormatAngle as the number of
        /// arc minutes per degree and arc seconds per minute.
        /// </summary>
        private const double MINUTES_PER_HOUR = 60d;
        /// <summary>
        /// Besides converting meters to kilometers, this 1000 is reused in _FormatAngle to turn a
        /// fraction of a second into thousandths.
        /// </summary>
        private const double METERS_PER_KILOMETER = 1000d;
        /// <summary>
        /// EPSG code of WGS 84 geographic coordinates; caller-supplied evacuee locations are parsed
        /// in it, and it is the target system for evacuation point latitude and longitude.
        /// </summary>
        private const int WGS84 = 4326;
        /// <summary>
        /// Passed as the second argument to each Buffer call in this class.
        /// </summary>
        private const int BUFFER_ROUND_POINTS = 12;
        /// <summary>
        /// Divides the GetArea result of the town union to give FloodedCityArea in square
        /// kilometers.
        /// </summary>
        private const double SQUARE_METERS_PER_SQUARE_KILOMETER = 1e6;
        /// <summary>
        /// Semantic field that GetPopulation reads for a building's population.
        /// </summary>
        private const string POPULATION_FIELD_NAME = "Population";
        /// <summary>
        /// Semantic field holding a building's full polygon; GetPopulation compares its area with
        /// the object's current geometry.
        /// </summary>
        private const string FULL_GEOMETRY_FIELD_NAME = "OriginalGeometry";
        private const string DEFAULT_WATER_TRANSPORT_NAME = "Плавательное средство";
        /// <summary>
        /// The default speed, boarding time and capacity constants are used by _PlanEvacuation only
        /// when a prepared transport type still has a null value.
        /// </summary>
        private const double DEFAULT_WATER_TRANSPORT_SPEED = 150d;
        private const double DEFAULT_WATER_TRANSPORT_BOARDING_TIME = 5d;
        private const double DEFAULT_WATER_TRANSPORT_CAPACITY = 10d;
        private const string DEFAULT_LAND_TRANSPORT_NAME = "Автобус";
        private const double DEFAULT_LAND_TRANSPORT_SPEED = 500d;
        private const double DEFAULT_LAND_TRANSPORT_BOARDING_TIME = 5d;
        private const double DEFAULT_LAND_TRANSPORT_CAPACITY = 40d;
        /// <summary>
        /// Captures the FreshetTask settings reference when the calculator is constructed, and
        /// every method here reads it. If CommonSettings.Instance is null at that moment, the field
        /// is null.
        /// </summary>
        private FreshetTaskElement _taskSettings = CommonSettings.Instance?.TaskSettings.FreshetTask;

        /// <summary>
        /// Рассчет силы и средств для эвакуации населения в условиях половодья.
        /// </summary>
        /// <param name="inputData">Входные данные для расчета.</param>
        /// <param name="geoProvider">Поставщик геоданных.</param>
        /// <param name="populationProvider">Сервис для работы с данными о населении.</param>
        public RequiredForce GetRequiredForces(
            FreshetRescueOperationsInputData inputData,
            IGeoService geoProvider,
            IPopulationProvider populationProvider)
        {            
            // Layer names come from the task settings. The town quarters layer is optional, and an
            // empty name switches off grouping of buildings by quarter.
            var settlementLayer = _taskSettings.SettlementLayerName;
            var riverLayerName = _taskSettings.RiverLayerName;
            var buildingLayerName = _taskSettings.BuildingsLayerName;
            var townLayerName = _taskSettings.TownLayerName;
            var townQuartersLayerName = _taskSettings.TownQuartersLayerName;
            // Every geometry in the calculation is brought into this coordinate system before
            // layers are queried.
            var coordSystemCode = CommonSettings.Instance.DefaultCS;

            // The two prepare methods must run before _PlanEvacuation, which reads the Speed,
            // BoardingTime and Capacity they fill in.
            var floatingCraft = _PrepareWaterTransportType(inputData.FloatingCraftTypesForPeople.ToArray());
            var landTransport = _PrepareLandTransportType(inputData.LandTransportTypes.ToArray());
            // The evacuation window is in whole minutes, rounded up, so 90.5 minutes becomes 91. A
            // zero or negative duration, such as an unset TimeSpan, falls back to the configured
            // EvacuationTime.
            int evacuationTime = (int)Math.Ceiling(inputData.EvacuationDuration.TotalMinutes);
            if (evacuationTime <= 0)
            {
                evacuationTime = _taskSettings.EvacuationTime;
            }
            // The flood zone arrives as WKT in the caller's coordinate system. It is reprojected
            // only when that system differs from the default one.
            var floodZonePrimitive = Primitive.FromWkt(inputData.FloodZoneWkt, WKTImportFlags.None);
            if (inputData.FloodZoneCoordSystemCode != coordSystemCode)
            {
                floodZonePrimitive = geoProvider.Transform(
                    floodZonePrimitive,
                    inputData.FloodZoneCoordSystemCode,
                    coordSystemCode);
            }

            // These towns feed both the urban population search below and the flooded area union.
            var towns = geoProvider.GetIntersection(townLayerName, floodZonePrimitive, coordSystemCode).ToArray();
            var buildingId = new List<string>();
            var townPopList = new List<EvacueeObject>();
            //Получение информации о городских объектах в зоне затопления
            if (inputData.EvacueeObjects == null || inputData.EvacueeObjects.Length == 0 )
            {
                // Runs only when the caller supplied no evacuee objects. Towns with empty geometry
                // are skipped.
                foreach (var town in towns)
                {
                    if (town.Geometry.IsEmpty) continue;
                    // Buildings are fetched once per town. With a quarters layer they are grouped
                    // by quarter; otherwise the town is treated as a single object.
                    var buildings = geoProvider.GetIntersection(buildingLayerName, town.Geometry, coordSystemCode).ToArray();
                    if (!string.IsNullOrEmpty(townQuartersLayerName))
                    {
                        var qs = geoProvider.GetIntersection(townQuartersLayerName, town.Geometry, coordSystemCode).ToArray();
                        foreach (var quater in qs)
                        {
                            if (quater.Geometry.IsEmpty)
                                continue;

                            // The buildingId list is shared by all quarters and all towns. A
                            // building that intersects several quarters is therefore counted only
                            // in the first quarter that claims it.
                            var qbs = buildings
                                .Where(b => b.Geometry.IntersectsWith(quater.Geometry) && !buildingId.Exists(id => id == b.Id));
                            if (qbs.Any())
                            {
                                // The sum is taken before the ids are recorded, so the quarter's
                                // population includes every building matched by the filter at this
                                // point.
                                int sum = GetSumm(qbs, 0);
                                buildingId.AddRange(qbs.Select(b => b.Id));
                                // Each quarter with at least one unclaimed building becomes one
                                // evacuee object, located at the quarter's center.
                                townPopList.Add(new EvacueeObject
                                {
                                    Geometry = quater.Geometry,
                                    NumEvacuees = sum,
                                    Location = (PointD) quater.Geometry.GetCenter()
                                });
                            }
                        }
                        // Buildings not claimed by any quarter so far are traced as a warning and
                        // added one by one, each as its own evacuee object with its own
                        // population.
                        var bs = buildings.Where(b => !buildingId.Exists(id => id == b.Id));
                        if (bs.Any())
                        {
                            Trace.TraceWarning("Найдены объекты застройки вне кварталов.");
                            foreach (var building in bs)
                            {
                                int pop = GetPopulation(building, 0);
                                townPopList.Add(new EvacueeObject
                                {
                                    Geometry = building.Geometry,
                                    NumEvacuees = pop,
                                    Location = (PointD) building.Geometry.GetCenter()
                                });
                            }

                        }
                    }
                    else
                    {
                        // Without a quarters layer, the whole town becomes one evacuee object. Its
                        // population comes from the population provider over the buildings layer
                        // inside the town geometry.
                        townPopList.AddRange(_GetTownPopulation(populationProvider, buildingLayerName,
                            new[] { town }, coordSystemCode));
                    }
                }
            }
            else
            {
                // Caller-supplied objects with more than 300 people are treated as urban, so 301
                // is urban and 300 is rural. Their WGS 84 location is reprojected and stored as
                // Geometry, and Location is left unset.
                townPopList = inputData.EvacueeObjects.Where(o => o.Poipulation > 300)
                    .Select(o =>
                    {
                        var point = geoProvider.Transform(Primitive.FromWkt(o.LocationWkt, WKTImportFlags.None),
                            WGS84, coordSystemCode);
                        return new EvacueeObject()
                        {
                            Name = o.Name,
                            Geometry = point,
                            NumEvacuees = o.Poipulation,
                        };
                    }).ToList();
            }
            // The union of town geometries is used only for FloodedCityArea. The null check below
            // skips the area when the union yields no geometry.
            var townsUnion = Cylevo.CS3.Engine.Common.Helpers.PrimitiveHelper.Union(towns.Select(town => town.Geometry), GeometryType.Polygon);

            //Получение информации о реках
            var rivers = geoProvider.GetIntersection(riverLayerName, floodZonePrimitive, coordSystemCode).ToList();
            Trace.WriteLine(string.Format("Кол-во линий рек {0}", rivers.Count ));

            //Применение формул "Всего эвакуировано"
            int numberUrbanPeopleTotal = townPopList.Sum(evacueeObject => evacueeObject.NumEvacuees);
            Trace.WriteLine(string.Format("численность городского населения {0}", numberUrbanPeopleTotal));

            //Получение информации о сельских объектах.
            List<EvacueeObject> ruralPopList;
            if (inputData.EvacueeObjects == null || inputData.EvacueeObjects.Length == 0)
            {
                // Without supplied objects, rural population comes from the settlement layer
                // inside the flood zone (see _GetRuralPopulation).
                ruralPopList = _GetRuralPopulation(populationProvider, settlementLayer, floodZonePrimitive, coordSystemCode);
            }
            else
            {
                // Complements the urban filter above: objects with 300 or fewer people go to the
                // rural list.
                ruralPopList = inputData.EvacueeObjects.Where(o => o.Poipulation <= 300)
                    .Select(o =>
                    {
                        var point = geoProvider.Transform(Primitive.FromWkt(o.LocationWkt, WKTImportFlags.None),
                            WGS84, coordSystemCode);
                        return new EvacueeObject()
                        {
                            Name = o.Name,
                            Geometry = point,
                            NumEvacuees = o.Poipulation,
                        };
                    }).ToList();
            }


            // This is the number of rural evacuee objects, not their population. Each object adds
            // one rescuer below.
            int numberRuralPeopleTotal = ruralPopList.Count;

            //Применение формул "Требуемых силах и средства для выполнения работ"

            RequiredForce forces = new RequiredForce();

            if (townsUnion != null)
            {
                // Converts the union area to square kilometers and rounds it to three decimals, so
                // 2,345,678 m² becomes 2.346.
                double floodedCityArea = townsUnion.GetArea() / SQUARE_METERS_PER_SQUARE_KILOMETER;
                forces.FloodedCityArea = Math.Round(floodedCityArea, 3);
            }
            // For example, 1250 urban residents and 5 rural objects give 1250/300 + 5 ≈ 9.17
            // rescuers, which is rounded up to 10.
            double powerOfSalvation = NUM_RESCUERS_PER_URBAN_PEOPLE * numberUrbanPeopleTotal + numberRuralPeopleTotal;
            forces.PowerOfSalvation = (int)Math.Ceiling(powerOfSalvation);
            // TownPopulation equals numberUrbanPeopleTotal. RuralPopulation sums the people in the
            // rural objects, unlike the object count used for rescuers.
            forces.TownPopulation = townPopList.Sum(e => e.NumEvacuees);
            forces.RuralPopulation = ruralPopList.Sum(e => e.NumEvacuees);
            

            List<EvacueeObject> allPopList = new List<EvacueeObject>();
            allPopList.AddRange(townPopList);
            allPopList.AddRange(ruralPopList);
            // Objects with zero population are dropped before routing. The trace shows the total
            // object count and the count that has people.
            var evacueeObjectList = allPopList.Where(evacueeObject => evacueeObject.NumEvacuees > 0).ToList();

            Trace.WriteLine(string.Format("Эвакуируемые объекты {0}, с населением {1}", allPopList.Count, evacueeObjectList.Count));
            // With nothing to evacuate, planning is skipped, and NFloatingCrafts, NCars and
            // EvacuationOperation keep their defaults. The window and the transport types are
            // still reported.
            if (evacueeObjectList.Any())
            {
                _PlanEvacuation(forces, floodZonePrimitive.ToWkt(), geoProvider, coordSystemCode,
                    evacueeObjectList, floatingCraft, landTransport,
                    evacuationTime, forces.PowerOfSalvation);
            }

            forces.EvacuationTime = evacuationTime;
            forces.FloatingCraft = floatingCraft;
            forces.LandTransport = landTransport;

            return forces;
        }

        /// <summary>
        /// Подготовить параметры транспорта по суше (в частности, автобуса).
        /// Из несвязанных параметров формируется типовая сущность "Транспортное средство".
        /// </summary>
        /// <param name="landTransports">Список типов транспортных средств.</param>
        /// <returns>Типовая сущность "Транспортное средство".</returns>
        private TransportType _PrepareLandTransportType(TransportType[] landTransports)
        {
            TransportType type;
            // Only the first supplied land transport type is used. Its null fields are filled from
            // the bus settings, and that same object is returned, so the caller's instance is
            // modified.
            if (landTransports.Length > 0)
            {
                type = landTransports[0];
                if (type.Capacity == null)
                {
                    type.Capacity = _taskSettings.BusCapacity;
                }
                if (type.Speed == null)
                {
                    // The configured speed is in meters per minute, so 500 m/min × 60 / 1000 gives
                    // 30 km/h.
                    type.Speed = (_taskSettings.BusSpeed * MINUTES_PER_HOUR) / METERS_PER_KILOMETER; //преобразовать из м/мин в км/час
                }
                if (type.BoardingTime == null)
                {
                    type.BoardingTime = _taskSettings.BusBoardingTime;
                }
                if (string.IsNullOrEmpty(type.CapacityUnits))
                {
                    type.CapacityUnits = "чел";
                }
            }
            else
            {
                // With no land transport supplied, a default bus type is built entirely from
                // settings. The same meters-per-minute conversion applies.
                type = new TransportType
                {
                    Name = DEFAULT_LAND_TRANSPORT_NAME,
                    Speed = (_taskSettings.BusSpeed * MINUTES_PER_HOUR) / METERS_PER_KILOMETER, // выдается в м/мин, переводится в км/ч
                    Capacity = _taskSettings.BusCapacity,
                    BoardingTime = _taskSettings.BusBoardingTime,
                    CapacityUnits = "чел"
                };
            }
            return type;
        }               

        /// <summary>
        /// Подготовить параметры водного транспорта.
        /// </summary>
        /// <param name="floatingCrafts">Список типов транспортных средств.</param>
        /// <returns>Типовая сущность "Транспортное средство".</returns>
        private TransportType _PrepareWaterTransportType(TransportType[] floatingCrafts)
        {
            TransportType type;
            // This mirrors _PrepareLandTransportType but uses the floating craft settings. For
            // example, 150 m/min becomes 9 km/h.
            if (floatingCrafts.Length > 0)
            {
                type = floatingCrafts[0]; // только один тип водного транспорта, переданный потребителем, используется в расчетах.

                if (type.Capacity == null)
                {
                    type.Capacity = _taskSettings.FloatingCraftCapacity;
                }
                if (type.Speed == null)
                {
                    type.Speed = (_taskSettings.FloatingCraftSpeed * MINUTES_PER_HOUR) / METERS_PER_KILOMETER; //преобразовать из м/мин в км/час
                }
                if (type.BoardingTime == null)
                {
                    type.BoardingTime = _taskSettings.FloatingCraftBoardingTime;
                }
                if (string.IsNullOrEmpty(type.CapacityUnits))
                {
                    type.CapacityUnits = "чел";
                }
            }
            else
            {
                type = new TransportType
                {
                    Name = DEFAULT_WATER_TRANSPORT_NAME,
                    Speed = (_taskSettings.FloatingCraftSpeed * MINUTES_PER_HOUR) / METERS_PER_KILOMETER, // выдается в м/мин, переводится в км/ч
                    Capacity = _taskSettings.FloatingCraftCapacity,
                    BoardingTime = _taskSettings.FloatingCraftBoardingTime,
                    CapacityUnits = "чел"
                };
            }
            return type;
        }

        /// <summary>
        /// Спланировать эвакуацию: рассчитать маршруты и занять силы и средства.
        /// </summary>
        private void _PlanEvacuation(
            RequiredForce forces,
            string floodZoneWkt,
            IGeoService geoProvider,
            int coordSystemCode,
            List<EvacueeObject> evacueeObjectList,
            TransportType floatingCraft,
            TransportType landTransport,
            int evacuationTime,
            int totalRescueForces)
        {
            // Prepared types taken from input may still have no name. They get default names here
            // so that the operations below show a readable resource.
            if (string.IsNullOrEmpty(floatingCraft.Name))
            {
                floatingCraft.Name = DEFAULT_WATER_TRANSPORT_NAME;
            }
            if (string.IsNullOrEmpty(landTransport.Name))
            {
                landTransport.Name = DEFAULT_LAND_TRANSPORT_NAME;
            }

            var evacuationPointsLayerName = _taskSettings.EvacuationPointsLayerName;
            // Without an evacuation points layer, planning stops here, leaving the craft counts
            // and EvacuationOperation unset on forces.
            if (string.IsNullOrEmpty(evacuationPointsLayerName))
            {
                return;
            }
            var roadsLayerName = _taskSettings.RoadsLayerName;

            var floodZone = Primitive.FromWkt(floodZoneWkt, WKTImportFlags.None);
            if (floodZone.IsEmpty)
            {
                return;
            }
            var roadBuffer = _taskSettings.EvacuationPointBuffer;
            // Builds a ring around the flood zone: the zone is buffered by EvacuationPointBuffer
            // and the zone itself is subtracted. Evacuation points are searched only inside this
            // ring.
            var enlargedFloodZonePrimitive = floodZone.Buffer(roadBuffer, BUFFER_ROUND_POINTS).Substruction(floodZone);

            var evacuationResult = this._CalculateFreshetEvacuationRoutes(
                geoProvider, coordSystemCode,
                evacueeObjectList, floodZone,
                evacuationPointsLayerName, enlargedFloodZonePrimitive, roadsLayerName);

            var evacuationTimeHours = (double)evacuationTime / MINUTES_PER_HOUR;

            var routesOp = new List<Operation>();

            // The fallbacks apply only if a prepared type still has a null value after
            // _Prepare*TransportType.
            double waterSpeedKmPerHour = floatingCraft.Speed ?? DEFAULT_WATER_TRANSPORT_SPEED;
            double waterBoardingTimeMinutes = floatingCraft.BoardingTime ?? DEFAULT_WATER_TRANSPORT_BOARDING_TIME;
            double waterTransportCapacity = floatingCraft.Capacity ?? DEFAULT_WATER_TRANSPORT_CAPACITY;
            
            double offroadSpeedKmPerHour = landTransport.Speed ?? DEFAULT_LAND_TRANSPORT_SPEED;
            double offroadBoardingTimeMinutes = landTransport.BoardingTime ?? DEFAULT_LAND_TRANSPORT_BOARDING_TIME;
            double offroadTransportCapacity = landTransport.Capacity ?? DEFAULT_LAND_TRANSPORT_CAPACITY;

            // Tracks the longest single water-plus-land cycle across all routes. It is the lower
            // bound for the overall operation duration.
            double maxTransportationTimeHours = 0;

            int floatingCraftsTotal = 0;
            int offroadCarsTotal = 0;
            foreach (var route in evacuationResult.Routes)
            {
                // Distances are doubled for a round trip and converted to kilometers, so a 3000 m
                // water leg gives 6 km.
                double waterJourneyLengthKm = 2 * route.WaterDistance / METERS_PER_KILOMETER;
                double offroadJourneyLengthKm = 2 * (route.RoadDistance + route.OffroadDistance) / METERS_PER_KILOMETER;

                // Water length is multiplied by 1.45 before dividing by speed, and boarding time
                // is added in hours. With 6 km at 9 km/h and 5 minutes of boarding: 6 × 1.45 / 9 +
                // 5/60 ≈ 1.05 h.
                double waterJourneyTimeHours = waterJourneyLengthKm * 1.45d / waterSpeedKmPerHour + waterBoardingTimeMinutes / MINUTES_PER_HOUR;
                double offroadJourneyTimeHours = offroadJourneyLengthKm / offroadSpeedKmPerHour + offroadBoardingTimeMinutes / MINUTES_PER_HOUR;

                // Both cycle times are scaled by 1.875, which equals the product of the 1.5 and
                // 1.25 coefficient constants. For example, 1.05 h becomes about 1.97 h.
                waterJourneyTimeHours *= 1.875d; // включить работу под водой
                offroadJourneyTimeHours *= 1.875d; // включить работу под водой

                // Vehicle-hours needed equal people × cycle time × 1.2 / capacity. For example,
                // 100 people × 1.97 h × 1.2 / 10 seats ≈ 23.6 vehicle-hours.
                double waterTransportVolumeHoursRequired = route.NumPeople * waterJourneyTimeHours * TRANSPORT_OPERATING_FACTOR / waterTransportCapacity;
                double offroadTransportVolumeHoursRequired = route.NumPeople * offroadJourneyTimeHours * TRANSPORT_OPERATING_FACTOR / offroadTransportCapacity;
                
                // Hours available for the evacuation; for example, 180 minutes gives 3.
                double availableHours = evacuationTime / MINUTES_PER_HOUR;

                // The craft count is enough for all vehicle-hours to fit in the window. For
                // example, 23.6 / 3 h = 7.9, rounded up to 8 boats.
                int floatingCraftCount = (int)Math.Ceiling(waterTransportVolumeHoursRequired / availableHours);
                int vehicleCount = (int)Math.Ceiling(offroadTransportVolumeHoursRequired / availableHours);
                // Vehicle-hours are divided by the craft count and rounded up, so 23.6 / 8 gives
                // 3. This becomes NumCycles and multiplies the cycle time into Duration.
                int waterJourneyCount = (int)Math.Ceiling(waterTransportVolumeHoursRequired / floatingCraftCount);
                int offroadJourneyCount = (int)Math.Ceiling(offroadTransportVolumeHoursRequired / vehicleCount);

                // Counts are added per route, so craft are not shared between routes in the
                // totals.
                floatingCraftsTotal += floatingCraftCount;
                offroadCarsTotal += vehicleCount;
                // A source without a name is labeled with the formatted coordinates of its
                // geometry center.
                if (string.IsNullOrEmpty(route.Source.Name))
                {
                    route.Source.Name = _FormatPointCoordinates(
                        (PointD)route.Source.Geometry.GetCenter(),
                        coordSystemCode);
                }

                // Also replaces the placeholder name that _GetEvacuationPoints gives to points
                // without a NAME value.
                if (string.IsNullOrEmpty(route.Target.Name) ||
                    route.Target.Name == @"<наименование не задано>")
                {
                    route.Target.Name = _FormatPointCoordinates(
                        route.Target.Point,
                        coordSystemCode);
                }

                if (waterJourneyTimeHours + offroadJourneyTimeHours > maxTransportationTimeHours)
                    maxTransportationTimeHours = waterJourneyTimeHours + offroadJourneyTimeHours;
                // The water leg runs from the source to the assembly point. RouteLength is the
                // one-way distance in meters, while the cycle time uses the round trip.
                var waterTransportationOperation = new TransportationOperation()
                {
                    Name = "Эвакуация по воде",
                    Description = "Эвакуация из " + route.Source.Name + " в " + "СЭП",
                    Amount = route.NumPeople,
                    Units = "чел",
                    ForcesAndEquipment = new ResourceAmount[]
                    {
                        new ResourceAmount { Type = floatingCraft, Amount = floatingCraftCount}
                    },
                    Source = route.Source.Name,
                    RouteLength = route.WaterDistance,
                    Duration = TimeSpan.FromHours(waterJourneyTimeHours * waterJourneyCount),
                    CycleDuration = TimeSpan.FromHours(waterJourneyTimeHours),
                    NumCycles = waterJourneyCount
                };

                // The land leg runs from the assembly point to the target. Its length includes
                // both the road and the off-road distance.
                var offroatTransportationOperation = new TransportationOperation()
                {
                    Name = "Эвакуация по суше",
                    Description = "Эвакуация из " + "СЭП в " + route.Target.Name,
                    Amount = route.NumPeople,
                    Units = "чел",
                    ForcesAndEquipment = new ResourceAmount[]
                    {
                        new ResourceAmount { Type = landTransport, Amount = vehicleCount}
                    },
                    Destination = route.Target.Name,
                    RouteLength = route.OffroadDistance + route.RoadDistance,
                    Duration = TimeSpan.FromHours(offroadJourneyTimeHours * offroadJourneyCount),
                    CycleDuration = TimeSpan.FromHours(offroadJourneyTimeHours),
                    NumCycles = offroadJourneyCount
                };

                // The parent operation for the route carries both resources and holds the two legs
                // as suboperations.
                var routeTransportationOperation = new TransportationOperation()
                {
                    Name = "Эвакуация по воде и по суше",
                    Description = "Эвакуация из " + route.Source.Name + " в " + route.Target.Name,
                    Amount = route.NumPeople,
                    Units = "чел",
                    ForcesAndEquipment = new ResourceAmount[]
                    {
                        new ResourceAmount { Type = floatingCraft, Amount = floatingCraftCount},
                        new ResourceAmount { Type = landTransport, Amount = vehicleCount}
                    },
                    Source = route.Source.Name,
                    Destination = route.Target.Name,
                    RouteLength = route.WaterDistance + route.OffroadDistance + route.RoadDistance,
                    Suboperations =
                    { waterTransportationOperation, offroatTransportationOperation }
                };
                
                routesOp.Add(routeTransportationOperation);
            }

            // The totals over all routes become the craft and vehicle counts reported on forces.
            forces.NFloatingCrafts = floatingCraftsTotal;
            forces.NCars = offroadCarsTotal;

            var lifeGuards = new ForceType
            {
                Name = "Спасатели",
                Units = "чел"
            };

            // Duration is the longer of the evacuation window and the longest single cycle. For
            // example, a 3 h window with a 1.97 h longest cycle gives 3 h. The rescuer amount is
            // the PowerOfSalvation passed in.
            forces.EvacuationOperation = new Operation()
            {
                Name = "Эвакуация по воде и по суше",
                Amount = evacuationResult.Routes.Sum(route => route.NumPeople),
                Units = "чел",
                ForcesAndEquipment = new ResourceAmount[]
                {
                        new ResourceAmount { Type = lifeGuards, Amount = totalRescueForces},
                        new ResourceAmount { Type = floatingCraft, Amount = floatingCraftsTotal},
                        new ResourceAmount { Type = landTransport, Amount = offroadCarsTotal}
                },
                Suboperations = routesOp,
                Duration = TimeSpan.FromHours(Math.Max(evacuationTimeHours, maxTransportationTimeHours))
            };
        }

        /// <summary>
        /// Рассчитать маршруты эвакуации от затопляемых объектов до пунктов временного размещения.
        /// </summary>
        /// <param name="geoProvider">Поставщик геоданных.</param>
        /// <param name="coordSystemCode">Код системы координат.</param>
        /// <param name="evacueeObjectList">Список эвакуируемых объектов.</param>
        /// <param name="floodZone">Зона затопления.</param>
        /// <param name="evacuationPointsLayerName">Слой с точками эвакуации.</param>
        /// <param name="enlargedFloodZonePrimitive">Расширенная зона затопления: на указанные в настройках метры.</param>
        /// <param name="roadsLayerName">Слой с дорогами.</param>
        /// <returns>Результаты расчетов для водной и почвенной эвакуации.</returns>
        private FreshetEvacuationResult _CalculateFreshetEvacuationRoutes(
            IGeoService geoProvider,
            int coordSystemCode,
            List<EvacueeObject> evacueeObjectList,
            Primitive floodZone,
            string evacuationPointsLayerName,
            Primitive enlargedFloodZonePrimitive,
            string roadsLayerName)
        {
            // Evacuation points are looked up within the enlarged ring, not the flood zone itself.
            var input = new FreshetEvacuationInputData
            {
                FloodZone = floodZone,
                EvacueeObjects = evacueeObjectList,
                EvacuationPoints = _GetEvacuationPoints(
                geoProvider,
                evacuationPointsLayerName,
                enlargedFloodZonePrimitive.ToWkt(),
                coordSystemCode)
            };
            // A configured roads layer selects the calculator that takes roads as input. Without
            // one, the plain calculator is used and Roads stays unset.
            if (!string.IsNullOrEmpty(roadsLayerName))
            {
                input.Roads = _TryGetRoads(geoProvider, roadsLayerName, floodZone, _taskSettings.RoadsBuffer, coordSystemCode);
                return new FreshetEvacuationCalculatorEx().Calculate(input);
            }
            else
            {
                return new FreshetEvacuationCalculator().Calculate(input);
            }
        }

        /// <summary>
        /// Получить список объектов из слоя дорог в буфере вокруг зоны затопления.
        /// </summary>
        /// <param name="geoProvider">Поставщик геоданных.</param>
        /// <param name="roadsLayerName">Имя слоя с дорогами.</param>
        /// <param name="floodZone">Зона затопления.</param>
        /// <param name="roadBuffer">Ширина буфера вокруг зоны затопления (в метрах).</param>
        /// <returns>Список объектов из слоя дорог в буфере вокруг зоны затопления.</returns>
        private IList<Primitive> _TryGetRoads(IGeoService geoProvider, string roadsLayerName, Primitive floodZone, int roadBuffer, int coordSystemCode)
        {
            // Roads are fetched by the bounding box of the buffered zone. Roads inside the box but
            // outside the buffer itself are included too.
            var searchZone = floodZone.Buffer(roadBuffer, BUFFER_ROUND_POINTS);
            return geoProvider.GetObjects(roadsLayerName, searchZone.Extent, coordSystemCode).Select(r => r.Geometry).ToList();
        }

        /// <summary>
        /// Получить список объектов населенных пунктов, войдящих в зону затопления.
        /// </summary>
        /// <param name="populationProvider">Сервис для работы с данными о населении.</param>
        /// <param name="layerName">Имя слоя.</param>
        /// <param name="townArray">Список населенных пунктов, входящих в зону затопления.</param>
        /// <returns>Объекты населенных пунктов, войдящих в зону затопления.</returns>
        private List<EvacueeObject> _GetTownPopulation(IPopulationProvider populationProvider, string layerName, MapObject[] townArray,
            int coordSystemCode)
        {
            List<EvacueeObject> firstTownPopEvacueeObjectList = new List<EvacueeObject>();
            foreach (var townObject in townArray)
            {
                // Each town becomes one evacuee object whose population comes from the provider
                // over the given layer inside the town geometry, located at the town's center.
                int townPop = populationProvider.GetPopulationBySpatialFilter(layerName, townObject.Geometry.ToWkt(), coordSystemCode, "");
                firstTownPopEvacueeObjectList.Add(new EvacueeObject { Geometry = townObject.Geometry, NumEvacuees = townPop, Location = (PointD)townObject.Geometry.GetCenter() });
            }
            return firstTownPopEvacueeObjectList;
        }

        /// <summary>
        /// Получить список объектов жилых зданий (сельское население), входящих в зону затопления.
        /// </summary>
        /// <param name="populationProvider">Сервис для работы с данными о населении.</param>
        /// <param name="layerName">Имя слоя с объектами населенных пунктов.</param>
        /// <param name="floodZonePrimitive">Зона затопления.</param>
        /// <returns>Объекты жилых зданий сельских населенных пунктов.</returns>
        private List<EvacueeObject> _GetRuralPopulation(IPopulationProvider populationProvider, string layerName, Primitive floodZonePrimitive,
            int coordSystemCode)
        {
            // The provider returns settlement geometries as WKT keys with their population as
            // values. Each pair becomes one evacuee object.
            return populationProvider.GetPopulationForObjectsBySpatialFilter(layerName, floodZonePrimitive.ToWkt(), coordSystemCode)
                .Select(pair =>
                {
                    // Population is summed from the buildings layer inside the settlement. This
                    // reads CommonSettings.Instance directly rather than the captured
                    // _taskSettings.
                    int pop = populationProvider.GetPopulationBySpatialFilter(CommonSettings.Instance.TaskSettings.FreshetTask.BuildingsLayerName,
                        pair.Key, coordSystemCode,
                        "");
                    var evacueeobj = new EvacueeObject
                    {
                        Geometry = Primitive.FromWkt(pair.Key, WKTImportFlags.None)
                    };
                    // When no buildings population is found inside the settlement, the
                    // settlement's own value is used.
                    evacueeobj.NumEvacuees = pop == 0 ? pair.Value : pop;
                    evacueeobj.Location = (PointD)evacueeobj.Geometry.GetCenter();
                    return evacueeobj;
                }).ToList();
        }

        /// <summary>
        /// Loads evacuation points that intersect the given zone, which is the enlarged ring here.
        /// Each point keeps projected coordinates for routing and WGS 84 latitude and longitude for
        /// display.
        /// </summary>
        private List<EvacuationPoint> _GetEvacuationPoints(IGeoService geoProvider, string evacuationPointLayerName, string floodZoneWkt,
            int coordSystemCode)
        {
            var floodZone = Primitive.FromWkt(floodZoneWkt, WKTImportFlags.None);

            var pvrObjectsList =
                geoProvider.GetIntersection(evacuationPointLayerName, floodZone, coordSystemCode);

            Trace.WriteLine("Для обределения вместимости ПВР мспользуется поле Capacity(int)");

            return pvrObjectsList.Select(mapObject =>
            {
                var evacuationPoint = new EvacuationPoint
                {
                    Point = (PointD)mapObject.Geometry.GetCenter(),
                    Capacity = mapObject.Semantics.TryGetValue("Capacity", 150),
                    Name = mapObject.Semantics.TryGetValue("NAME", "<наименование не задано>")
                };
                var point = geoProvider.Transform(evacuationPoint.Point, coordSystemCode, WGS84);
                evacuationPoint.Latitude = point.Y;
                evacuationPoint.Longitude = point.X;
                return evacuationPoint;
            }).Where(o => PrimitiveOp.IsPointInside(o.Point.ToPointF(), floodZone, true)).ToList();
        }

        #region Координаты.

        /// <summary>
        /// Получить строковое представление координат точки.
        /// </summary>
        /// <param name="point">Точка.</param>
        /// <param name="projectionCode">Код проекции координат точки.</param>
        /// <returns>Строковое представление координат точки.</returns>
        private String _FormatPointCoordinates(PointD point, Int32 projectionCode)
        {
            PointD latLonWGS84;
            // Coordinates within ±200 on X and ±90 on Y are taken as geographic degrees already.
            // Anything larger is reprojected from projectionCode to WGS 84.
            if (point.X >= -200 && point.X <= 200 && point.Y >= -90 && point.Y <= 90)
            {
                latLonWGS84 = point;
            }
            else
            {
                var geoTransform = GeoTransform.FromCodes(projectionCode, WGS84);
                latLonWGS84 = geoTransform.Transform(point);
            }
            // The result is latitude first, then longitude, separated by "; ".
            return _FormatLatitude(latLonWGS84.Y) + "; " + _FormatLongitude(latLonWGS84.X);
        }

        private String _FormatLatitude(Double latitude)
        {
            // After normalization, a negative latitude is printed as its absolute value with the
            // southern suffix.
            latitude = _NormalizeAngle(latitude);
            if (latitude < 0)
            {
                return _FormatAngle(-latitude) + " ЮШ";
            }
            return _FormatAngle(latitude) + " СШ";
        }

        private String _FormatLongitude(Double longitude)
        {
            // After normalization, a negative longitude is printed as its absolute value with the
            // western suffix.
            longitude = _NormalizeAngle(longitude);
            if (longitude < 0)
            {
                return _FormatAngle(-longitude) + " ЗД";
            }
            return _FormatAngle(longitude) + " ВД";
        }

        /// <summary>
        /// Привести величину угла к диапазону от -180 до 180 градусов.
        /// </summary>
        /// <param name="angleInDegrees">Угол в градусах.</param>
        /// <returns>Нормализованное значение угла.</returns>
        private Double _NormalizeAngle(Double angleInDegrees)
        {
            var normalized = angleInDegrees;
            // Adds or subtracts full turns until the angle lies in [-180, 180]. For example, 190
            // becomes -170, and -540 stops at -180.
            for (; normalized < -180; normalized += 360) ;
            for (; normalized > 180; normalized -= 360) ;
            return normalized;
        }

        /// <summary>
        /// Сформатировать угловую координату (градусы, минуты, секунды).
        /// </summary>
        /// <param name="angle">Угловая координата (в градусах).</param>
        /// <returns>Строковое представление угловой координаты.</returns>
        /// <exception cref="System.ArgumentException">Угол не может быть отрицательным.</exception>
        private String _FormatAngle(Double angle)
        {
            // The format methods pass only non-negative magnitudes; a negative input throws.
            if (angle < 0)
            {
                throw new ArgumentException("angle");
            }
            // Splits the degrees into whole degrees, minutes, seconds and thousandths of a second.
            // For example, 10.3125 becomes 10, 18 and 45, giving 10°18'45.000".
            int degrees = (int)Math.Floor(angle);
            int minutes = (int)Math.Floor((angle - degrees) * MINUTES_PER_HOUR);
            int seconds = (int)Math.Floor((((angle - degrees) * MINUTES_PER_HOUR) - minutes) * MINUTES_PER_HOUR);

            int milliseconds = (int)Math.Round(((((((angle - degrees) * MINUTES_PER_HOUR) - minutes) * MINUTES_PER_HOUR) - seconds) * METERS_PER_KILOMETER));

            return string.Format("{0}°{1:00}'{2:00}.{3:000}\"", degrees, minutes, seconds, milliseconds);                       
        }
        #endregion Координаты.

        #region MapObject
        /// <summary>
        /// Reads a semantic field of a map object, returning defaultValue when the field is absent.
        /// </summary>
        private static T GetValue<T>(MapObject mo, string semanticFieldName, T defaultValue)
        {
            return mo.Semantics.TryGetValue<T>(semanticFieldName, defaultValue);
        }

        private static int GetPopulation(MapObject mapObject, int defaultValue)
        {
            // For polygons that store their full geometry, the population is multiplied by the
            // area ratio rounded up. A clipped area of 40 against a full area of 100 gives
            // ceil(0.4) = 1, leaving the value unchanged. A ratio of 2.5 triples it.
            var population = GetValue(mapObject, POPULATION_FIELD_NAME, defaultValue);
            if (mapObject.Geometry.GeometryType == GeometryType.Polygon)
            {
                var originalGeometry = GetValue(mapObject,
                    FULL_GEOMETRY_FIELD_NAME,
                    new Primitive(GeometryType.Polygon));
                if (!originalGeometry.IsEmpty)
                {
                    population *= (int)Math.Ceiling(
                        mapObject.Geometry.GetArea() / originalGeometry.GetArea());
                }
            }
            return population;
        }


        /// <summary>
        /// Summary values of all mapObjects. default value will return in case of empty collection
        /// </summary>
        private static int GetSumm(IEnumerable<MapObject> mapObjects, int defaultValue)
        {
            // A null or empty collection returns defaultValue. Otherwise each object's population
            // is read with a default of 0 and summed.
            return (mapObjects == null || !mapObjects.Any()) ? defaultValue : mapObjects.Select(mo => GetPopulation(mo, 0)).Sum();
        }
        #endregion
    }
}
