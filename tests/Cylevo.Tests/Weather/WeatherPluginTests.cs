/*
 * Checks that Provider.GetInstance loads a weather provider by assembly name alone, finds
 * RecordingProvider in the test assembly, passes it the provider's Settings through Init, and
 * hands the same object to a second Provider with that assembly name. RecordingProvider only
 * records its settings, and each other member throws NotSupportedException, so any unexpected call
 * fails the test.
 */
using System;
using Cylevo.CS3.Model.Weather;
using Xunit;
using C = Cylevo.CS3.Model.Common;

namespace Cylevo.Tests.Meteo
{
    public class WeatherPluginTests
    {
        /// <summary>
        /// Поставщик погоды из сборки тестов (лежит рядом с Cylevo.CS3.Model.Weather.dll, как подключаемые поставщики).
        /// </summary>
        public class RecordingProvider : IWeatherProvider
        {
            public string Settings { get; private set; }

            public void Init(string settings) { Settings = settings; }
            public void SetFilter(string wkt, int defaultCS) { throw new NotSupportedException(); }
            public void SetFilter(C.GeoPoint[] points) { throw new NotSupportedException(); }
            public MeteoData GetMeteoData(string name, double latitude, double longitude) { throw new NotSupportedException(); }
            public C.Weather GetWeather(double latitude, double longitude) { throw new NotSupportedException(); }
            public C.Weather GetForecast(double latitude, double longitude, DateTime dateTime) { throw new NotSupportedException(); }
            public C.Weather[] DailyForecast(double latitude, double longitude, TimeSpan baseUtcOffset) { throw new NotSupportedException(); }
            public ControlPoint[] ControlPoints { get { throw new NotSupportedException(); } }
        }

        [Fact]
        public void ProviderIsLoadedByAssemblyNameOnceWithItsSettings()
        {
            string assemblyName = typeof(RecordingProvider).Assembly.GetName().Name;
            var provider = new Provider { Name = "Тест", AssemblyName = assemblyName, Settings = "<Settings DataUpdatePeriod=\"3\" AvailabilityForecast=\"5\" />" };

            // IsType requires exactly RecordingProvider, not a subclass.
            var instance = Assert.IsType<RecordingProvider>(provider.GetInstance());
            Assert.Equal(provider.Settings, instance.Settings);
            // The second Provider has no Name and different Settings, yet Same proves that
            // GetInstance returned the cached object rather than a new one.
            Assert.Same(instance, new Provider { AssemblyName = assemblyName, Settings = "<Settings />" }.GetInstance());
        }
    }
}
