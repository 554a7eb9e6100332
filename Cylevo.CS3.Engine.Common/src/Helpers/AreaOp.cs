using System;
using System.Drawing;
using Cylevo.CS3.Engine.Common.Calculators;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;

namespace Cylevo.CS3.Engine.Common.Helpers
{
	/// <summary>
	/// Расчет всяких полезных метрик и проверки пространственных отношений
	/// </summary>
	public static class AreaOp
	{
		#region COMMON

		/// <summary>
		/// Default cell threshold used by every overload without an explicit one; a cell counts as
		/// filled only when its value is strictly greater than this.
		/// </summary>
		private static float DEFAULT_THRESHOLD = 0.5f;
		/// <summary>
		/// Guards the single shared intersection calculator, so calls from several threads run one
		/// at a time.
		/// </summary>
		private static object _Sync = new object();
		/// <summary>
		/// Created on first use under _Sync and reused afterwards.
		/// </summary>
		private static GridAndPrimitiveIntersectionCalculator _GridAndPrimitiveIntersectionCalculator;

		/// <summary>
		/// Кол-во ячеек со значением выше порога
		/// </summary>
		/// <param name="grid"></param>
		/// <param name="threshold"></param>
		/// <returns></returns>
		private static int _CountGridCells(Grid grid, float threshold)
		{
			// Strict comparison: a cell equal to the threshold is not counted. An empty grid gives
			// 0.
			int result = 0;

			for (int i = 0; i < grid.Height; i++)
				for (int j = 0; j < grid.Width; j++)
					if (grid[i, j] > threshold) result++;

			return result;
		}

		/// <summary>
		/// Проверка на соответствие сеток
		/// </summary>
		/// <param name="gridA"></param>
		/// <param name="gridB"></param>
		private static void _CheckGridsCompatibility(Grid gridA, Grid gridB)
		{
			// средний шаг сеток
			double stepX = (gridA.ScaleX + gridB.ScaleX) * 0.5;
			// The average step is used so small differences between the two scales do not change
			// the tolerance.
			double stepY = (gridA.ScaleY + gridB.ScaleY) * 0.5;
			// A zero or negative average step would make the tolerance and the offsets
			// meaningless, so it is rejected.
			if (stepX <= 0) throw new Exception();
			if (stepY <= 0) throw new Exception();
			// общий прямоугольник
			double commonWidth = (System.Math.Max(gridA.EndPoint.X, gridB.EndPoint.X) - System.Math.Min(gridA.StartPoint.X, gridB.StartPoint.X));
			double commonHeight = (System.Math.Max(gridA.EndPoint.Y, gridB.EndPoint.Y) - System.Math.Min(gridA.StartPoint.Y, gridB.StartPoint.Y));
			// Scale mismatch times the common span approximates the drift accumulated across the
			// grid; it must stay within a quarter of a step. Example: step 10, span 1000, a scale
			// difference of 0.03 gives 30 > 25, so it throws.
			if (commonWidth * System.Math.Abs(gridA.ScaleX - gridB.ScaleX) > stepX * stepX * 0.25) throw new Exception("Расхождение по координате X узлов сеток больше чем 1/4 шага сеток");
			if (commonHeight * System.Math.Abs(gridA.ScaleY - gridB.ScaleY) > stepY * stepY * 0.25) throw new Exception("Расхождение по координате Y узлов сеток больше чем 1/4 шага сеток");

			// The origin offset measured in steps must be close to a whole number, so the nodes of
			// both grids line up.
			double offsetX = (gridA.StartPoint.X - gridB.StartPoint.X) / stepX;
			double offsetY = (gridA.StartPoint.Y - gridB.StartPoint.Y) / stepY;
			// Example: an offset of 3.2 steps leaves 0.2 and passes; 3.3 leaves 0.3 and throws.
			double remainderX = offsetX - System.Math.Round(offsetX);
			double remainderY = offsetY - System.Math.Round(offsetY);
			if (remainderX < -0.25 || remainderX > 0.25) throw new Exception("Расхождение по координате X узлов сеток больше чем 1/4 шага сеток");
			if (remainderY < -0.25 || remainderY > 0.25) throw new Exception("Расхождение по координате Y узлов сеток больше чем 1/4 шага сеток");
		}

