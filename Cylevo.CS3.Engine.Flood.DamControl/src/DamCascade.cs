/*
 * Builds a cascade of dams and rivers from task configuration, optionally pre-filling each dam
 * from a map-layer object and then letting non-empty configuration values override it.
 * Level-volume and valve tables are read from resources embedded in an assembly and stored in two
 * dictionaries on the cascade, keyed by dam Id and by valve object. Dams and rivers are all
 * created first and collected with their downstream names, and only then are the Next links
 * resolved, so a name may point to an object defined later in the configuration. The protected
 * LoadDam and LoadValve build the same objects from explicit arguments instead of configuration.
 */
using Cylevo.CS3.Configurations.DamControl;
using Cylevo.CS3.Configurations.Tasks;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Model.Flood.DamControl;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DamSpillwayType = Cylevo.CS3.Configurations.DamControl.DamSpillwayType;

namespace Cylevo.CS3.Engine.Flood.DamControl
{
    /// <summary>
    /// Многоводохранилищный каскад
    /// </summary>
    public class DamCascade
    {
        public static DamCascade FromConfiguration(DamControlTaskElement damControlTaskElement, Assembly resourceAssembly, IGeoService geoService)
        {
            // With no geo service the list stays null and every dam is built from configuration
            // alone.
            var mapObjects = geoService?.GetObjects(damControlTaskElement.DamLayerName, ExtentF.Empty, null, null);
            var damCascade = new DamCascade { _ResourceAssembly = resourceAssembly };
            var hydroObjectNextNameDict = new Dictionary<HydroObject, string>();
            var hydroObjectNamesDict = new Dictionary<string, HydroObject>();
            var hydroObjects = new List<HydroObject>();
            foreach (var damElement in damControlTaskElement.Dams)
            {
                var dam = new Dam();
                if (mapObjects != null)
                {
                    // The map object is found by the configured Id, or by ShortName only when no
                    // Id is configured.
                    var mapObject = damCascade._GetDamMapObjectByElement(mapObjects, damElement);
                    if (mapObject != null)
                    {
                        damCascade._ReadDamFromMapObject(dam, mapObject);
                    }
                }

                // Остальные параметры берём из конфигурации
                var volumeTable = damCascade._LoadVolumeTable(damElement.VolumeTableFileName);
                // A conflict is only raised when both the map object and the configuration supply
                // a value; if either side is empty the other one is used.
                if (dam.Id != null && !string.IsNullOrEmpty(damElement.Id) && dam.Id != damElement.Id)
                {
                    throw new Exception($"Идентификатор водохранилища в слое {damControlTaskElement.DamLayerName} (Id={dam.Id}) не совпадает с идентификатором в конфигурации (Id={damElement.Id})");
                }
                if (dam.ShortName != null && !string.IsNullOrEmpty(damElement.ShortName) && dam.ShortName != damElement.ShortName)
                {
                    throw new Exception($"Короткое имя водохранилища в слое {damControlTaskElement.DamLayerName} ({dam.ShortName}) не совпадает с коротким именем в конфигурации ({damElement.ShortName})");
                }

                // Non-empty configuration strings replace whatever the map object supplied.
                if (!string.IsNullOrEmpty(damElement.Id)) dam.Id = damElement.Id;
                if (!string.IsNullOrEmpty(damElement.Name)) dam.Name = damElement.Name;
                if (!string.IsNullOrEmpty(damElement.ShortName)) dam.ShortName = damElement.ShortName;

                // Nullable configuration values win when present; otherwise the map value, or the
                // Dam's own initial value, is kept.
                dam.HeightSystemCorrection = damElement.HeightSystemCorrection ?? dam.HeightSystemCorrection;
                dam.MinLevel = damElement.UMO ?? dam.MinLevel;
                dam.OptimalLevel = damElement.NPU ?? dam.OptimalLevel;
                dam.MaxLevel = damElement.FPU ?? dam.MaxLevel;
                dam.Latitude = damElement.Latitude ?? dam.Latitude;
                dam.Longitude = damElement.Longitude ?? dam.Longitude;
                // Volumes are computed after the level overrides, so they always match the final
                // levels and the configured volume table.
                dam.MinVolume = volumeTable.VolumeByLevel(dam.MinLevel);
                dam.MaxVolume = volumeTable.VolumeByLevel(dam.MaxLevel);
                dam.OptimalVolume = volumeTable.VolumeByLevel(dam.OptimalLevel);
                // Each valve built here is also registered in _ValveTables as a side effect.
                dam.Valves = damElement.Valves.Select(damValveElement => damCascade._ValveFromConfigurationElement(damValveElement, dam)).ToArray();
                dam.MaxOutflow = dam.Valves.Sum(valve => valve.MaxOutflow);

                // Validation runs after merging, and a level of exactly 0 counts as unset. For
                // example UMO 100, NPU 110, FPU 112 passes, while UMO 115 with NPU 110 fails the
                // order check.
                if (string.IsNullOrEmpty(dam.Id)) throw new Exception("Не задано свойство Id у водохранилища " + (dam.Name ?? "Без имени"));
                if (dam.MinLevel == 0) throw new Exception("Не задан УМО у водохранилища " + (dam.Name ?? dam.Id));
                if (dam.OptimalLevel == 0) throw new Exception("Не задан НПУ у водохранилища " + (dam.Name ?? dam.Id));
                if (dam.MaxLevel == 0) throw new Exception("Не задан ФПУ у водохранилища " + (dam.Name ?? dam.Id));
                if (dam.MinLevel > dam.OptimalLevel) throw new Exception("УМО не должен быть больше НПУ");
                if (dam.MaxLevel < dam.OptimalLevel) throw new Exception("ФПУ не должен быть меньше НПУ");

                // The table is keyed by the final Id, so a later dam with the same Id replaces the
                // earlier table.
                damCascade.SetVolumeTable(dam, volumeTable);

                hydroObjects.Add(dam);
                // Downstream names are only recorded here and resolved after every object exists.
                if (!string.IsNullOrEmpty(damElement.Next)) hydroObjectNextNameDict.Add(dam, damElement.Next);
                // Id and ShortName share one lookup shared by dams and rivers, and the indexer
                // lets a later object silently take over an existing name.
                if (damElement.Id != null) hydroObjectNamesDict[damElement.Id] = dam;
                if (damElement.ShortName != null) hydroObjectNamesDict[damElement.ShortName] = dam;
            }
            foreach (var riverElement in damControlTaskElement.Rivers)
            {
                var river = new River
                {
                    Id = riverElement.Id,
                    Name = riverElement.Name,
                    ShortName = riverElement.ShortName
                };

                hydroObjects.Add(river);
                if (!string.IsNullOrEmpty(riverElement.Next)) hydroObjectNextNameDict.Add(river, riverElement.Next);
                if (riverElement.Id != null) hydroObjectNamesDict[riverElement.Id] = river;
                if (riverElement.ShortName != null) hydroObjectNamesDict[riverElement.ShortName] = river;
            }
            damCascade.HydroObjects = hydroObjects.ToArray();
            damCascade.LowWaterInflow = damControlTaskElement.LowWaterInflow;
            damCascade.HighWaterInflow = damControlTaskElement.HighWaterInflow;
            foreach (var hydroObjectNextName in hydroObjectNextNameDict)
            {
                // A Next name that matches no Id or ShortName throws KeyNotFoundException from the
                // dictionary.
                hydroObjectNextName.Key.Next = hydroObjectNamesDict[hydroObjectNextName.Value];
            }

            return damCascade;
        }
        public static DamCascade FromConfiguration(DamControlTaskElement damControlTaskElement, Assembly resourceAssembly = null)
        {
            // Builds the cascade without a map layer.
            return FromConfiguration(damControlTaskElement, resourceAssembly, null);
        }

