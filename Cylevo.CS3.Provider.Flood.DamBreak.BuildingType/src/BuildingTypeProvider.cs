/*
 * Implements IBuildingTypeProvider for dam-break flood models by reporting one fixed building
 * type.
 */
using Cylevo.CS3.Model.Flood.DamBreak;

namespace Cylevo.CS3.Provider.Flood.DamBreak.BuildingType
{
    public class BuildingTypeProvider : IBuildingTypeProvider
    {
        private const string TASK_NAME = "Подтопление";

        /// <summary>
        /// The argument is never read, so every object, null included, yields Regular.
        /// </summary>
        public Cylevo.CS3.Model.Flood.DamBreak.BuildingType GetBuildingType(object obj)
        {
            return Cylevo.CS3.Model.Flood.DamBreak.BuildingType.Regular;
        }
    }
}
