using Cylevo.CS3.Source.WaterSourcePollution;
using Xunit;

namespace Cylevo.Tests.Sources
{
    public class WaterSourcePollutionCalculatorTests
    {
        [Fact]
        public void ArrivalTimeOfWave()
        {
            Assert.Equal(10, WaterSourcePollutionCalculator.tд(36, 1), 6);
        }
    }
}
