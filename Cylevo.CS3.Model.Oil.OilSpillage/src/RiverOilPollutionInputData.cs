using System;
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.Oil.OilSpillage
{
    /// <summary>
    /// Defaults: coordinates in code 4326, an eight hour run and hourly output, which gives eight
    /// result moments if steps start after zero.
    /// </summary>
    public class RiverOilPollutionInputData
    {
        // стартовая точка (координаты в стационарном посту на берегу)
        public GeoPoint StartPoint { get; set; }
        // количество нефти, попавшей в реку с затонувшего судна, в тоннах
        public double OilVolume { get; set; }
        // целевая система координат
        public int OutputCoordinateSystem { get; set; } = 4326;
        // время расчета распространения
        public TimeSpan MaxTime { get; set; } = TimeSpan.FromHours(8);
        // шаг времени выдачи результатов
        public TimeSpan? TimeStep { get; set; } = TimeSpan.FromHours(1);
    }
}