		/// <summary>
		/// Сколько ячеек общих у сеток
		/// </summary>
		/// <param name="gridA"></param>
		/// <param name="thresholdA"></param>
		/// <param name="gridB"></param>
		/// <param name="thresholdB"></param>
		/// <returns></returns>
		private static int _CountGridIntersectionCells(Grid gridA, float thresholdA, Grid gridB, float thresholdB)
		{
			// проверяем на равенство структуры коодинат

			_CheckGridsCompatibility(gridA, gridB);

			// вычиcляем размеры пересекающейся области
			double commonStartPointX = System.Math.Max(gridA.StartPoint.X, gridB.StartPoint.X);
			double commonStartPointY = System.Math.Max(gridA.StartPoint.Y, gridB.StartPoint.Y);
			double commonEndPointX = System.Math.Min(gridA.EndPoint.X, gridB.EndPoint.X);
			double commonEndPointY = System.Math.Min(gridA.EndPoint.Y, gridB.EndPoint.Y);
			// Only a fully disjoint rectangle returns 0; an overlap exactly on an edge still gives
			// one row or column of nodes.
			if ((commonStartPointX > commonEndPointX) || (commonStartPointY > commonEndPointY)) return 0; // нет пернсечения
			double stepX = (gridA.ScaleX + gridB.ScaleX) * 0.5;
			double stepY = (gridA.ScaleY + gridB.ScaleY) * 0.5;
			if (stepX <= 0) throw new Exception();
			if (stepY <= 0) throw new Exception();

			// Индексы начала пересекающейся области в матрицах gridA и gridB
			int indexStartX = (int)System.Math.Round((commonStartPointX - gridA.StartPoint.X) / gridA.ScaleX);
			int indexStartY = (int)System.Math.Round((commonStartPointY - gridA.StartPoint.Y) / gridA.ScaleY);
			int indexBStartX = (int)System.Math.Round((commonStartPointX - gridB.StartPoint.X) / gridB.ScaleX);
			int indexBStartY = (int)System.Math.Round((commonStartPointY - gridB.StartPoint.Y) / gridB.ScaleY);

			// Высота и ширина результирующей матрицы
			int commonWidth = (int)System.Math.Round((commonEndPointX - commonStartPointX) / stepX) + 1;
			int commonHeight = (int)System.Math.Round((commonEndPointY - commonStartPointY) / stepY) + 1;

			// проверка на пересечение всех ячеек
			int result = 0;
			for (int i = 0; i < commonHeight; i++)
			{
				for (int j = 0; j < commonWidth; j++)
				{
					// A cell counts only when both grids exceed their own thresholds at the same
					// node.
					if (gridA[i + indexStartY, j + indexStartX] > thresholdA)
						if (gridB[i + indexBStartY, j + indexBStartX] > thresholdB)
							result++;
				}
			}

			// суммируем
			return result;
		}

		#endregion

		#region SQUARE

		/// <summary>
		/// Расчет площади евклидового примитива (м2)
		/// </summary>
		/// <param name="primitive">примитив</param>
		/// <returns></returns>
		public static double CalcArea(this Primitive primitive)
		{
			return PrimitiveOp.GetArea(primitive);
		}

		/// <summary>
		/// Расчет площади сеточного примитива (м2)
		/// </summary>
		/// <param name="grid">сетка</param>
		/// <param name="gridThreshold">пороговое значение</param>
		/// <returns></returns>
		public static double CalcArea(this Grid grid, float gridThreshold)
		{
			// Area is the count of filled cells times the area of one cell; Abs keeps it positive
			// when a scale is negative.
			return _CountGridCells(grid, gridThreshold)
				* System.Math.Abs(grid.ScaleX * grid.ScaleY);
		}

