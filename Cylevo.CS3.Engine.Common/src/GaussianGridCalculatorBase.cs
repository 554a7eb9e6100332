/*
 * Builds a grid of a plume-like field in local coordinates, where x runs along the axis and y
 * across it. Each cell is mapped back into these coordinates and gets the axis value at x, scaled
 * by a Gaussian in y. The Gaussian's width comes from a second series sampled at the same x.
 */
using Cylevo.CS3.Engine.Common.Helpers;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;
using System;

namespace Cylevo.CS3.Engine.Common
{
    /// <summary>
    /// Вычислитель сеток на гауссиане
    /// </summary>
    public abstract class GaussianGridCalculatorBase : GridCalculatorBase
    {
        #region Protected

        protected GridF CalculateGaussianGrid(
            SeriesF valueOnTraceSeries,
            SeriesF widthVarianceSeries,
            LinearTransform transform = null,
            string gridName = null)
        {
            // Both series are read at the same local x, so their discretizations must match.
            if (!valueOnTraceSeries.IsCompatibleWith(widthVarianceSeries))
            {
                throw new ArgumentException("Дискретизации не совместимы");
            }

            var maxAbsoluteY = valueOnTraceSeries.End;

            LinearTransform invTransform;
            ExtentD calculationExtent;
            // Without a transform, the grid spans local x from 0 to the series end, with y
            // symmetric about the axis. With a transform, it is a square of that half-size around
            // the transform origin.
            if (transform == null)
            {
                invTransform = new LinearTransform();
                calculationExtent = new ExtentD(0, -maxAbsoluteY, maxAbsoluteY, maxAbsoluteY);
            }
            else
            {
                invTransform = transform.GetInverseTransform();
                calculationExtent = GetCalculationExtent(transform.Origin, maxAbsoluteY);
            }

            var result = new GridF(calculationExtent, GridStep)
            {
                ValueUnits = valueOnTraceSeries.ValueUnits,
                Name = gridName
            };

            result.CalculateInParallel((pos, point) =>
            {
                // Переход к локальным координатам
                var invTransformedPoint = invTransform.Transform(point);

                // Значение осевой функции
                var valueOnTrace = valueOnTraceSeries.TryGetLinear(invTransformedPoint.X) ?? 0;
                // Cells beyond the series, or with a zero axis value, get 0 without reading the
                // width series.
                if (valueOnTrace == 0)
                {
                    // Если для осевой функции концентрации нет значения, то и значения боковой функции нет
                    return 0;
                }

                // Боковая функция концентрации
                var widthVariance = widthVarianceSeries.TryGetLinear(invTransformedPoint.X) ?? 0;
                // For example, an axis value of 2 with width 100 at y=100 gives 2·exp(-0.5) ≈
                // 1.21, and at y=0 the full value 2.
                return valueOnTrace * Math.Exp(-0.5 * (invTransformedPoint.Y / widthVariance).Sqr());
            });

            return result;
        }

        #endregion
    }
}
