using System;

namespace Cylevo.CS3.Model.ReactorDestruction
{
    /// <summary>
    /// Тип здания, сооружения или транспортного средства, в котором находятся люди
    /// </summary>
    [Serializable]
    public class RadiationShieldType
    {
        /// <summary>
        /// Наименование
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Коэффициент ослабления гамма-излучения
        /// </summary>
        public double? AttenuationCoefficient { get; set; }
    }
}
