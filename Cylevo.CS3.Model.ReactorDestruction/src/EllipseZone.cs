using System;
using System.Runtime.Serialization;
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.ReactorDestruction
{
    /// <summary>
    /// Эллиптическая зона следа: глубина и ширина, км; площадь, км2 (пустая зона — без размеров)
    /// </summary>
    [Serializable]
    [DataContract]
    public class EllipseZone : Zone
    {
        [DataMember]
        public double? Depth { get; set; }

        [DataMember]
        public double? Width { get; set; }

        [DataMember]
        public double? Area { get; set; }
    }

    /// <summary>
    /// Эллиптическая зона, входящая в группу зон (с категорией населения)
    /// </summary>
    [Serializable]
    [DataContract]
    public class GroupEllipseZone : EllipseZone
    {
        [DataMember]
        public string GroupName { get; set; }

        [DataMember]
        public PeopleCategory Category { get; set; }
    }

    /// <summary>
    /// Зона защитного мероприятия в виде геометрии: эллипсы уровней А и Б (всё тело, отдельные
    /// органы)
    /// </summary>
    [Serializable]
    public class ProtectiveMeasureZoneWkt
    {
        public ProtectiveMeasures ProtectiveMeasure { get; set; }

        public AccidentPhases Phase { get; set; }

        public GroupEllipseZone A { get; set; }

        public GroupEllipseZone B { get; set; }

        public GroupEllipseZone AWholeBody { get; set; }

        public GroupEllipseZone BWholeBody { get; set; }

        public GroupEllipseZone ACertainOrgans { get; set; }

        public GroupEllipseZone BCertainOrgans { get; set; }

        public double DoseA { get; set; }

        public double DoseB { get; set; }

        public IrradiationTypes IrradiationTypeA { get; set; }

        public IrradiationTypes IrradiationTypeB { get; set; }
    }
}