		/// <summary>
		/// Расчет площади сеточного примитива (м2)
		/// </summary>
		/// <param name="grid">сетка</param>
		/// <returns></returns>
		public static double CalcArea(this Grid grid)
		{
			return CalcArea(grid, DEFAULT_THRESHOLD);
		}

		#endregion

		#region DISTANCE

		/// <summary>
		/// Расчет минимального расстояния от точки до примитива (метрическое) и ближайшей точки (м)
		/// </summary>
		/// <param name="nearestPoint">ближайшая точка на примитиве</param>
		/// <param name="point">заданная точка</param>
		/// <param name="primitive">примитив</param>
		/// <returns></returns>
		public static double GetDistance(out PointF nearestPoint, PointF point, Primitive primitive)
		{
			return PrimitiveOp.GetDistance(out nearestPoint, point, primitive);
		}

		/// <summary>
		/// Расчет минимального расстояния от точки до примитива (м)
		/// </summary>
		/// <param name="point">заданная точка</param>
		/// <param name="primitive">примитив</param>
		/// <returns></returns>
		public static double GetDistance(PointF point, Primitive primitive)
		{
			PointF nearestPoint;
			return GetDistance(out nearestPoint, point, primitive);
		}

		/// <summary>
		/// Расчет минимального расстояния от точки до сетки (м)
		/// </summary>
		/// <param name="nearestPoint">ближайшая точка</param>
		/// <param name="point">заданная точка</param>
		/// <param name="grid">сетка</param>
		/// <param name="gridThreshold">пороговое значение</param>
		/// <returns></returns>
		public static double GetDistance(out PointF nearestPoint, PointF point, Grid grid, float gridThreshold)
		{
			double startX = grid.StartPoint.X;
			double startY = grid.StartPoint.Y;
			double stepX = grid.ScaleX;
			double stepY = grid.ScaleY;

			// If no cell exceeds the threshold, the distance stays infinite and nearestPoint is
			// (0,0).
			double distance = double.PositiveInfinity;
			double x = 0;
			double y = 0;
			for (int i = 0; i < grid.Height; i++)
				for (int j = 0; j < grid.Width; j++)
					if (grid[i, j] > gridThreshold)
					{

						double cellX = startX + j * stepX;
						double cellY = startY + i * stepY;
						// Squared distance is compared, avoiding a root for every cell; the root
						// is taken once at the end.
						double currDistace = (cellX - point.X) * (cellX - point.X) + (cellY - point.Y) * (cellY - point.Y);
						if (currDistace < distance)
						{
							distance = currDistace;
							x = cellX;
							y = cellY;
						}
					}

			// Cell coordinates are node positions, origin plus index times scale, not cell
			// centres.
			nearestPoint = new PointF((float)x, (float)y);

			// The result is cut to float precision before being returned as double.
			return (float)System.Math.Sqrt(distance);
		}

		/// <summary>
		/// Расчет минимального расстояния от точки до сетки (м)
		/// </summary>
		/// <param name="nearestPoint">ближайшая точка</param>
		/// <param name="point">заданная точка</param>
		/// <param name="grid">сетка</param>		
		/// <returns></returns>
		public static double GetDistance(out PointF nearestPoint, PointF point, Grid grid)
		{
			return GetDistance(out nearestPoint, point, grid, DEFAULT_THRESHOLD);
		}

		/// <summary>
		/// Расчет минимального расстояния от точки до сетки (м)
		/// </summary>		
		/// <param name="point">заданная точка</param>
		/// <param name="grid">сетка</param>
		/// <param name="gridThreshold">пороговое значение</param>
		/// <returns></returns>
		public static double GetDistance(PointF point, Grid grid, float gridThreshold)
		{
			PointF nearestPoint;
			return GetDistance(out nearestPoint, point, grid, gridThreshold);
		}

