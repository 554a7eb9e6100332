/*
 * Gathers the per-task settings under "taskSettings". Each property maps one optional child
 * element to a typed element class from the Tasks namespace. No property depends on another, and
 * none is required. A task that is missing from the file still gives a usable element, so calling
 * code reads default values instead of checking for null.
 */
using System.Configuration;
using Cylevo.CS3.Configurations.Tasks;

namespace Cylevo.CS3.Configurations
{
    /// <summary>
    /// Настройки задач
    /// </summary>
    public class TaskSettingsElement : ConfigurationElement
    {
        /// <summary>
        /// Население в зоне ЧС
        /// </summary>
        [ConfigurationProperty("accidentZonePopulationTask", IsRequired = false)]
        public AccidentZonePopulationTaskElement AccidentZonePopulationTask
        {
            // The indexer key must match the ConfigurationProperty name exactly. If the two
            // differ, this getter no longer returns the value configured in the file.
            get { return (AccidentZonePopulationTaskElement)this["accidentZonePopulationTask"]; }
        }

        /// <summary>
        /// Выброс АХОВ (РД-90)
        /// </summary>
        [ConfigurationProperty("ahovRd90Task", IsRequired = false)]
        public AhovRd90TaskElement AhovRd90Task
        {
            // The element name stays in camelCase even where the task name contains an
            // abbreviation.
            get { return (AhovRd90TaskElement)this["ahovRd90Task"]; }
        }

        /// <summary>
        /// Остывание зданий
        /// </summary>
        [ConfigurationProperty("buildingCoolingTask", IsRequired = false)]
        public BuildingCoolingTaskElement BuildingCoolingTask
        {
            // Like every property here, this one is independent of the others. Adding a new task
            // means adding a property with a matching attribute name and indexer key.
            get { return (BuildingCoolingTaskElement)this["buildingCoolingTask"]; }
        }

        /// <summary>
        /// Управление каскадом водохранилищ
        /// </summary>
        [ConfigurationProperty("damControlTask", IsRequired = false)]
        public DamControlTaskElement DamControlTask
        {
            // An absent element gives an instance whose properties hold their declared defaults.
            get { return (DamControlTaskElement)this["damControlTask"]; }
        }

        /// <summary>
        /// Взрыв
        /// </summary>
        [ConfigurationProperty("explosionTask", IsRequired = false)]
        public ExplosionTaskElement ExplosionTask
        {
            // This element is separate from solidExplosionTask; each has its own element type.
            get { return (ExplosionTaskElement)this["explosionTask"]; }
        }

        /// <summary>
        /// Лесной пожар
        /// </summary>
        [ConfigurationProperty("forestFireTask", IsRequired = false)]
        public ForestFireTaskElement ForestFireTask
        {
            get { return (ForestFireTaskElement)this["forestFireTask"]; }
        }

        /// <summary>
        /// Половодье
        /// </summary>
        [ConfigurationProperty("freshetTask", IsRequired = false)]
        public FreshetTaskElement FreshetTask
        {
            // The cast always succeeds because the property's element type is taken from the
            // declared return type.
            get { return (FreshetTaskElement)this["freshetTask"]; }
        }

        /// <summary>
        /// Затопление (Гоклер - Маннинг)
        /// </summary>
        [ConfigurationProperty("gaucklerManningFloodTask", IsRequired = false)]
        public GaucklerManningFloodTaskElement GaucklerManningFloodTask
        {
            // The XML name is camelCase, not the spelling in the summary.
            get { return (GaucklerManningFloodTaskElement)this["gaucklerManningFloodTask"]; }
        }

        /// <summary>
        /// Разлив нефти
        /// </summary>
        [ConfigurationProperty("oilSpillageTask", IsRequired = false)]
        public OilSpillageTaskElement OilSpillageTask
        {
            get { return (OilSpillageTaskElement)this["oilSpillageTask"]; }
        }

        /// <summary>
        /// Пожар пролива
        /// </summary>
        [ConfigurationProperty("poolFireTask", IsRequired = false)]
        public PoolFireTaskElement PoolFireTask
        {
            // Pool fire settings are kept apart from oilSpillageTask, each with its own element
            // class.
            get { return (PoolFireTaskElement)this["poolFireTask"]; }
        }

        /// <summary>
        /// Авария на АЭС
        /// </summary>
        [ConfigurationProperty("reactorDestructionTask", IsRequired = false)]
        public ReactorDestructionTaskElement ReactorDestructionTask
        {
            get { return (ReactorDestructionTaskElement)this["reactorDestructionTask"]; }
        }

        /// <summary>
        /// Загрязнение реки нефтью
        /// </summary>
        [ConfigurationProperty("riverOilPollutionTask", IsRequired = false)]
        public RiverOilPollutionTaskElement RiverOilPollutionTask
        {
            // River oil pollution has its own element, separate from both oilSpillageTask and
            // waterPollutionTask.
            get { return (RiverOilPollutionTaskElement)this["riverOilPollutionTask"]; }
        }

        /// <summary>
        /// Взрыв конденсированного ВВ
        /// </summary>
        [ConfigurationProperty("solidExplosionTask", IsRequired = false)]
        public SolidExplosionTaskElement SolidExplosionTask
        {
            get { return (SolidExplosionTaskElement)this["solidExplosionTask"]; }
        }

        /// <summary>
        /// Зона оповещения
        /// </summary>
        [ConfigurationProperty("warningZoneTask", IsRequired = false)]
        public WarningZoneTaskElement WarningZoneTask
        {
            // Reads the same way as the others: if the element is missing, the defaults of
            // WarningZoneTaskElement apply.
            get { return (WarningZoneTaskElement)this["warningZoneTask"]; }
        }

        /// <summary>
        /// Загрязнение водоисточника
        /// </summary>
        [ConfigurationProperty("waterPollutionTask", IsRequired = false)]
        public WaterPollutionTaskElement WaterPollutionTask
        {
            // The last task property. The order of properties does not affect parsing, because
            // elements are matched by name.
            get { return (WaterPollutionTaskElement)this["waterPollutionTask"]; }
        }
    }
}
