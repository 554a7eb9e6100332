using System;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap.Grids.Utilities
{
    public static class LevelLineBuilder
    {
        public static Primitive BuildLevelLine(IGrid grid, double level, LevelLineMode mode, double tolerance = 0.25)
        {
            throw new NotImplementedException("TODO grids");
        }

        public static Primitive[] BuildLevelLines(IGrid grid, double[] levels, LevelLineMode mode, double tolerance = 0.25)
        {
            throw new NotImplementedException("TODO grids");
        }

        public static Primitive BuildLevelRange(IGrid grid, double minLevel, double maxLevel, double tolerance = 0.25)
        {
            throw new NotImplementedException("TODO grids");
        }

        public static Primitive[] BuildLevelRanges(IGrid grid, double[] levels, double tolerance = 0.25)
        {
            throw new NotImplementedException("TODO grids");
        }
    }
}
