/*
 * Serializable piece of a river: its name, line geometry as WKT, and its length, flow speed, width
 * and depth.
 */
using Cylevo.CS3.Model.Common;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.Oil.OilSpillage
{
    [DataContract]
    public class RiverSegment
    {
        /// <summary>
        /// RiverOilPollutionPoint.ToString prints this name for the point's segment.
        /// </summary>
        [DataMember]
        public string RiverName { get; set; }
        [DataMember]
        public string LineWKT { get; set; }
        [DataMember]
        public double Length { get; set; }
        [DataMember]
        public double Speed { get; set; }
        [DataMember]
        public double Width { get; set; }
        [DataMember]
        public double Depth { get; set; }
    }
}
