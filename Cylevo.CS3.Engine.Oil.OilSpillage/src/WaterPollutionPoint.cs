/*
 * Holds a map point with an oil volume. Both are set only through the constructor and cannot be
 * changed from outside.
 */
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.Oil.OilSpillage
{
    /// <summary>
    /// 河段泄漏油点
    /// </summary>
    internal class WaterPollutionPoint
    {

        public PointD Point { get; private set; }

        public double OilVolume { get; private set; }


        public WaterPollutionPoint(PointD point, double oilVolume)
        {
            this.Point = point;
            this.OilVolume = oilVolume;
        }
    }
}
