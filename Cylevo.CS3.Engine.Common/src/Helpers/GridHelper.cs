using System.Drawing;
using System.Linq;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;
using Cylevo.InterMap.Grids.Utilities;

namespace Cylevo.CS3.Engine.Common.Helpers
{
	/// <summary>
	/// Вспомогательные функции к классам сеток IIG
	/// </summary>
	public static class GridHelper
	{
		#region Операции со значениями и атрибутивами

		/// <summary>
		/// Проверяет, содержит ли сетка точку
		/// </summary>
		/// <param name="grid"></param>
		/// <param name="point">Координаты точки</param>
		/// <returns></returns>
		public static bool Contains(this Grid grid, PointD point, double emptyValue)
		{
			// A null grid contains nothing.
			if (grid == null)
				return false;

			// Проверяем входит ли экстент сетки а точкой
			bool containsPoint = new ExtentD(
				grid.StartPoint.X,
				grid.StartPoint.Y,
				grid.EndPoint.X,
				grid.EndPoint.Y).Contains(point);

			if (containsPoint)
			{
				// Если точка входит в экстент, то определяем ее положение в матрице
				var currentXPosition = (int)((point.X - grid.StartPoint.X) / grid.StepX);
				var currentYPosition = (int)((point.Y - grid.StartPoint.Y) / grid.StepY);

				// Проверяем значение на которое указывает матрица
				containsPoint = grid[currentYPosition, currentXPosition] >= emptyValue;
			}

			return containsPoint;
		}

		/// <summary>
		/// Возвращает значение сетки в точке
		/// </summary>
		/// <param name="grid"></param>
		/// <param name="point">Координаты точки</param>
		/// <param name="emptyValue">Условный ноль-индикатор значения клетки, ниже этого значения значение атрибута в ячейке не учитывается.</param>
		/// <returns></returns>
		public static double GetValue(this Grid grid, PointD point, double emptyValue)
		{
			// Points outside the extent, or values below emptyValue, return emptyValue itself.
			double result = emptyValue;
			bool containsPoint = new ExtentD(
				grid.StartPoint.X,
				grid.StartPoint.Y,
				grid.EndPoint.X,
				grid.EndPoint.Y).Contains(point);

			if (containsPoint)
			{
				var currentXPosition = (int)((point.X - grid.StartPoint.X) / grid.StepX);
				var currentYPosition = (int)((point.Y - grid.StartPoint.Y) / grid.StepY);
				double gridValue = grid[currentYPosition, currentXPosition];
				if (gridValue >= emptyValue)
				{
					result = gridValue;
				}
			}

			return result;
		}

		/// <summary>
		/// Устанавливает значение в ячейку сетки
		/// </summary>
		/// <param name="grid"></param>
		/// <param name="point">Координаты точки</param>
		/// <param name="value">Значение</param>
		public static void SetValue(this Grid grid, PointD point, double value)
		{
			if (new ExtentD(grid.StartPoint.X, grid.StartPoint.Y, grid.EndPoint.X, grid.EndPoint.Y).Contains(point))
			{
				// Adding 0.5 before truncating rounds to the nearest node, unlike GetValue, which
				// truncates.
				var currentXPosition = (int)((point.X - grid.StartPoint.X) / grid.StepX + 0.5);
				var currentYPosition = (int)((point.Y - grid.StartPoint.Y) / grid.StepY + 0.5);
				grid[currentYPosition, currentXPosition] = value;
			}
		}