        // Общие данные
        public HydroObject[] HydroObjects { get; set; }
        /// <summary>
        /// Copied from the task configuration; not read anywhere in this class.
        /// </summary>
        public double LowWaterInflow { get; set; }
        public double HighWaterInflow { get; set; }

        // Вспомогательные данные
        private Dictionary<string, VolumeTable> _VolumeTables = new Dictionary<string, VolumeTable>();
        /// <summary>
        /// Keyed by the Valve object itself, so a table is found only through the same valve
        /// instance it was registered with.
        /// </summary>
        private Dictionary<Valve, ValveTable> _ValveTables = new Dictionary<Valve, ValveTable>();
        /// <summary>
        /// Set by FromConfiguration; when null, the first resource read fills it with the cascade's
        /// own assembly.
        /// </summary>
        internal Assembly _ResourceAssembly;

        #region Public methods

        /// <summary>
        /// Вернуть таблицу кривой связи уровня и объёма для водохранилища
        /// </summary>
        /// <returns>Таблица</returns>
        public VolumeTable GetVolumeTable(Dam dam)
        {
            // The catch turns any lookup failure, including a missing key or a null Id, into an
            // exception naming the dam Id.
            try
            {
                return _VolumeTables[dam.Id];
            }
            catch
            {
                throw new Exception(string.Format("Таблица кривой связи уровня и объёма водохранилища с идентификатором {0} не задана", dam.Id));
            }
        }

