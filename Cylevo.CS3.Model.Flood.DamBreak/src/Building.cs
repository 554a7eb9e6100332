using System.ComponentModel;
using System.Runtime.Serialization;
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.Flood.DamBreak
{
    /// <summary>
    /// Здание в зоне затопления
    /// </summary>
    [DataContract]
    public class Building
    {
        [DataMember]
        public double Latitude { get; set; }

        [DataMember]
        public double Longitude { get; set; }

        [DataMember]
        public int CoordSystemCode { get; set; }

        /// <summary>
        /// Тип здания (имя в таблице характеристик разрушения)
        /// </summary>
        [DataMember]
        public string BuildingTypeName { get; set; }

        [DataMember]
        public string Address { get; set; }
    }

    /// <summary>
    /// Разрушение здания волной прорыва
    /// </summary>
    [DataContract]
    public class BuildingDestruction
    {
        [DataMember]
        public Building Building { get; set; }

        /// <summary>
        /// Глубина затопления, м
        /// </summary>
        [DataMember]
        public double Depth { get; set; }

        [DataMember]
        public DestructionLevel DestructionLevel { get; set; }
    }

    /// <summary>
    /// Степень разрушения
    /// </summary>
    public enum DestructionLevel
    {
        [Description("Разрушений нет")]
        Safe,
        [Description("Слабые разрушения")]
        Weak,
        [Description("Средние разрушения")]
        Medium,
        [Description("Сильные разрушения")]
        Severe,
        [Description("Полное разрушение")]
        Complete
    }

    /// <summary>
    /// Глубина и скорость потока, при которых наступает степень разрушения
    /// </summary>
    public class DestructionLevelValues
    {
        public DestructionLevel DestructionLevel { get; set; }

        /// <summary>
        /// Глубина, м
        /// </summary>
        public double WaterHeight { get; set; }

        /// <summary>
        /// Скорость потока, м/с
        /// </summary>
        public double Velocity { get; set; }
    }

    /// <summary>
    /// Здание в зоне затопления со степенью разрушения
    /// </summary>
    [DataContract]
    public class FloodingZoneBuilding : FloodingZoneAddressObject
    {
        public FloodingZoneBuilding()
        {
        }

        public FloodingZoneBuilding(AffectedAddressObject obj)
            : base(obj)
        {
        }

        [DataMember]
        public DestructionLevel DestructionLevel { get; set; }
    }

    /// <summary>
    /// Тип здания; описание — имя типа в таблице характеристик разрушения
    /// </summary>
    public enum BuildingType
    {
        [Description("Сборные деревянные жилые дома")]
        Regular
    }

    /// <summary>
    /// Определяет тип здания по объекту карты
    /// </summary>
    public interface IBuildingTypeProvider
    {
        BuildingType GetBuildingType(object obj);
    }
}
