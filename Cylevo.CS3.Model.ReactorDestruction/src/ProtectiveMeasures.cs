using System.ComponentModel;
using Cylevo.CS3.Model.Common.ComponentModel;

namespace Cylevo.CS3.Model.ReactorDestruction
{
    /// <summary>
    /// Защитные мероприятия
    /// </summary>
    [TypeConverter(typeof (EnumTypeConverter))]
    public enum ProtectiveMeasures
    {
        /// <summary>
        /// Размещение населения в укрытии, защита органов дыхания и кожных покровов
        /// </summary>
        [Description("Размещение населения в укрытии, защита органов дыхания и кожных покровов")]
        ShelterRespiratoryAndSkinProtection = 0,
        /// <summary>
        /// Йодная профилактика для взрослого населения
        /// </summary>
        [Description("Йодная профилактика для взрослого населения")]
        IodineProphylaxisForAdult = 1,
        /// <summary>
        /// Йодная профилактика для детей и беременных женщин
        /// </summary>
        [Description("Йодная профилактика для детей и беременных женщин")]
        IodineProphylaxisForChildrenAndPregnant = 2,
        /// <summary>
        /// Эвакуация взрослого населения
        /// </summary>
        [Description("Эвакуация взрослого населения")]
        EvacuationForAdult = 3,
        /// <summary>
        /// Эвакуация детей и беременных женщин
        /// </summary>
        [Description("Эвакуация детей и беременных женщин")]
        EvacuationForChildrenAndPregnant = 4,
        /// <summary>
        /// Ограничение потребления зараженной пищи и воды
        /// </summary>
        [Description("Ограничение потребления зараженной пищи и воды")]
        LimitingConsumptionOfFoodAndWater = 5,
        /// <summary>
        /// Эвакуация или переселение
        /// </summary>
        [Description("Эвакуация или переселение")]
        EvacuationOrResettlement = 6,

        // Те же мероприятия под именами расчёта зон (совпадают критерии принятия решений)
        [Description("Размещение населения в укрытии, защита органов дыхания и кожных покровов")] Evacuation = ShelterRespiratoryAndSkinProtection,
        [Description("Йодная профилактика для взрослого населения")] IodineProphylaxisOnEvacuationRoute = IodineProphylaxisForAdult,
        [Description("Йодная профилактика для детей и беременных женщин")] IodineProphylaxisOnSettlements = IodineProphylaxisForChildrenAndPregnant,
        [Description("Эвакуация взрослого населения")] ReturnOnHousing = EvacuationForAdult,
        [Description("Эвакуация детей и беременных женщин")] PartialEvacuation = EvacuationForChildrenAndPregnant,
        [Description("Ограничение потребления зараженной пищи и воды")] Resettlement = LimitingConsumptionOfFoodAndWater,
        [Description("Эвакуация или переселение")] TemporaryHiding = EvacuationOrResettlement
    }
}