        /// <summary>
        /// Задать таблицу кривой связи уровня и объёма для водохранилища
        /// </summary>
        /// <param name="dam">Водохранилище</param>
        /// <param name="volumeTable">таблица кривой связи</param>
        public void SetVolumeTable(Dam dam, VolumeTable volumeTable)
        {
            // Replaces any table already stored under this Id; a null Id throws from the
            // dictionary.
            _VolumeTables[dam.Id] = volumeTable;
        }

        /// <summary>
        /// Вернуть таблицу сбросного расхода для водосброса и напора
        /// </summary>
        /// <returns>Таблица</returns>
        public ValveTable GetValveTable(Valve valve)
        {
            try
            {
                return _ValveTables[valve];
            }
            catch
            {
                // Any lookup failure is reported with the same message, without saying which valve
                // was involved.
                throw new Exception(string.Format("Таблица сбросного расхода для водосброса не задана"));
            }
        }

        /// <summary>
        /// Задать таблицу сбросного расхода для водосброса и напора
        /// </summary>
        /// <param name="valveTable">таблица сбросного расхода</param>
        public void SetValveTable(Valve valve, ValveTable valveTable)
        {
            _ValveTables[valve] = valveTable;
        }

        /// <summary>
        /// Checks that minLevel ≤ optimalLevel ≤ maxLevel, loads the resource
        /// "&lt;name&gt;-Объём.txt" as the volume table and wires the given valves to the new dam.
        /// </summary>
        protected Dam LoadDam(string name, string shortName, double maxLevel, double optimalLevel, double minLevel, int id, params Valve[] valves)
        {
            if (minLevel > maxLevel) throw new ArgumentException("minLevel");
            if (optimalLevel < minLevel || optimalLevel > maxLevel) throw new ArgumentException("optimalLevel");
            using (var tableStream = _OpenTableFromEmbeddedResource(name + "-Объём.txt"))
            {
                var volumeTable = VolumeTable.Load(tableStream);
                var dam = new Dam { Name = name, ShortName = shortName, Id = $"{id}" };

                SetVolumeTable(dam, volumeTable);

                for (var valveIndex = 0; valveIndex < valves.Length; valveIndex++)
                {
                    // Valves are numbered in argument order: three valves get Index 0, 1, 2 and
                    // ValveId "1", "2", "3".
                    valves[valveIndex].Index = valveIndex;
                    valves[valveIndex].Dam = dam;
                    valves[valveIndex].ValveId = $"{1 + valveIndex}";
                }

                // With no valves the dam's Valves is left as the Dam type initialises it, and
                // MaxOutflow sums to 0.
                if (valves.Length > 0) dam.Valves = valves;
                dam.MinVolume = volumeTable.VolumeByLevel(minLevel);
                dam.MaxVolume = volumeTable.VolumeByLevel(maxLevel);
                dam.OptimalVolume = volumeTable.VolumeByLevel(optimalLevel);
                dam.MinLevel = minLevel;
                dam.MaxLevel = maxLevel;
                dam.OptimalLevel = optimalLevel;
                dam.MaxOutflow = valves.Sum(valve => valve.MaxOutflow);
                return dam;
            }
        }

