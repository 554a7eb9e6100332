using System.Configuration;
using Cylevo.CS3.Common.Settings;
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
            get { return (AccidentZonePopulationTaskElement)this["accidentZonePopulationTask"]; }
        }

        /// <summary>
        /// Выброс АХОВ (РД-90)
        /// </summary>
        [ConfigurationProperty("ahovRd90Task", IsRequired = false)]
        public AhovRd90TaskElement AhovRd90Task
        {
            get { return (AhovRd90TaskElement)this["ahovRd90Task"]; }
        }

        /// <summary>
        /// Остывание зданий
        /// </summary>
        [ConfigurationProperty("buildingCoolingTask", IsRequired = false)]
        public BuildingCoolingTaskElement BuildingCoolingTask
        {
            get { return (BuildingCoolingTaskElement)this["buildingCoolingTask"]; }
        }

        /// <summary>
        /// Управление каскадом водохранилищ
        /// </summary>
        [ConfigurationProperty("damControlTask", IsRequired = false)]
        public DamControlTaskElement DamControlTask
        {
            get { return (DamControlTaskElement)this["damControlTask"]; }
        }

        /// <summary>
        /// Взрыв пылевоздушной смеси
        /// </summary>
        [ConfigurationProperty("dustyMixTask", IsRequired = false)]
        public DustyMixTaskElement DustyMixTask
        {
            get { return (DustyMixTaskElement)this["dustyMixTask"]; }
        }

        /// <summary>
        /// Взрыв
        /// </summary>
        [ConfigurationProperty("explosionTask", IsRequired = false)]
        public ExplosionTaskElement ExplosionTask
        {
            get { return (ExplosionTaskElement)this["explosionTask"]; }
        }

        /// <summary>
        /// Пожар-вспышка
        /// </summary>
        [ConfigurationProperty("fireFlashTask", IsRequired = false)]
        public FireFlashTaskElement FireFlashTask
        {
            get { return (FireFlashTaskElement)this["fireFlashTask"]; }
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
            get { return (FreshetTaskElement)this["freshetTask"]; }
        }

        /// <summary>
        /// Разрыв газопровода
        /// </summary>
        [ConfigurationProperty("gasPipelineBreakTask", IsRequired = false)]
        public GasPipelineBreakElement GasPipelineBreakTask
        {
            get { return (GasPipelineBreakElement)this["gasPipelineBreakTask"]; }
        }

        /// <summary>
        /// Взрыв газопаровоздушной смеси
        /// </summary>
        [ConfigurationProperty("gasSteamMix3Task", IsRequired = false)]
        public GasSteamMix3TaskElement GasSteamMix3Task
        {
            get { return (GasSteamMix3TaskElement)this["gasSteamMix3Task"]; }
        }

        /// <summary>
        /// Затопление (Гоклер - Маннинг)
        /// </summary>
        [ConfigurationProperty("gaucklerManningFloodTask", IsRequired = false)]
        public GaucklerManningFloodTaskElement GaucklerManningFloodTask
        {
            get { return (GaucklerManningFloodTaskElement)this["gaucklerManningFloodTask"]; }
        }

        /// <summary>
        /// Минэнерго
        /// </summary>
        [ConfigurationProperty("minenergoTask", IsRequired = false)]
        public MinenergoTaskElement MinenergoTask
        {
            get { return (MinenergoTaskElement)this["minenergoTask"]; }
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
            get { return (PoolFireTaskElement)this["poolFireTask"]; }
        }

        /// <summary>
        /// Радиоактивное загрязнение
        /// </summary>
        [ConfigurationProperty("radioactivityTask", IsRequired = false)]
        public RadioactivityTaskElement RadioactivityTask
        {
            get { return (RadioactivityTaskElement)this["radioactivityTask"]; }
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
        /// Токси-3
        /// </summary>
        [ConfigurationProperty("toxi3Task", IsRequired = false)]
        public Toxi3TaskElement Toxi3Task
        {
            get { return (Toxi3TaskElement)this["toxi3Task"]; }
        }

        /// <summary>
        /// Взрыв бытового газа
        /// </summary>
        [ConfigurationProperty("townGasExplosionTask", IsRequired = false)]
        public TownGasExplosionTaskElement TownGasExplosionTask
        {
            get { return (TownGasExplosionTaskElement)this["townGasExplosionTask"]; }
        }

        /// <summary>
        /// Зона оповещения
        /// </summary>
        [ConfigurationProperty("warningZoneTask", IsRequired = false)]
        public WarningZoneTaskElement WarningZoneTask
        {
            get { return (WarningZoneTaskElement)this["warningZoneTask"]; }
        }

        /// <summary>
        /// Загрязнение водоисточника
        /// </summary>
        [ConfigurationProperty("waterPollutionTask", IsRequired = false)]
        public WaterPollutionTaskElement WaterPollutionTask
        {
            get { return (WaterPollutionTaskElement)this["waterPollutionTask"]; }
        }

        /// <summary>
        /// Природные опасности
        /// </summary>
        [ConfigurationProperty("naturalHazards", IsRequired = false)]
        [ConfigurationCollection(typeof(NaturalHazardElement), AddItemName = "naturalHazard")]
        public ConfigurationElementCollection<NaturalHazardElement> NaturalHazards
        {
            get { return (ConfigurationElementCollection<NaturalHazardElement>)this["naturalHazards"]; }
        }
    }
}