		/// <summary>
		/// Расчет минимального расстояния от точки до сетки (м)
		/// </summary>		
		/// <param name="point">заданная точка</param>
		/// <param name="grid">сетка</param>		
		/// <returns></returns>
		public static double GetDistance(PointF point, Grid grid)
		{
			PointF nearestPoint;
			return GetDistance(out nearestPoint, point, grid);
		}

		/// <summary>
		/// Расчет минимального расстояния между двумя евклидовыми точками (метрическое) (м)
		/// </summary>		
		/// <param name="point1">заданная точка 1</param>
		/// <param name="point2">заданная точка 2</param>		
		/// <returns></returns>
		public static double GetDistance(this PointF point1, PointF point2)
		{
			return System.Math.Sqrt(
				System.Math.Pow(point1.X - point2.X, 2) + System.Math.Pow(point1.Y - point2.Y, 2));
		}

		#endregion

		#region MAXDISTANCE

		/// <summary>
		/// Расчет наибольшего расстояния до точки относительно сетки (м)
		/// </summary>
		/// <param name="farthestPoint">наиболее удаленная точка, принадлежащая сетке</param>
		/// <param name="point">заданная точка</param>
		/// <param name="grid">сетка</param>
		/// <param name="gridThreshold">пороговое значение</param>
		/// <returns></returns>
		public static double GetMaxDistance(out PointF farthestPoint, PointF point, Grid grid, float gridThreshold)
		{
			double startX = grid.StartPoint.X;
			double startY = grid.StartPoint.Y;
			double stepX = grid.ScaleX;
			double stepY = grid.ScaleY;

			// Starting at 0 means an empty grid, or one whose only cells sit on the point itself,
			// returns 0 with farthestPoint at (0,0).
			double distance = 0;
			double x = 0;
			double y = 0;
			for (int i = 0; i < grid.Height; i++)
				for (int j = 0; j < grid.Width; j++)
					if (grid[i, j] > gridThreshold)
					{

						double cellX = startX + j * stepX;
						double cellY = startY + i * stepY;
						double currDistace = (cellX - point.X) * (cellX - point.X) + (cellY - point.Y) * (cellY - point.Y);
						// Strict comparison: among equally distant cells the first in row-major
						// order wins.
						if (currDistace > distance)
						{
							distance = currDistace;
							x = cellX;
							y = cellY;
						}
					}

			farthestPoint = new PointF((float)x, (float)y);

			return (float)System.Math.Sqrt(distance);
		}

		/// <summary>
		/// Расчет наибольшего расстояния до точки относительно сетки (м)
		/// </summary>
		/// <param name="farthestPoint">наиболее удаленная точка, принадлежащая сетке</param>
		/// <param name="point">заданная точка</param>
		/// <param name="grid">сетка</param>		
		/// <returns></returns>
		public static double GetMaxDistance(out PointF farthestPoint, PointF point, Grid grid)
		{
			return GetMaxDistance(out farthestPoint, point, grid, DEFAULT_THRESHOLD);
		}
		#endregion

		#region DIAMETER

		/// <summary>
		/// Расчет диаметра сетки (м)
		/// </summary>
		/// <param name="pointA">точка, определяющая диаметр</param>
		/// <param name="pointB">точка, определяющая диаметр</param>
		/// <param name="grid">сетка</param>
		/// <param name="gridThreshold">пороговое значение</param>
		/// <returns></returns>
		public static double GetDiameter(out PointF pointA, out PointF pointB, Grid grid, float gridThreshold)
		{
			// банальный перебор!
			PointF buff = (PointF)grid.StartPoint;
			// Repeated farthest-point jumps approximate the diameter. Each hop can only keep or
			// increase the distance, but the result is not guaranteed to be the exact maximum
			// pair.
			PointF p1, p2;
			GetMaxDistance(out p1, buff, grid, gridThreshold);
			GetMaxDistance(out p2, p1, grid, gridThreshold);
			GetMaxDistance(out p1, p2, grid, gridThreshold);
			// The last hop gives both the distance and the second endpoint, paired with p1.
			double distance = GetMaxDistance(out buff, p1, grid, gridThreshold);

			pointA = buff;
			pointB = p1;
			return distance;
		}

