/*
 * Output of a dam control run: the valve positions to apply, the freshet stage, alerts and result
 * series.
 */
using System.Runtime.Serialization;

using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.Flood.DamControl
{

    public enum FreshetStage
    {
        NoFreshet,
        Preparation,
        FrehsetRising,
        FrehsetRecession,
        LevelNormalization
    }

    [DataContract]
    public class DamControlResult
    {
        [DataMember]
        public ValveRecord[] ValvePositionsToSet { get; set; }

        /// <summary>
        /// Without DataMember, this property and Alerts are left out of data-contract
        /// serialization.
        /// </summary>
        public FreshetStage FreshetStage { get; set; }

        public Alert[] Alerts { get; set; }

        [DataMember]
        public TimeSeries TimeSeries { get; set; }
        [DataMember]
        public NumericSeries[] Series { get; set; }
    }
}
