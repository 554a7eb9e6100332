using System;
using Cylevo.CS3.Model.Operations;

namespace Cylevo.CS3.Model.Evacuation
{
    /// <summary>
    /// Исходные данные расчёта норм обеспечения эвакуируемых
    /// </summary>
    public class EvacueesResourceNormInputData
    {
        public int NumEvacuees { get; set; }
        /// <summary>
        /// Доля детей до года
        /// </summary>
        public double BabyRatio { get; set; }
        /// <summary>
        /// Доля женщин
        /// </summary>
        public double FemaleRatio { get; set; }
        public DateTime EvacuationDate { get; set; }
        public TimeSpan EvacuationDuration { get; set; }
    }

    /// <summary>
    /// Потребность эвакуируемых в ресурсах на срок эвакуации
    /// </summary>
    public class EvacueesResourceNormResult
    {
        public int NumEvacuees { get; set; }
        public int NumBabies { get; set; }
        public TimeSpan EvacuationDuration { get; set; }
        public ResourceNorm[] Resources { get; set; }
    }
}
