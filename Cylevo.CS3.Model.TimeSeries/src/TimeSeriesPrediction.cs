using System;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.TimeSeries
{
    /// <summary>
    /// Исходные данные прогноза значений временного ряда
    /// </summary>
    [DataContract]
    public class TimeSeriesPredictionInputData
    {
        /// <summary>
        /// Известные значения ряда
        /// </summary>
        [DataMember]
        public TimeSeriesPoint[] Series { get; set; }

        /// <summary>
        /// Моменты, на которые нужен прогноз
        /// </summary>
        [DataMember]
        public DateTime[] TimeToPredict { get; set; }

        /// <summary>
        /// Окно взвешивания значений около момента прогноза (null — по всему ряду)
        /// </summary>
        [DataMember]
        public TimeSpan? TimeWindowSize { get; set; }
    }

    /// <summary>
    /// Прогноз значений временного ряда
    /// </summary>
    [DataContract]
    public class TimeSeriesPredictionResult
    {
        [DataMember]
        public TimeSeriesPredictionPoint[] Prediction { get; set; }
    }

    /// <summary>
    /// Прогнозное значение ряда в момент времени
    /// </summary>
    [DataContract]
    public class TimeSeriesPredictionPoint
    {
        [DataMember]
        public DateTime Time { get; set; }

        [DataMember]
        public double Value { get; set; }
    }
}
