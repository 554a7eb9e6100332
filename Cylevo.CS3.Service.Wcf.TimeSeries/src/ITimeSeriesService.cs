using System.ServiceModel;
using Cylevo.CS3.Model.TimeSeries;

namespace Cylevo.CS3.Service.Wcf.TimeSeries
{
    /// <summary>
    /// Интерфейс сервиса прогнозирования значений временных рядов.
    /// </summary>
    [ServiceContract]
    public interface ITimeSeriesService
    {
        /// <summary>
        /// Прогнозирует значения ряда на заданные моменты времени.
        /// </summary>
        /// <param name="inputData">Известные значения ряда и моменты прогноза.</param>
        /// <returns>Прогнозные значения ряда.</returns>
        [OperationContract]
        TimeSeriesPredictionResult Predict(TimeSeriesPredictionInputData inputData);
    }
}
