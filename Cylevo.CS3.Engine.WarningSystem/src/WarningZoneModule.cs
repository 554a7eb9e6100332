/*
 * Computes a warning zone for an accident zone given as WKT and writes the result onto a
 * WarningZone object: its geometry, coordinate system code, warning system type and a list of
 * names. If an optional point is given and the first facility found at that point carries a local
 * warning zone that fully contains the accident zone, that local zone is used. Otherwise the code
 * queries municipalities intersecting the accident zone and, when an evacuation layer is
 * configured, evacuation zones as well. Layer names come from the shared settings singleton, and
 * all spatial queries and reprojections go through the injected geo service.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Model.Common;
using Cylevo.InterMap.Geometry;
using static System.Diagnostics.Trace;

namespace Cylevo.CS3.Engine.WarningSystem
{
    public static class WarningZoneModule
    {
        #region Constants

        private const string LOCAL_WARNING_ZONE_FIELD_NAME = "LocalWarningZone";

        private const string LOCAL_WARNINGZONE_COORDINATE_SYSTEM_CODE_FIELD_NAME = "CoordSystemCodeLocalWarningZone";

        private const string WARNINGZONE_NAME_FIELD_NAME = "Name";

        #endregion

        /// <summary>
        /// Returns without changing warningZone when the accident WKT is null or empty. Fields that
        /// a branch does not assign keep whatever values they held before the call.
        /// </summary>
        public static void Calculate(this WarningZone warningZone, IGeoService geoService,
            string accidentZoneWkt, int coordSystemCodeAccidentZone, GeoPoint? point = null)
        {
            if (string.IsNullOrEmpty(accidentZoneWkt))
            {
                return;
            }

            WriteLine("Расчет зоны оповещения");

            // The output coordinate system falls back to the accident zone's code only when the
            // zone's own code is 0. For example, a zone code of 0 with an accident code of 7 gives
            // 7, while a zone code of 3 stays 3.
            var coordSystemCode = warningZone.CoordSystemCode == 0
                ? coordSystemCodeAccidentZone
                : warningZone.CoordSystemCode;


            var settings = CommonSettings.Instance.TaskSettings.WarningZoneTask;

            var poObjectsLayerName = settings.POOLayerName;
            var municipalityObjectsLayerName = settings.MunitipalityLayerName;

            // The accident geometry stays in its own coordinate system. Only the local zone is
            // brought into that system before the containment test.
            var accidentZone = Primitive.FromWkt(accidentZoneWkt, coordSystemCodeAccidentZone);

            // Both start as empty multipolygons, so IsEmpty is a valid test on paths where they
            // are never filled.
            var localWarningZone = new Primitive(GeometryType.MultiPolygon);
            var zoneEvacuationZone = new Primitive(GeometryType.MultiPolygon);
            // Stays 0 when there is no point or no facility is found. In that case the local zone
            // is also empty, so the local branch below is skipped.
            var localWarnignZoneCode = 0;

            //если есть точка получаем локальные зоны ПОО
            if (point != null)
            {
                WriteLine(string.Format("Поиск ПОО по точке ЧС '{0}°, {1}°'", point.Value.Longitude, point.Value.Latitude));
                var accidentPoint = new PointF((float)point.Value.Longitude, (float)point.Value.Latitude);
                // The point is queried in the point's own coordinate system, not the accident
                // zone's. Longitude and latitude are narrowed to float for PointF.
                var mapObjectsPoo = geoService.GetObjects(poObjectsLayerName,
                    PrimitiveFactory.Point(accidentPoint), point.Value.CoordinateSystemCode);

                var localWarningZoneWkt = string.Empty;
                WriteLine(string.Format("Найдено {0} ПОО", mapObjectsPoo.Length));
                if (mapObjectsPoo.Length > 0)
                {
                    WriteLine("Берем за основу первый объект. Пробуем получить зону локальной системы оповещения объекта.");
                    var pooMapObject = mapObjectsPoo[0];
                    // Only the first facility returned is examined, even when several are found.
                    // Missing semantics give an empty WKT and a code of 0.
                    localWarningZoneWkt = pooMapObject.Semantics.TryGetValue(LOCAL_WARNING_ZONE_FIELD_NAME, string.Empty);
                    localWarnignZoneCode = pooMapObject.Semantics.TryGetValue(
                        LOCAL_WARNINGZONE_COORDINATE_SYSTEM_CODE_FIELD_NAME, 0);
                }

                if (!string.IsNullOrEmpty(localWarningZoneWkt))
                {
                    WriteLine(string.Format("Найдена зона локальной системы оповещения '{0}'.", localWarningZoneWkt));
                    // Parsed in the coordinate system read from the facility's semantics and brought
                    // into the accident zone's system before the coverage test below.
                    localWarningZone = Primitive.FromWkt(localWarningZoneWkt, localWarnignZoneCode);
                    if (localWarnignZoneCode != coordSystemCodeAccidentZone)
                    {
                        localWarningZone = geoService.Transform(localWarningZone, localWarnignZoneCode, coordSystemCodeAccidentZone);
                        localWarnignZoneCode = coordSystemCodeAccidentZone;
                    }
                }
            }

            //если ЧС попала в область покрытия локальня зона оповещения об авариии
            if (!localWarningZone.IsEmpty && PrimitiveOp.CheckForOverlay(accidentZone, localWarningZone, OverlayType.Within))
            {
                // Reached only when the accident zone lies within the local zone. Partial overlap
                // falls through to the municipality search.
                TraceInformation("Зона ЧС покрывается локальной системой оповещения объекта.");
                warningZone.WarningSystemType = WarningSystemType.Local;
                // The local zone is now in the accident zone's coordinate system; it is
                // reprojected only when that code differs from the target system.
                if (coordSystemCode != localWarnignZoneCode)
                {
                    localWarningZone = geoService.Transform(localWarningZone, localWarnignZoneCode, coordSystemCode);
                }

                warningZone.Wkt = localWarningZone.ToWkt();
                warningZone.CoordSystemCode = coordSystemCode;
            }
            else
            {
                TraceInformation("Выполняем поиск муниципальных районов, попавших в зону ЧС.");
                // The accident geometry is passed together with the output code. The result
                // decides the warning system type in both sub-branches below.
                var mapObjectsMunicipality = geoService.GetObjects(municipalityObjectsLayerName, accidentZone, coordSystemCode);

                var emergencyEvacuationZoneMunicipalityNames = new List<string>();
                var evacuationZoneLayerName = settings.EmergencyEvacuationZoneLayerName;
                if (!string.IsNullOrEmpty(evacuationZoneLayerName))
                {
                    TraceInformation("Выполняем поиск зон экстренной эвакуации, попавших в зону ЧС.");
                    // Evacuation zones are searched only when a layer name is configured.
                    // Otherwise the municipality-only path below runs.
                    var mapObjectsEvacuation = geoService.GetObjects(evacuationZoneLayerName, accidentZone, coordSystemCode);
                    TraceInformation(string.Format("Найдено {0} зон.", mapObjectsEvacuation.Count()));
                    if (mapObjectsEvacuation.Count() > 0)
                    {
                        // All found evacuation geometries are merged into one shape. Names come
                        // from the same objects, with missing or empty ones dropped.
                        zoneEvacuationZone = PrimitiveOp.Union(mapObjectsEvacuation.Select(mapObject => mapObject.Geometry));
                        emergencyEvacuationZoneMunicipalityNames = mapObjectsEvacuation.Select(
                            mapObject => mapObject.Semantics.TryGetValue(WARNINGZONE_NAME_FIELD_NAME, string.Empty))
                            .Where(name => !string.IsNullOrEmpty(name)).ToList();
                    }
                    // The geometry is overwritten only when the union is not empty. If it is
                    // empty, the previous Wkt and code remain and the names are taken from the
                    // municipalities instead.
                    if (!zoneEvacuationZone.IsEmpty)
                    {
                        warningZone.Wkt = zoneEvacuationZone.ToWkt();
                        warningZone.CoordSystemCode = coordSystemCode;
                    }
                    else
                    {
                        emergencyEvacuationZoneMunicipalityNames = mapObjectsMunicipality.Select(
                            mapObject => mapObject.Semantics.TryGetValue(WARNINGZONE_NAME_FIELD_NAME, string.Empty))
                            .Where(name => !string.IsNullOrEmpty(name)).ToList();
                    }

                    // One municipality gives Territorial and more than one gives Federal. With
                    // zero municipalities the type is left unchanged, but the names array is still
                    // replaced, possibly with an empty one.
                    if (mapObjectsMunicipality.Count() == 1)
                        warningZone.WarningSystemType = WarningSystemType.Territorial;
                    else if (mapObjectsMunicipality.Count() > 1)
                        warningZone.WarningSystemType = WarningSystemType.Federal;
                    warningZone.MuniсipalityNames = emergencyEvacuationZoneMunicipalityNames.ToArray();
                }

                else if (mapObjectsMunicipality.Length == 1)
                {
                    // Without an evacuation layer, a single municipality supplies the geometry and
                    // the name. A missing name falls back to a fixed default string.
                    warningZone.WarningSystemType = WarningSystemType.Territorial;
                    warningZone.Wkt = mapObjectsMunicipality[0].Geometry.ToWkt();
                    warningZone.CoordSystemCode = coordSystemCode;
                    var municipalityName = mapObjectsMunicipality[0].Semantics.TryGetValue(WARNINGZONE_NAME_FIELD_NAME, "<без названия>");
                    warningZone.MuniсipalityNames = new[] { municipalityName };
                    TraceInformation(string.Format("Найден только один район '{0}' - необходимо задействовать местную систему оповещения", municipalityName));
                }
                else if (mapObjectsMunicipality.Length > 1)
                {
                    TraceInformation(string.Format("Найдено {0} районов - необходимо задействовать территориальный уровень систем оповещения в части указанных районов.",
                        mapObjectsMunicipality.Length));
                    // Starts as null so that the first geometry is taken as-is and each later one
                    // is merged into it. For example, three municipalities give ((A ∪ B) ∪ C).
                    Primitive geometry = null;
                    foreach (var mapObject in mapObjectsMunicipality)
                    {
                        geometry = geometry == null ? mapObject.Geometry : PrimitiveOp.Union(geometry, mapObject.Geometry);
                        var municipalityName = mapObject.Semantics.TryGetValue(WARNINGZONE_NAME_FIELD_NAME, "<без названия>");
                        // Because the fallback name is non-empty, only names stored as empty
                        // strings in the semantics are skipped here.
                        if (!string.IsNullOrEmpty(municipalityName))
                        {
                            emergencyEvacuationZoneMunicipalityNames.Add(municipalityName);
                            WriteLine(string.Format("Запуск системы оповещения в '{0}'.", municipalityName));
                        }
                    }

                    warningZone.WarningSystemType = WarningSystemType.Federal;
                    // The null-conditional operator covers the case where geometry was never
                    // assigned, although this branch runs only when at least two municipalities
                    // are present.
                    warningZone.Wkt = geometry?.ToWkt();
                    warningZone.CoordSystemCode = coordSystemCode;
                    warningZone.MuniсipalityNames = emergencyEvacuationZoneMunicipalityNames.ToArray();
                }
            }
        }
    }
}
