/*
 * Holds the chart data of a radioactivity prediction as a list of Series, which FromSeriesF builds
 * from SeriesF values.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Cylevo.CS3.Model.Radioactivity;
using Cylevo.InterMap.Grids;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results
{
    [KnownType(typeof(AffectedObjectRadiactivity))]
    [DataContract]
    public class RadioactivityResults : Results
    {
        /// <summary>
        /// The initializer runs only for objects built in code; DataContractSerializer skips it, so
        /// a payload without Graphics leaves the list null.
        /// </summary>
        [DataMember]
        public List<Series> Graphics { get; set; } = new List<Series>();
    }

    public class Series
    {
        public double XStart { get; set; }

        public double XStep { get; set; }

        public double XEnd { get; set; }

        public int Count { get; set; }

        public float[] YData { get; set; }

        public string Name { get; set; }

        public string YUnits { get; set; }

        public string XUnits { get; set; }

        /// <summary>
        /// Maps Start, Step and End to the X range, Data and ValueUnits to the Y side, and
        /// PositionUnits to XUnits.
        /// </summary>
        public static Series FromSeriesF(SeriesF seriesF)
        {
            return new Series
            {
                Count = seriesF.Count,
                YData = seriesF.Data,
                XEnd = seriesF.End,
                Name = seriesF.Name,
                XUnits = seriesF.PositionUnits,
                XStart = seriesF.Start,
                XStep = seriesF.Step,
                YUnits = seriesF.ValueUnits
            };
        }
    }
}
