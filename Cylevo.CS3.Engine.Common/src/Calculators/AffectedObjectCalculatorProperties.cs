/*
 * Carries the settings for an affected-object calculation: delegates that build people counts for
 * a map object and for an open area, a hook that updates a produced AffectedObject, and layer
 * names and flags.
 */
using System;
using Cylevo.CS3.Model.Common;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Kernel;

namespace Cylevo.CS3.Engine.Common.Calculators
{
    public class AffectedObjectCalculatorProperties
    {
        public Func<MapObject, int, AffectedPeopleBrief> AffectedPeopleBriefCalculator { get; set; }

        /// <summary>
        /// Takes a primitive, an optional number and an existing brief, and returns a new brief.
        /// </summary>
        public Func<Primitive, double?, AffectedPeopleBrief, AffectedPeopleBrief> AffectedPeopleBriefInOpenAreaCalculator { get; set; }

        public Func<MapObject,  AffectedObject, AffectedObject> UpdateAffectedObject { get; set; }

        public bool UseFullSettlementPopulation { get; set; } = false;

        /// <summary>
        /// Not stored: each read goes to the global settings singleton, so changes there are seen
        /// immediately.
        /// </summary>
        public bool IncludeLayerObjects => Configurations.CommonSettings.Instance.TaskSettings.AccidentZonePopulationTask.IncludeLayerObjectsInAffectedAddresserObjects;

        /// <summary>
        /// Имя слоя МО
        /// </summary>
        public string MOLayerName { get; set; } = String.Empty;

        /// <summary>
        /// Имя слоя населенных пунктов
        /// </summary>
        public string SettlementLayerName { get; set; } = String.Empty;

        /// <summary>
        /// Имя слоя зданий
        /// </summary>
        public string BuildingsLayerName { get; set; } = String.Empty;

        /// <summary>
        /// Учитывать данные о зданиях
        /// </summary>
        public bool IncludeBuilding { get; set; } = true;
    }
}
