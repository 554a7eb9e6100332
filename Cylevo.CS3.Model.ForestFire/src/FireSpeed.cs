using System;

namespace Cylevo.CS3.Model.ForestFire
{
    /// <summary>
    /// Serializable, so any value held in these properties, including Weather, must itself be
    /// serializable for runtime serialization to succeed.
    /// </summary>
    [Serializable]
    public class FireSpeed
    {
        public Cylevo.CS3.Model.Common.Weather Weather { get; set; }
        public ForestFireType ForestFireType { get; set; }
        public ForestType ForestType { get; set; }
        /// <summary>
        /// Front, flank and rear speeds are set independently; this class enforces no range or
        /// relation between them.
        /// </summary>
        public double FrontSpeed { get; set; }
        public double FlankSpeed { get; set; }
        public double RearSpeed { get; set; }
    }
}
