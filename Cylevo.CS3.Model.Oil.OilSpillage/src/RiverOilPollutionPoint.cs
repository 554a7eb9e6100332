/*
 * One serializable sample of river oil pollution: where it is along the river and in which
 * segment, how much oil, and at what time.
 */
using System.Runtime.Serialization;


namespace Cylevo.CS3.Model.Oil.OilSpillage
{
    [DataContract]
    public class RiverOilPollutionPoint
    {
        // позиция в реке
        [DataMember]
        public double Pos { get; set; }
        [DataMember]
        public double PosInSegment { get; set; }
        // часть реки
        [DataMember]
        public RiverSegment Segment { get; set; }
        // объем нефти
        [DataMember]
        public double Volume { get; set; }
        // момент времени
        [DataMember]
        public double Time { get; set; }
        /// <summary>
        /// Rounds Pos and Volume to whole numbers and Time to one decimal, so 2.46 shows as 2.5.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0:0} m; {1:0.0} h; {2:0} m3; {3}",
                this.Pos, this.Time, this.Volume, this.Segment.RiverName);
        }
    }
}