		/// <summary>
		/// Расчет диаметра сетки (м)
		/// </summary>
		/// <param name="pointA">точка, определяющая диаметр</param>
		/// <param name="pointB">точка, определяющая диаметр</param>
		/// <param name="grid">сетка</param>		
		/// <returns></returns>
		public static double GetDiameter(out PointF pointA, out PointF pointB, Grid grid)
		{
			return GetDiameter(out pointA, out pointB, grid, DEFAULT_THRESHOLD);
		}

		/// <summary>
		/// Расчет диаметра сетки (м)
		/// </summary>
		/// <param name="grid">сетка</param>
		/// <param name="gridThreshold">пороговое значение</param>
		/// <returns></returns>
		public static double GetDiameter(this Grid grid, float gridThreshold)
		{
			PointF pointA, pointB;
			return GetDiameter(out pointA, out pointB, grid, gridThreshold);
		}

		/// <summary>
		/// Расчет диаметра сетки (м)
		/// </summary>		
		/// <param name="grid">сетка</param>		
		/// <returns></returns>
		public static double GetDiameter(this Grid grid)
		{
			return GetDiameter(grid, DEFAULT_THRESHOLD);
		}
		#endregion

		#region CROSS

		/// <summary>
		/// Простая проверка на пересечение (Равноправная проверка входит границы и заливки)
		/// </summary>
		/// <param name="primitiveA">первый примитив</param>
		/// <param name="primitiveB">второй примитив</param>
		/// <returns></returns>
		public static bool CheckIsCrossing(Primitive primitiveA, Primitive primitiveB)
		{
			return PrimitiveOp.CheckForOverlay(primitiveA, primitiveB, OverlayType.INTERSECT);
		}

		/// <summary>
		/// Простая проверка на пересечение
		/// </summary>
		/// <param name="gridA">первая сетка</param>
		/// <param name="gridAThreshold">пороговое значение</param>
		/// <param name="gridB">вторая сетка</param>
		/// <param name="gridBThreshold">пороговое значение</param>
		/// <returns></returns>
		public static bool CheckIsCrossing(Grid gridA, float gridAThreshold, Grid gridB, float gridBThreshold)
		{
			return (_CountGridIntersectionCells(gridA, gridAThreshold, gridB, gridBThreshold) > 0);
		}

		/// <summary>
		/// Простая проверка на пересечение
		/// </summary>
		/// <param name="gridA">первая сетка</param>
		/// <param name="gridB">вторая сетка</param>
		/// <returns></returns>
		public static bool CheckIsCrossing(Grid gridA, Grid gridB)
		{
			return CheckIsCrossing(gridA, DEFAULT_THRESHOLD, gridB, DEFAULT_THRESHOLD);
		}

		/// <summary>
		/// Простая проверка на пересечение
		/// </summary>
		/// <param name="primitiveA">примитив</param>
		/// <param name="gridB">первая сетка</param>
		/// <param name="gridBThreshold">пороговое значение</param>
		/// <returns></returns>
		public static bool CheckIsCrossing(Primitive primitiveA, Grid gridB, float gridBThreshold)
		{
			int numberOfGridCells, numberOfIntersectingCells;
			// The shared calculator is used under a lock, so concurrent calls are serialised.
			lock (_Sync)
			{
				if (_GridAndPrimitiveIntersectionCalculator == null)
				{
					_GridAndPrimitiveIntersectionCalculator = new GridAndPrimitiveIntersectionCalculator();
				}

				_GridAndPrimitiveIntersectionCalculator.CalcIntersection(
					out numberOfIntersectingCells, out numberOfGridCells, primitiveA, gridB, gridBThreshold);
			}
			// numberOfGridCells is not used; any single shared cell counts as crossing.
			return (numberOfIntersectingCells > 0);
		}

