using System;
using System.Linq;
using Cylevo.CS3.Model.TimeSeries;
using Cylevo.CS3.Service.Wcf.TimeSeries;
using Xunit;

namespace Cylevo.Tests.Engines
{
    public class TimeSeriesPredictionTests
    {
        private static readonly DateTime Start = new DateTime(2024, 4, 1, 0, 0, 0);

        private static TimeSeriesPoint[] Series(params double[] hoursAndValues)
        {
            return Enumerable.Range(0, hoursAndValues.Length / 2)
                .Select(i => new TimeSeriesPoint(Start.AddHours(hoursAndValues[2 * i]), hoursAndValues[2 * i + 1]))
                .ToArray();
        }

        [Fact]
        public void LinearTrendIsExtrapolated()
        {
            // Уровень 1.5 м растёт на 0.25 м/ч: через 10 ч - 1.5 + 2.5 = 4 м, через 2.5 ч - 2.125 м.
            var result = new TimeSeriesService().Predict(new TimeSeriesPredictionInputData
            {
                Series = Series(0, 1.5, 1, 1.75, 2, 2.0, 3, 2.25, 4, 2.5),
                TimeToPredict = new[] { Start.AddHours(10), Start.AddHours(2.5) }
            });

            Assert.Equal(2, result.Prediction.Length);
            Assert.Equal(Start.AddHours(10), result.Prediction[0].Time);
            Assert.Equal(4.0, result.Prediction[0].Value, 9);
            Assert.Equal(2.125, result.Prediction[1].Value, 9);
        }

        [Fact]
        public void TimeWindowFollowsRecentTrend()
        {
            // Ближайшая точка к 13 ч - 12 ч, окно 3 * 1 ч = 3 ч, вес нулевой дальше 6 ч: остаются
            // точки 10, 11, 12 ч (значения 10, 11, 12), прямая v = t даёт 13. По всему ряду
            // (без окна) спад 20..17 в 0..3 ч тянул бы прямую вниз, до 9.54.
            var series = Series(0, 20, 1, 19, 2, 18, 3, 17, 10, 10, 11, 11, 12, 12);
            var result = new TimeSeriesService().Predict(new TimeSeriesPredictionInputData
            {
                Series = series,
                TimeToPredict = new[] { Start.AddHours(13) },
                TimeWindowSize = TimeSpan.FromHours(1)
            });

            Assert.Equal(13.0, result.Prediction[0].Value, 6);
        }

        [Fact]
        public void TimeWindowWithOneNearSampleGivesItsValue()
        {
            // Замеры раз в сутки; ближайший к 47 ч - 48 ч, окно 3 * 1 ч = 3 ч, вес нулевой дальше 6 ч:
            // остаётся одна точка, прогноз - её значение 3.1.
            var result = new TimeSeriesService().Predict(new TimeSeriesPredictionInputData
            {
                Series = Series(0, 2.0, 24, 2.6, 48, 3.1),
                TimeToPredict = new[] { Start.AddHours(47), Start.AddHours(1) },
                TimeWindowSize = TimeSpan.FromHours(1)
            });

            Assert.Equal(3.1, result.Prediction[0].Value, 9);
            Assert.Equal(2.0, result.Prediction[1].Value, 9);
        }
    }
}
