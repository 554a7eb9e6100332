/*
 * Serves time-series prediction by passing each request's input to a newly created linear
 * predictor and returning that predictor's result as is.
 */
using Cylevo.CS3.Engine.TimeLine;
using Cylevo.CS3.Model.TimeSeries;

namespace Cylevo.CS3.Service.Wcf.TimeSeries
{
    public class TimeSeriesService : ITimeSeriesService
    {
        public TimeSeriesPredictionResult Predict(TimeSeriesPredictionInputData inputData)
        {
            var predictor = new LinearTimeSeriesPredictor();
            return predictor.Predict(inputData);
        } 
    }
}