		/// <summary>
		/// Простая проверка на пересечение
		/// </summary>
		/// <param name="primitiveA">примитив</param>
		/// <param name="gridB">первая сетка</param>		
		/// <returns></returns>
		public static bool CheckIsCrossing(Primitive primitiveA, Grid gridB)
		{
			return CheckIsCrossing(primitiveA, gridB, DEFAULT_THRESHOLD);
		}

		/// <summary>
		/// Простая проверка на пересечение
		/// </summary>
		/// <param name="gridA">первая сетка</param>
		/// <param name="gridAThreshold">пороговое значение</param>
		/// <param name="primitiveB">примитив</param>		
		/// <returns></returns>
		public static bool CheckIsCrossing(Grid gridA, float gridAThreshold, Primitive primitiveB)
		{
			// Crossing is symmetric, so the arguments are just swapped.
			return CheckIsCrossing(primitiveB, gridA, gridAThreshold);
		}

		/// <summary>
		/// Простая проверка на пересечение
		/// </summary>
		/// <param name="gridA">первая сетка</param>
		/// <param name="primitiveB">примитив</param>		
		/// <returns></returns>
		public static bool CheckIsCrossing(Grid gridA, Primitive primitiveB)
		{
			return CheckIsCrossing(primitiveB, gridA);
		}

		#endregion

		#region INSIDE

		/// <summary>
		/// Простая проверка на нахождения примитива А внутри примитива Б
		/// </summary>
		/// <param name="primitiveInner">примитив А</param>
		/// <param name="primitiveOuter">примитив B</param>
		/// <returns></returns>
		public static bool CheckIsInside(Primitive primitiveInner, Primitive primitiveOuter)
		{
			return PrimitiveOp.CheckForOverlay(primitiveInner, primitiveOuter, OverlayType.LEFT);
		}

		/// <summary>
		/// Простая проверка на нахождения примитива А внутри примитива Б
		/// </summary>
		/// <param name="gridInner">примитив А</param>
		/// <param name="gridInnderThreshold">пороговое значение</param>
		/// <param name="gridOuter">примитив B</param>
		/// <param name="gridOuterThreshold">пороговое значение</param>
		/// <returns></returns>
		public static bool CheckIsInside(Grid gridInner, float gridInnderThreshold, Grid gridOuter, float gridOuterThreshold)
		{
			// Inside means every filled cell of the inner grid is also filled in the outer one.
			int numberA = _CountGridCells(gridInner, gridInnderThreshold);
			int numberI = _CountGridIntersectionCells(gridInner, gridInnderThreshold, gridOuter, gridOuterThreshold);

			// An inner grid with no filled cells is never counted as inside.
			return numberA > 0 && numberA == numberI;
		}

		/// <summary>
		/// Простая проверка на нахождения примитива А внутри примитива Б
		/// </summary>
		/// <param name="gridInner">примитив А</param>
		/// <param name="gridOuter">примитив B</param>
		/// <returns></returns>
		public static bool CheckIsInside(Grid gridInner, Grid gridOuter)
		{
			return CheckIsInside(gridInner, DEFAULT_THRESHOLD, gridOuter, DEFAULT_THRESHOLD);
		}

