using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;
using System.Collections.Generic;
using System.Linq;

namespace Cylevo.CS3.Engine.Common
{
    /// <summary>
    /// Базовый класс для вычислителя сеток
    /// </summary>
    public abstract class GridCalculatorBase : IGridCalculator
    {
        /// <summary>
        /// Дистанция расчета от центра, м.
        /// </summary>
        public double CalculationDistance { get; set; } = 10000;

        /// <summary>
        /// Получение расчетного экстента, сдвинутого на calculationDistance от центра.
        /// </summary>
        /// <param name="center">Центр</param>
        /// <param name="calculationDistance">Дистанция расчета от центра. Если равна null, берется значение CalculationDistance</param>
        /// <returns>Расчетный экстент</returns>
        protected virtual ExtentD GetCalculationExtent(PointD center, double? calculationDistance = null)
        {
            // Null falls back to the CalculationDistance property through a single recursive call.
            if (calculationDistance == null)
            {
                return GetCalculationExtent(center, CalculationDistance);
            }

            // A zero distance gives an empty extent rather than a degenerate square.
            if (calculationDistance == 0.0)
            {
                return ExtentD.Empty;
            }

            // The extent is a square of side 2*distance around the center. For example, center
            // (0,0) and 10000 give -10000..10000 on both axes.
            return new ExtentD(
                center.X - calculationDistance.Value,
                center.Y - calculationDistance.Value,
                center.X + calculationDistance.Value,
                center.Y + calculationDistance.Value,
                CoordinateSystemCode);
        }

        /// <summary>
        /// Дискретность растровой карты в метрах. По умолчанию используется 50.
        /// </summary>
        public double GridStep { get; set; } = 50.0;

        /// <summary>
        /// Код системы координат
        /// </summary>
        public int CoordinateSystemCode { get; set; }

        /// <summary>
        /// Преобразовать симметричную сетку в локальных координатах в симметричную сетку в абсолютных координатах
        /// </summary>
        /// <param name="gridInLocalCoordinates">Сетка в локальных координатах</param>
        /// <param name="transform">Трансформация</param>
        /// <returns>Сетка в абсолютных координатах</returns>
        protected GridF TransformSymmetricGridFromLocalToProjection(
            GridF gridInLocalCoordinates,
            LinearTransform transform)
        {
            // Cells are filled by pulling each projected cell back into local space, so only the
            // inverse is needed per cell.
            var invTransform = transform.GetInverseTransform();

            var initialGridExtent = gridInLocalCoordinates.Extent;
            // The local grid stores only Y >= 0, so its mirror -YMax is included. The four
            // transformed corners bound the rotated rectangle.
            var resultGridExtent =
                ExtentD.FromPoints(new[]
                {
                    transform.Transform(new PointD(initialGridExtent.XMin, -initialGridExtent.YMax)),
                    transform.Transform(new PointD(initialGridExtent.XMin, initialGridExtent.YMax)),
                    transform.Transform(new PointD(initialGridExtent.XMax, -initialGridExtent.YMax)),
                    transform.Transform(new PointD(initialGridExtent.XMax, initialGridExtent.YMax))
                });
            var result = new GridF(resultGridExtent, GridStep)
            {
                Name = gridInLocalCoordinates.Name,
                ValueUnits = gridInLocalCoordinates.ValueUnits,
            };
            result.CalculateInParallel((pos, projectedPoint) =>
            {
                // Переход к локальным координатам
                var localPoint = invTransform.Transform(projectedPoint);

                // Mirror onto the stored half; this relies on the grid being symmetric about the
                // local X axis.
                if (localPoint.Y < 0)
                {
                    localPoint.Y = -localPoint.Y;
                }

                // Projected cells outside the local grid get 0.
                return gridInLocalCoordinates.TryGetBilinear(localPoint) ?? 0;
            });
            return result;
        }

        /// <summary>
        /// Суммирование нескольких симметричных сеток, заданных в локальных координатах и преобразование их в абсолютные координаты.
        /// </summary>
        /// <param name="gridsInLocalCoordinates">Список симметричных сеток в локальных координатах</param>
        /// <param name="transform">Трансформация</param>
        /// <returns>Сетка в абсолютных координатах</returns>
        protected GridF SummarizeAndTransformSymmetricGridsFromLocalToProjection(
            IList<GridF> gridsInLocalCoordinates,
            LinearTransform transform)
        {
            var invTransform = transform.GetInverseTransform();

            // The union covers every input grid, so the rotated result extent contains all of
            // them.
            var initialGridExtent = ExtentD.Union(gridsInLocalCoordinates.Select(gridInLocalCoordinate => gridInLocalCoordinate.Extent));
            var resultGridExtent =
                ExtentD.FromPoints(new[]
                {
                    transform.Transform(new PointD(initialGridExtent.XMin, -initialGridExtent.YMax)),
                    transform.Transform(new PointD(initialGridExtent.XMin, initialGridExtent.YMax)),
                    transform.Transform(new PointD(initialGridExtent.XMax, -initialGridExtent.YMax)),
                    transform.Transform(new PointD(initialGridExtent.XMax, initialGridExtent.YMax))
                });

            // Units come from the first grid and are null for an empty list. The units of the
            // other grids are not checked.
            var gridInProjection = new GridF(resultGridExtent, GridStep) { ValueUnits = gridsInLocalCoordinates.FirstOrDefault()?.ValueUnits };
            //Задали единицу измерения результирующей сетке по первой сетке

            foreach (var gridInLocalCoordinate in gridsInLocalCoordinates)
            {
                // Grids are summed one after another. Within one pass each cell is written only by
                // its own iteration.
                gridInProjection.ForEachCellDoInParallel((pos, projectedPoint) =>
                {
                    //Переход к локальным координатам
                    var localPoint = invTransform.Transform(projectedPoint);

                    //Превращение в симметричные координаты
                    if (localPoint.Y < 0)
                    {
                        localPoint.Y = -localPoint.Y;
                    }

                    var value = gridInLocalCoordinate.TryGetBilinear(localPoint);

                    // Cells outside this grid keep what earlier grids added instead of being
                    // reset.
                    if (value != null)
                    {
                        //Сложение с конечной сеткой, если значение не NULL
                        gridInProjection[pos] += value.Value;
                    }
                });
            }

            return gridInProjection;
        }
    }
}
