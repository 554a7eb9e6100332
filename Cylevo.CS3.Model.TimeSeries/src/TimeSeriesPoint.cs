/*
 * Holds one known value of a series at a moment; both members are serialized as data contract
 * members.
 */
using System;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.TimeSeries
{
    /// <summary>
    /// Значение ряда в момент времени
    /// </summary>
    [DataContract]
    public class TimeSeriesPoint
    {
        /// <summary>
        /// The data contract serializer does not run this constructor when reading, so the public
        /// setters fill the properties.
        /// </summary>
        public TimeSeriesPoint(DateTime time, double value)
        {
            Time = time;
            Value = value;
        }

        [DataMember]
        public DateTime Time { get; set; }

        [DataMember]
        public double Value { get; set; }
    }
}