        protected Valve LoadValve(string valveTableFileName, SpillwayType spillwayType, bool isDiscrete = false)
        {
            using (var tableStream = _OpenTableFromEmbeddedResource(valveTableFileName))
            {
                var valveTable = ValveTable.Load(tableStream);
                // The first cell of the table is taken as the valve's minimum level, and the last
                // cell of the last row as its maximum outflow.
                var minLevel = valveTable[0, 0];
                var maxOutflow = valveTable[valveTable.NumRows - 1, valveTable.NumCols - 1];
                var valve = new Valve
                {
                    MinLevel = minLevel,
                    MaxPosition = valveTable.Positions.Last(),
                    Positions = valveTable.Positions,
                    SpillwayType = spillwayType,
                    MaxOutflow = maxOutflow,
                    IsDiscrete = isDiscrete
                };

                SetValveTable(valve, valveTable);
                return valve;
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// A configured Id takes priority: if it matches nothing, null is returned without falling
        /// back to ShortName.
        /// </summary>
        private MapObject _GetDamMapObjectByElement(IList<MapObject> mapObjects, DamElement damElement)
        {
            if (!string.IsNullOrEmpty(damElement.Id))
            {
                // Matching uses the map object's own Id, while _ReadDamFromMapObject reads the Id
                // from the semantic attribute "Id".
                return mapObjects.FirstOrDefault(mapObject => mapObject.Id == damElement.Id);
            }
            if (!string.IsNullOrEmpty(damElement.ShortName))
            {
                return mapObjects.FirstOrDefault(mapObject => mapObject.Semantics.TryGetValue<string>("ShortName") == damElement.ShortName);
            }
            return null;
        }

        /// <summary>
        /// Overwrites every listed dam field with the map object's semantic attribute values,
        /// before configuration overrides are applied.
        /// </summary>
        private void _ReadDamFromMapObject(Dam dam, MapObject mapObject)
        {
            dam.Id = mapObject.Semantics.TryGetValue<string>("Id");
            dam.ShortName = mapObject.Semantics.TryGetValue<string>("ShortName");
            dam.Name = mapObject.Semantics.TryGetValue<string>("Name");
            dam.MinLevel = mapObject.Semantics.TryGetValue<double>("UMO");
            dam.OptimalLevel = mapObject.Semantics.TryGetValue<double>("NPU");
            dam.MaxLevel = mapObject.Semantics.TryGetValue<double>("FPU");
            dam.HeightSystemCorrection = mapObject.Semantics.TryGetValue<double>("HeightSystemCorrection");
            dam.Latitude = mapObject.Semantics.TryGetValue<double>("Latitude");
            dam.Longitude = mapObject.Semantics.TryGetValue<double>("Longitude");
        }

        /// <summary>
        /// Same construction as LoadValve, except that the Id and spillway type come from the
        /// configuration element and the valve is tied to its dam.
        /// </summary>
        private Valve _ValveFromConfigurationElement(DamValveElement damValveElement, Dam dam)
        {
            ValveTable valveTable;
            // The stream is closed once the table is loaded; the later steps only use the
            // in-memory table.
            using (var tableStream = _OpenTableFromEmbeddedResource(damValveElement.ValveTableFileName))
            {
                valveTable = ValveTable.Load(tableStream);
            }
            var minLevel = valveTable[0, 0];
            var maxOutflow = valveTable[valveTable.NumRows - 1, valveTable.NumCols - 1];
            var valve = new Valve
            {
                ValveId = damValveElement.Id.ToString(),
                MinLevel = minLevel,
                MaxPosition = valveTable.Positions.Last(),
                Positions = valveTable.Positions,
                SpillwayType = _ConvertSpillwayType(damValveElement.SpillwayType),
                MaxOutflow = maxOutflow,
                IsDiscrete = damValveElement.IsDiscrete,
                Dam = dam
            };

            SetValveTable(valve, valveTable);
            return valve;

        }

        private VolumeTable _LoadVolumeTable(string fileName)
        {
            using (var volumeTableStream = _OpenTableFromEmbeddedResource(fileName))
            {
                return VolumeTable.Load(volumeTableStream);
            }
        }

        /// <summary>
        /// GetType() returns the runtime type, so for a derived cascade the default assembly is the
        /// derived class's assembly.
        /// </summary>
        private Stream _OpenTableFromEmbeddedResource(string fileName)
        {
            if (_ResourceAssembly == null)
            {
                _ResourceAssembly = this.GetType().Assembly;
            }
            // The resource name is the assembly name, then a fixed folder segment, then the file
            // name, joined with dots.
            var resourcePath = _ResourceAssembly.GetName().Name + ".TagilTables." + fileName;
            // GetManifestResourceStream returns null when no resource has this name.
            return _ResourceAssembly.GetManifestResourceStream(resourcePath);
        }

        /// <summary>
        /// Maps the configuration enum onto the model enum case by case; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private SpillwayType _ConvertSpillwayType(DamSpillwayType damSpillwayType)
        {
            switch (damSpillwayType)
            {
                case DamSpillwayType.Spillway:
                    return SpillwayType.Spillway;
                case DamSpillwayType.Turbine:
                    return SpillwayType.Turbine;
                case DamSpillwayType.Fish:
                    return SpillwayType.Fish;
                default:
                    throw new ArgumentOutOfRangeException(nameof(damSpillwayType), damSpillwayType, null);
            }
        }
        #endregion
    }
}
