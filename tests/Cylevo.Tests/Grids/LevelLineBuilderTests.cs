/*
 * Tests LevelLineBuilder.BuildLevelLine on grids whose values sit at cell centres (col + 0.5, row
 * + 0.5). Greater returns the polygon where values exceed the level, Less returns its complement,
 * and Equal returns the isoline as a polyline. GridOp.GetLevelLines is checked for how many
 * results it returns and for an empty result at a level no cell reaches.
 */
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Geometry.Utilities;
using Cylevo.InterMap.Grids;
using LevelLineBuilder = Cylevo.InterMap.Grids.Utilities.LevelLineBuilder;
using Xunit;

namespace Cylevo.Tests.Grids
{
    public class LevelLineBuilderTests
    {
        [Fact]
        public void PeakGivesDiamondAndIsoline()
        {
            // Единица в центре 3x3 (центр ячейки (1.5, 1.5)), уровень 0.5 пересекает ребра посередине:
            // ромб с полудиагоналями 0.5, площадь 2 * 0.5 * 0.5 = 0.5
            var grid = new Grid(new double[,] { { 0, 0, 0 }, { 0, 1, 0 }, { 0, 0, 0 } });
            // Between the centre value 1 and its zero neighbours, level 0.5 lies halfway, so 0.5
            // from (1.5, 1.5). The vertices are (1.5, 1), (2, 1.5), (1.5, 2) and (1, 1.5), and the
            // diagonals of 1 give area 1 * 1 / 2 = 0.5.
            var zone = LevelLineBuilder.BuildLevelLine(grid, 0.5, LevelLineMode.Greater);
            Assert.Equal(GeometryType.Polygon, zone.GeometryType);
            Assert.Single(zone);
            Assert.Equal(4, zone[0].Count);
            Assert.True(PrimitiveUtils.IsOuterRing(zone[0]));
            Assert.Equal(0.5, zone.GetArea(), 5);
            Assert.Contains(new System.Drawing.PointF(1.5f, 1f), zone[0].Points);

            // The Equal isoline follows the same four vertices but is returned as an open
            // polyline, so the first point is repeated as the fifth to close it.
            var line = LevelLineBuilder.BuildLevelLine(grid, 0.5, LevelLineMode.Equal);
            Assert.Equal(GeometryType.Polyline, line.GeometryType);
            Assert.Equal(5, line[0].Count);
            Assert.Equal(line[0][0], line[0][4]);
        }

        [Fact]
        public void AreaReachingEdgeIsClosedByGridExtentAndKeepsHole()
        {
            // Единицы вокруг нуля в центре: внешнее кольцо - экстент сетки (9), дыра - ромб 0.5
            var grid = new Grid(new double[,] { { 1, 1, 1 }, { 1, 0, 1 }, { 1, 1, 1 } });
            // The area above the level reaches the grid border, so its outer ring is the full 3 x
            // 3 extent (area 9). The zero in the middle cuts a 0.5 diamond hole, giving 9 - 0.5 =
            // 8.5.
            var zone = LevelLineBuilder.BuildLevelLine(grid, 0.5, LevelLineMode.Greater);
            Assert.Equal(2, zone.Count);
            Assert.Equal(8.5, zone.GetArea(), 5);
            // The outer ring and the hole must be wound in opposite directions.
            Assert.NotEqual(PrimitiveUtils.IsOuterRing(zone[0]), PrimitiveUtils.IsOuterRing(zone[1]));

            // Less - дополнение: только ромб вокруг нуля; GridOp.GetLevelLines строит Greater по каждому уровню
            Assert.Equal(0.5, LevelLineBuilder.BuildLevelLine(grid, 0.5, LevelLineMode.Less).GetArea(), 5);
            // One result is returned per requested level, even when the level produces no area.
            Assert.Equal(2, GridOp.GetLevelLines(grid, new[] { 0.5, 2.0 }, 0.25).Length);
            Assert.True(GridOp.GetLevelLines(grid, new[] { 2.0 }, 0.25)[0].IsEmpty);
        }
    }
}