		/// <summary>
		/// Устанавливает значение сетки для геометрии primitive для всех клеток, находящихся внутри или в границах (частности)
		/// геометрии
		/// </summary>
		/// <param name="grid"></param>
		/// <param name="primitive"></param>
		/// <param name="value"></param>
		public static void SetValue(this Grid grid, Primitive primitive, double value)
		{
			if(primitive.GeometryType == GeometryType.POINT || primitive.GeometryType == GeometryType.POLYLINE)
			{
				// For points and polylines, only the vertices are written, not the segments
				// between them.
				foreach(PointF point in from part in primitive from PointF point in part select point)
				{
					grid.SetValue(PointD.FromPointF(point), value);
				}
			}
			else if (primitive.GeometryType == GeometryType.POLYGON)
			{				
				for (int x = 0; x < grid.Width; x++)
				{
					for (int y = 0; y < grid.Height; y++)
					{
						PointD point = grid.StartPoint;
						point = new PointD(point.X + (x * grid.StepX), point.Y + (y * grid.StepY));

						// Each node is tested at its own coordinate, and nodes on the boundary
						// count as inside.
						if (PrimitiveOp.IsPointInside(point.ToPointF(), primitive, true))
						{
							grid[y, x] = value;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Проверяет, содержит ли сетка точку
		/// </summary>
		/// <param name="grid"></param>
		/// <param name="x">координата точки по x</param>
		/// <param name="y">координата точки по y</param>
		/// <returns></returns>
		/// <param name="emptyValue">Условный ноль-индикатор значения клетки, ниже этого значения значение атрибута в ячейке не учитывается.</param>
		public static bool Contains(this Grid grid, double x, double y, double emptyValue)
		{
			return Contains(grid, new PointD(x, y), emptyValue);
		}

		/// <summary>
		/// Возвращает значение сетки в точке
		/// </summary>
		/// <param name="grid"></param>
		/// <param name="x">координата точки по x</param>
		/// <param name="y">координата точки по y</param>
		/// <param name="emptyValue">Условный ноль-индикатор значения клетки, ниже этого значения значение атрибута в ячейке не учитывается.</param>
		/// <returns></returns>
		public static double GetValue(this Grid grid, double x, double y, double emptyValue)
		{
			return GetValue(grid, new PointD(x, y), emptyValue);
		}

		/// <summary>
		/// Устанавливает значение в ячейку сетки
		/// </summary>
		/// <param name="grid"></param>
		/// <param name="x">координата точки по x</param>
		/// <param name="y">координата точки по y</param>
		/// <param name="value"></param>
		public static void SetValue(this Grid grid, double x, double y, double value)
		{
			SetValue(grid, new PointD(x, y), value);
		}

		#endregion

		#region Операции с экстентом

		/// <summary>
		/// Возвращает экстент сетки 
		/// </summary>
		/// <param name="grid"></param>
		/// <returns></returns>
		public static ExtentD GetExtent(this Grid grid)
		{
			return new ExtentD(grid.StartPoint.X, grid.StartPoint.Y, grid.EndPoint.X, grid.EndPoint.Y);
		}

		/// <summary>
		/// Возвращает пространственные свойства сетки
		/// </summary>
		/// <param name="grid"></param>
		/// <returns></returns>
		public static SpatialMatrixProperties GetProperties(this Grid grid)
		{
			return new SpatialMatrixProperties(grid.GetExtent(), grid.Size.Width, grid.Size.Height);
		}
		#endregion

		#region Операции с матрицами

		/// <summary>
		/// Выделяет подсетку с минимальным экстэнтом, внутри которой все точки удовлетворяют условию minValue &lt; MatrixValue &lt;= maxValue
		/// </summary>
		/// <param name="grid"></param>
		/// <param name="minValue">Нижняя отсекающая граница. Не включая.</param>
		/// <param name="maxValue">Верхняя отсекающая граница. Включая.</param>
		/// <param name="defaultValue">Значение по умолчанию, для вещественной матрицы</param>
		/// <returns></returns>
		public static Grid SubGrid(this Grid grid, double minValue, double maxValue, double defaultValue)
		{
			Grid result=null;

			// Находим экстент, в котором матрица не равняется нулю
			int zeroMinX = grid.Width - 1;
			int zeroMaxX = 0;
			int zeroMinY = grid.Height - 1;
			int zeroMaxY = 0;

			for (int x = 0; x < grid.Width; x++)
			{
				for (int y = 0; y < grid.Height; y++)
				{
					// Range is (minValue, maxValue]: the lower bound is excluded and the upper
					// included.
					if (grid[y, x] <= maxValue&&grid[y, x] > minValue)
					{
						// Для экстента
						if (x < zeroMinX)
							zeroMinX = x;
						if (x > zeroMaxX)
							zeroMaxX = x;
						if (y < zeroMinY)
							zeroMinY = y;
						if (y > zeroMaxY)
							zeroMaxY = y;
					}
				}
			}

			// Создаем новую матрицу и заполняем ее
			if (zeroMaxX > zeroMinX && zeroMaxY > zeroMinY)
			{
				// Sizes are inclusive of both ends, so +1.
				result = new Grid(new Size(zeroMaxX - zeroMinX + 1, zeroMaxY - zeroMinY + 1));
				result.StepX = grid.StepX;
				result.StepY = grid.StepY;
				result.StartPoint = new PointD(grid.StartPoint.X + zeroMinX * grid.StepX, grid.StartPoint.Y + zeroMinY * grid.StepY);

				for (int x = zeroMinX; x <= zeroMaxX; x++)
				{
					for (int y = zeroMinY; y <= zeroMaxY; y++)
					{
						if (grid[y, x] > minValue && grid[y, x] <= maxValue)
						{
							result[y - zeroMinY, x - zeroMinX] = grid[y, x];
						}
						else
						{
							// Cells inside the bounding box that fall outside the range are filled
							// with defaultValue.
							result[y - zeroMinY, x - zeroMinX] = defaultValue;
						}
					}
				}
			}
			else
			{
				// Матрицу с нулевым экстентом использовать нельзя, создаем обычную.
				result = new Grid(new Size(2, 2));
				result.StepX = grid.StepX;
				result.StepY = grid.StepY;
				result.StartPoint = new PointD(grid.StartPoint.X + zeroMinX * grid.StepX, grid.StartPoint.Y + zeroMinY * grid.StepY);				
			}

			// Вернуть только те матрицы, которые удовлетворяют условию
			return result;
		}

		/// <summary>
		/// Производит выделение границы сетки
		/// </summary>
		/// <param name="grid"></param>
		/// <param name="level">Значение уровня для выделения границы</param>
		/// <returns></returns>
		public static Primitive ToPrimitive(this Grid grid, double level)
		{
			return LevelLineBuilder.BuildLevelLine(grid, level, LevelLineMode.STANDART);
		}

		/// <summary>
		/// Производит выделение границы сетки
		/// для больших цифровых моделей
		/// </summary>
		/// <param name="grid"></param>
		/// <param name="level">Значение уровня для выделения границы</param>
		/// <returns></returns>
		[System.Obsolete]
		public static Primitive ToPrimitiveLarge(this Grid grid, double level)
		{
			Grid gridLarge = grid.Clone();
			for (int x = 0; x < gridLarge.Width; x++)
			{
				for (int y = 0; y < gridLarge.Height; y++)
				{
					// Binarising to 0/1 and contouring at 0.5 traces the boundary of cells
					// strictly above level.
					gridLarge[y, x] = gridLarge[y, x] > level ? 1 : 0;
				}
			}
			return LevelLineBuilder.BuildLevelLine(gridLarge, 0.5, LevelLineMode.STANDART);
		}

		/// <summary>
		/// Производит выделение границы сетки
		/// </summary>
		/// <param name="grid"></param>
		/// <param name="level">Значение уровня для выделения границы</param>
		/// <returns></returns>
		[System.Obsolete]
		public static Primitive ToPrimitiveEQ(this Grid grid, double level)
		{
			Grid gridLarge = grid.Clone();
			for (int x = 0; x < gridLarge.Width; x++)
			{
				for (int y = 0; y < gridLarge.Height; y++)
				{
					// Selects cells equal to level within 1e-6, then traces the boundary of that
					// set.
					gridLarge[y, x] = System.Math.Abs(gridLarge[y, x] - level) < 0.000001 ? 1 : 0;
				}
			}
			return LevelLineBuilder.BuildLevelLine(gridLarge, 0.5, LevelLineMode.STANDART);
		}

		/// <summary>
		/// Производит выделение границы сетки
		/// </summary>
		/// <param name="grid"></param>
		/// <param name="level">Значение уровня для выделения границы</param>
		/// <returns></returns>
		[System.Obsolete]
		public static Primitive ToPrimitiveRaw(this Grid grid, double level)
		{
			return LevelLineBuilder.BuildLevelLine(grid, level, LevelLineMode.STANDART);
		}

		#endregion
	}
}
