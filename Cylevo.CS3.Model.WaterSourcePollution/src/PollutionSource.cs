/*
 * Describes a pollution source as plain settable data: position by latitude and longitude, agent
 * name and units, volume, an optional concentration and a duration.
 */
namespace Cylevo.CS3.Model.WaterSourcePollution
{
    public class PollutionSource
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public string AgentName { get; set; }
        public string Units { get; set; }

        public double Volume { get; set; }
        public double? Concentration { get; set; }
        public double Duration { get; set; }
    }
}