		/// <summary>
		/// Простая проверка на нахождения примитива А внутри сетки Б
		/// </summary>
		/// <param name="primitiveInner">примитив А</param>
		/// <param name="gridOuter">сетка Б</param>
		/// <param name="gridOuterThreshold">пороговое значение</param>
		/// <returns></returns>
		public static bool CheckIsInside(Primitive primitiveInner, Grid gridOuter, float gridOuterThreshold)
		{
			// вначале проверяем векторные данные на принадлежность частям сетки
			if (primitiveInner.Extent.XMin < gridOuter.StartPoint.X
				|| primitiveInner.Extent.YMin < gridOuter.StartPoint.Y
				|| primitiveInner.Extent.XMax > gridOuter.EndPoint.X
				|| primitiveInner.Extent.YMax > gridOuter.EndPoint.Y)
				return false;


			// проверяем на пересечение для ряда ячеек
			int numberP, numberI;
			// Reached only after the extent test passes, so the cell test runs only for primitives
			// within the grid's bounds.
			lock (_Sync)
			{
				if (_GridAndPrimitiveIntersectionCalculator == null)
				{
					_GridAndPrimitiveIntersectionCalculator = new GridAndPrimitiveIntersectionCalculator();
				}

				_GridAndPrimitiveIntersectionCalculator.CalcIntersection(
					out numberI, out numberP, primitiveInner, gridOuter, gridOuterThreshold);
			}


			// numberI and numberP are written in the order the calculator fills them. The result
			// is true only when all counted cells intersect and at least one exists.
			return numberP > 0 && numberI == numberP;
		}

		/// <summary>
		/// Простая проверка на нахождения примитива А внутри сетки Б
		/// </summary>
		/// <param name="primitiveInner">примитив А</param>
		/// <param name="gridOuter">сетка Б</param>		
		/// <returns></returns>
		public static bool CheckIsInside(Primitive primitiveInner, Grid gridOuter)
		{
			return CheckIsInside(primitiveInner, gridOuter, DEFAULT_THRESHOLD);
		}

		/// <summary>
		/// Простая проверка на нахождения примитива А внутри сетки Б
		/// </summary>
		/// <param name="gridInner">сетка А</param>
		/// <param name="gridInnerThreshold">пороговое значение</param>
		/// <param name="primitiveOuter">примитив Б</param>
		/// <returns></returns>
		public static bool CheckIsInside(Grid gridInner, float gridInnerThreshold, Primitive primitiveOuter)
		{
			// Filled cells of the inner grid, counted with the same threshold passed to the
			// calculator.
			int numberA = _CountGridCells(gridInner, gridInnerThreshold);

			int numberP, numberI;
			lock (_Sync)
			{
				if (_GridAndPrimitiveIntersectionCalculator == null)
				{
					_GridAndPrimitiveIntersectionCalculator = new GridAndPrimitiveIntersectionCalculator();
				}

				_GridAndPrimitiveIntersectionCalculator.CalcIntersection(
					out numberP, out numberI, primitiveOuter, gridInner, gridInnerThreshold);
			}

			// True only when the number of cells the calculator reports for the primitive equals
			// every filled cell of the grid.
			return numberA > 0 && numberP == numberA;
		}

		/// <summary>
		/// Простая проверка на нахождения примитива А внутри сетки Б
		/// </summary>
		/// <param name="gridInner">сетка А</param>
		/// <param name="primitiveOuter">примитив Б</param>		
		/// <returns></returns>
		public static bool CheckIsInside(Grid gridInner, Primitive primitiveOuter)
		{
			return CheckIsInside(gridInner, DEFAULT_THRESHOLD, primitiveOuter);
		}

		#endregion

		#region Расчёт метрик

		/// <summary>
		/// Получение длины в метрах линии
		/// </summary>
		/// <param name="line">Векторная линия (Геометрия в СК карты).</param>
		/// <returns>Длина в метрах линия.</returns>
		public static double GetLineLength(this Primitive line)
		{
			if(line == null)
			{
				throw new ArgumentNullException("line");
			}

			// Only polylines are accepted; points and polygons throw.
			if(line.GeometryType != GeometryType.POLYLINE)
			{
				throw new ArgumentException("line");
			}

			double result = 0;

			PointF[] points = PrimitiveHelper.LineToPoints(line);

			// Starts at 1 so each segment joins consecutive points. Fewer than two points gives
			// length 0.
			for(int i = 1; i < points.Length; i++)
			{
				result += GetDistance(points[i - 1], points[i]);
			}

			return result;
		}

		#endregion
	}
}
