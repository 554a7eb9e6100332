using System;
using System.Collections.Generic;
using Cylevo.CS3.Engine.Common;
using Cylevo.CS3.Engine.Common.MyMath;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;
using Xunit;

namespace Cylevo.Tests.EngineCommon
{
    public class SolversAndInterpolationTests
    {
        [Fact]
        public void SolversFindRootOnBothSlopes()
        {
            // x² = 2 на [0; 2] - √2; убывающая 4 - x² пересекает ноль в 2.
            Assert.Equal(Math.Sqrt(2), DichotomySolver.Solve(0, 2, x => x * x, 2), 6);
            Assert.Equal(2, DichotomySolver.Solve(0, 3, x => 4 - x * x), 6);
            Assert.Equal(Math.Sqrt(2), DichotomySolver.Solve(0, 2, x => x * x, 2, 1e-9, DichotomyClarificationMode.Underestimation), 8);
            Assert.Throws<InvalidOperationException>(() => DichotomySolver.Solve(0, 1, x => x * x, 2));
            Assert.Throws<ArgumentException>(() => DichotomySolver.Solve(2, 0, x => x, 1));

            Assert.Equal(2, IterativeSolver.Instance.FindZeroCross(0, 3, 1e-9, x => x * x - 4), 8);
            Assert.Equal(2, IterativeSolver.Instance.FindZeroCross(0, 3, 1e-9, x => 4 - x * x), 8);
        }

        [Fact]
        public void DecisionFunctionDetectsTheDirectionOfANewFunction()
        {
            // Направление определяется для каждой новой функции: после x убывающая -x даёт -0.5.
            var decision = new DecisionFunction { Function = x => x };
            Assert.InRange(decision.InverseFunction(0.5), 0.495, 0.505);
            decision.Function = x => -x;
            Assert.InRange(decision.InverseFunction(0.5), -0.505, -0.495);
            // Заданное явно направление сохраняется: на [-1; 1] функция постоянна.
            var ascending = new DecisionFunction { TypeFunctionAscending = true, Function = x => Math.Max(0, x - 2) };
            Assert.InRange(ascending.InverseFunction(1), 2.995, 3.005);
        }

        [Fact]
        public void LinearAndLogarithmicInterpolation()
        {
            var linear = new LinearInterpolation(new[] { new PointFunction(0, 0), new PointFunction(2, 10), new PointFunction(4, 30) });
            Assert.Equal(5, linear.F(1), 12);
            Assert.Equal(20, linear.F(3), 12);
            // Вне диапазона - значение крайнего узла, а без расчёта вне диапазона - NaN.
            Assert.Equal(30, linear.F(5), 12);
            Assert.Equal(0, linear.F(-1), 12);
            linear.СalculateValuesOutRange = false;
            Assert.True(double.IsNaN(linear.F(5)));

            // Узлы на y = x²: в логарифмах обеих осей это прямая, F(10) = 100.
            var logLog = new LogarithmicInterpolation(new[] { new PointFunction(1, 1), new PointFunction(100, 10000) });
            Assert.Equal(100, logLog.F(10), 9);
            // Логарифм только значения: между (0; 1) и (2; 100) при x = 1 - среднее геометрическое 10.
            var semiLog = new LogarithmicInterpolation(new[] { new PointFunction(0, 1), new PointFunction(2, 100) }, false);
            Assert.Equal(10, semiLog.F(1), 9);
            Assert.Throws<ArgumentException>(() => new LogarithmicInterpolation(new[] { new PointFunction(0, 1), new PointFunction(2, 100) }));
        }

        [Fact]
        public void MatrixInterpolationIsBilinearAndClamped()
        {
            // f(a, b) = a + b в узлах a ∈ {0, 1}, b ∈ {0, 2}
            var matrix = new LinearInterpolationMatrix(new[] { 0.0, 1 }, new[] { 0.0, 2 },
                new List<List<double>> { new List<double> { 0, 2 }, new List<double> { 1, 3 } });
            Assert.Equal(1.5, matrix.F(0.5, 1), 12);
            // a = 5 прижимается к 1
            Assert.Equal(2, matrix.F(5, 1), 12);
        }

        [Fact]
        public void OrientedNearestGridKeepsTheSideOfTheSegment()
        {
            // Отрезок (50 100)-(150 100) на сетке 200x200 м с шагом 10 м: центры клеток (95 75) и (95 125) лежат
            // в 25 м от него по разные стороны. Ориентированное расстояние справа по ходу отрезка положительно, слева - отрицательно.
            foreach (var oriented in new[] { false, true })
            {
                var calculator = new NearestGridCalculator
                {
                    MaxDistance = 30,
                    IsOrientedDistance = oriented,
                    DistanceGrid = new GridF(new ExtentD(0, 0, 200, 200), 10),
                    ValueGrid = new GridF(new ExtentD(0, 0, 200, 200), 10)
                };
                GridOp.Set(calculator.DistanceGrid, float.MaxValue);
                calculator.MarkLineSegment(new PointD(50, 100), new PointD(150, 100), (pos, dist, u) => dist);

                Assert.Equal(25, calculator.ValueGrid[7, 9]);
                Assert.Equal(oriented ? -25 : 25, calculator.ValueGrid[12, 9]);
            }
        }
    }
}
