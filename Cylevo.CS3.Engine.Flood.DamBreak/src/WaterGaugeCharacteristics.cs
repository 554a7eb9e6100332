using Cylevo.CS3.Model.Waterworks;
using System;
using System.Linq;

namespace Cylevo.CS3.Engine.Flood.DamBreak
{
    /// <summary>
    /// The water gauges should be sorted in distance
    /// </summary>
    public class WaterGaugeCharacteristics : IComparable<WaterGaugeCharacteristics>
    {
        /// <summary>
        /// Distance is in meters while the timing formulas divide lengths by 3600, so Li must be in
        /// the unit that matches velocities per hour.
        /// </summary>
        public HydrologicalStation WaterGauge { get; set; }

        /// <summary>
        /// Distance from dam in meters
        /// </summary>
        public double Distance { get; set; }

        /// <summary>
        /// ZDi
        /// </summary>
        public double ZDi { get; set; }

        /// <summary>
        /// Ki
        /// </summary>
        public double Ki { get; set; }

        /// <summary>
        /// Ai
        /// </summary>
        public double Ai { get; set; }

        /// <summary>
        /// Li
        /// </summary>
        public double Li { get; set; }

        /// <summary>
        /// Hbi
        /// </summary>
        public double Hbi { get; set; }

        /// <summary>
        /// Bbi
        /// </summary>
        public double Bbi { get; set; }

        /// <summary>
        /// Vbi
        /// </summary>
        public double Vbi { get; set; }

        /// <summary>
        /// Qbi
        /// </summary>
        public double Qbi { get; set; }

        #region IComparable<WaterGaugeCharacteristics> Members

        /// <summary>
        /// Orders gauges by ascending Distance so the downstream loop meets each station after the
        /// one above it; equal distances compare as 0 and keep no defined order under List.Sort.
        /// </summary>
        public int CompareTo(WaterGaugeCharacteristics other)
        {
            // A null other throws NullReferenceException here, and NaN distances compare equal to
            // everything.
            if (this.Distance < other.Distance)
            {
                return -1;
            }
            else if (this.Distance > other.Distance)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        #endregion
    }
}
