using System;
using System.Collections.Generic;
using System.Drawing;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids.Rasterization;
using Cylevo.InterMap.Grids.Rasterization.Procedures;
using Cylevo.InterMap.Grids.Utilities;
using Cylevo.InterMap.Rasterization;

namespace Cylevo.InterMap.Grids
{
	/// <summary>
	/// Реализует операции растровой алгебры. Классы операции могут использоваться для векторных
	/// и растровых данных.
	/// 
	/// При создании новых растровых классов, требуется сверить необходимый функционал, который перечислен
	/// в этом классе.
	/// </summary>
	/// <remarks>
	/// При реализации файла следует помнить, что паблик класс в файле должен называться так же,
	///  как и файл. Cуффикс класса отвечает за объект, который обрабатывает класс. Например, если
	///  это обработка классов, работающих с векторными данными, то класс должен называться GeometryOp,
	///  если же классы обрабатывают классы, работающие с растровыми данными, то класс должен
	///  называться GridOp.
	///  Определение области видимости классов производится с помощью ключевых слов namespace и using,
	///  использующихся в начале файла.
	/// </remarks>
	public static class GridOp
	{
		/// <summary>
		/// Устанавливает во все ячейки расчётного прямоугольника одно и тоже значение
		/// </summary>
		/// <param name="grid">Растровые данные</param>
		/// <param name="value">Значение, которое будет записано</param>
		public static void Set(IGrid grid, double value)
		{
			// Unlike the whole-grid arithmetic below, only the computing rectangle,
			// StartRow..EndRow by StartCol..EndCol, is filled.
			int startCol = grid.StartCol;
			int endCol = grid.EndCol;

			for (int row = grid.StartRow; row < grid.EndRow; row++)
			{
				for (int col = startCol; col < endCol; col++)
				{
					grid[row, col] = value;
				}
			}
		}
	
		/// <summary>
		/// Прибавление числа
		/// </summary>
		/// <param name="grid">Растровые данные</param>
		/// <param name="num">Добавляемое число</param>
		public static void Add(Grid grid, double num)
		{
			// Covers every cell from 0 to Width and Height, regardless of any computing rectangle.
			int width = grid.Width;
			int height = grid.Height;
			
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					grid[y, x] += num;
				}
			}
		}
	
		/// <summary>
		/// Вычитание числа
		/// </summary>
		/// <param name="grid">Растровые данные</param>
		/// <param name="num">Вычитаемое число</param>
		public static void Sub(Grid grid, double num)
		{
			int width = grid.Width;
			int height = grid.Height;
			
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					grid[y, x] -= num;
				}
			}
		}
	
		/// <summary>
		/// Умножение на число
		/// </summary>
		/// <param name="grid">Растровые данные</param>
		/// <param name="num">На какое число умножаем</param>
		public static void Mul(Grid grid, double num)
		{
			int width = grid.Width;
			int height = grid.Height;
			
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					grid[y, x] *= num;
				}
			}
		}
	
		/// <summary>
		/// Деление на число
		/// </summary>
		/// <param name="grid">Растровые данные</param>
		/// <param name="num">Число, на которое делим</param>
		public static void Div(Grid grid, double num)
		{
			int width = grid.Width;
			int height = grid.Height;
			// Multiplies by the reciprocal instead of dividing each cell. num = 0 gives k =
			// ±Infinity, so nonzero cells become infinite and zero cells become NaN.
			double k = 1 / num;
			
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					grid[y, x] *= k;
				}
			}
		}
	
		/// <summary>
		/// Умножение на число всех ячеек расчётного прямоугольника
		/// </summary>
		/// <param name="grid">Растровые данные</param>
		/// <param name="num">На какое число умножаем</param>
		public static void Mul(IGrid grid, double num)
		{
			int startCol = grid.StartCol;
			int endCol = grid.EndCol;

			for (int row = grid.StartRow; row < grid.EndRow; row++)
			{
				for (int col = startCol; col < endCol; col++)
				{
					grid[row, col] *= num;
				}
			}
		}

		/// <summary>
		/// Минимальное и максимальное значения расчётного прямоугольника (значения NaN пропускаются)
		/// </summary>
		/// <param name="grid">Растровые данные</param>
		/// <param name="min">Минимальное значение (NaN, если значений нет)</param>
		/// <param name="max">Максимальное значение (NaN, если значений нет)</param>
		public static void MinMax(IGrid grid, out double min, out double max)
		{
			min = double.NaN;
			max = double.NaN;
			int startCol = grid.StartCol;
			int endCol = grid.EndCol;

			for (int row = grid.StartRow; row < grid.EndRow; row++)
			{
				for (int col = startCol; col < endCol; col++)
				{
					double value = grid[row, col];
					if (double.IsNaN(value))
						continue;
					if (!(value >= min))
						min = value;
					if (!(value <= max))
						max = value;
				}
			}
		}

		/// <summary>
		/// Интервал строк сетки, центры ячеек которых попадают в экстент (в пределах сетки)
		/// </summary>
		/// <param name="grid">Сетка</param>
		/// <param name="extent">Экстент</param>
		public static IntervalI GetRowsInterval(IGrid grid, ExtentD extent)
		{
			double x = grid.StartPoint.X;
			int start = Math.Max(grid.GetRowIndex(new PointD(x, extent.YMin + grid.StepY * 0.5)), grid.StartRow);
			int end = Math.Min(grid.GetRowIndex(new PointD(x, extent.YMax + grid.StepY * 0.5)), grid.EndRow);
			return end > start ? new IntervalI(start, end) : IntervalI.Empty;
		}

		/// <summary>
		/// Интервал столбцов сетки, центры ячеек которых попадают в экстент (в пределах сетки)
		/// </summary>
		/// <param name="grid">Сетка</param>
		/// <param name="extent">Экстент</param>
		public static IntervalI GetColumnsInterval(IGrid grid, ExtentD extent)
		{
			double y = grid.StartPoint.Y;
			int start = Math.Max(grid.GetColIndex(new PointD(extent.XMin + grid.StepX * 0.5, y)), grid.StartCol);
			int end = Math.Min(grid.GetColIndex(new PointD(extent.XMax + grid.StepX * 0.5, y)), grid.EndCol);
			return end > start ? new IntervalI(start, end) : IntervalI.Empty;
		}

		/// <summary>
		/// Копирование целиком одной сетки в другую
		/// </summary>
		/// <param name="dest">Сетка назначения</param>
		/// <param name="src">Сетка источник</param>
		public static void Copy(Grid dest, Grid src)
		{
			int width = dest.Width;
			int height = dest.Height;
			
			// Both grids must have the same width and height, because cells are paired by index.
			if (width != src.Width || height != src.Height)
				throw new Exception(string.Format("Размеры сеток dest и src не совпадают."));
			
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					dest[y, x] = src[y, x];
				}
			}
		}
	
		/// <summary>
		/// Поэлементное прибавление сетки-аргумента
		/// </summary>
		/// <param name="dest">Растровые данные</param>
		/// <param name="src">Прибавляемая сетка</param>
		public static void Add(Grid dest, Grid src)
		{
			int width = dest.Width;
			int height = dest.Height;
			
			if (width != src.Width || height != src.Height)
				throw new Exception(string.Format("Размеры сеток dest и src не совпадают."));
			
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					dest[y, x] += src[y, x];
				}
			}
		}
	
		/// <summary>
		/// Поэлементное вычитание сетки-аргумента
		/// </summary>
		/// <param name="dest">Растровые данные</param>
		/// <param name="src">Вычитаемая сетка</param>
		public static void Sub(Grid dest, Grid src)
		{
			int width = dest.Width;
			int height = dest.Height;
			
			if (width != src.Width || height != src.Height)
				throw new ArgumentException("Размеры сеток dest и src не совпадают.");

			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					dest[y, x] -= src[y, x];
				}
			}
		}
	
		/// <summary>
		/// Поэлементное умножение на сетку-аргумент
		/// </summary>
		/// <param name="dest">Растровые данные</param>
		/// <param name="src">Умножаемая сетка</param>
		public static void Mul(Grid dest, Grid src)
		{
			int width = dest.Width;
			int height = dest.Height;
			
			if (width != src.Width || height != src.Height)
				throw new ArgumentException("Размеры сеток dest и src не совпадают.");

			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					dest[y, x] *= src[y, x];
				}
			}
		}
	
		/// <summary>
		/// Поэлементное деление на сетку-аргумент
		/// </summary>
		/// <param name="dest">Растровые данные</param>
		/// <param name="src">Делитель</param>
		public static void Div(Grid dest, Grid src)
		{
			int width = dest.Width;
			int height = dest.Height;
			
			if (width != src.Width || height != src.Height)
				throw new ArgumentException("Размеры сеток dest и src не совпадают.");
			
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					// Cell-by-cell IEEE division: a zero divisor cell gives ±Infinity, or NaN when
					// the dividend is also zero.
					dest[y, x] /= src[y, x];
				}
			}
		}

		/// <summary>
		/// Минимальное значение массива
		/// </summary>
		/// <param name="grid">Растровый объект</param>
		/// <returns>Минимальное число сетки</returns>
		public static double Min(Grid grid)
		{
			int width = grid.Width;
			int height = grid.Height;
			
			// Starts from cell [0, 0]. A NaN cell never wins a < comparison, so NaN elsewhere is
			// ignored, but NaN at [0, 0] is returned as the result.
			double num = grid[0, 0];
			
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					if (grid[y, x] < num) num = grid[y, x];
				}
			}
			return num;
		}
	
		/// <summary>
		/// Максимальное значение массива
		/// </summary>
		/// <param name="grid">Растровый объект</param>
		/// <returns>Максимальное число массива</returns>
		public static double Max(Grid grid)
		{
			int width = grid.Width;
			int height = grid.Height;
			
			// Starts from cell [0, 0]. A NaN cell never wins a > comparison, so NaN elsewhere is
			// ignored, but NaN at [0, 0] is returned as the result.
			double num = grid[0, 0];
			
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					if (grid[y, x] > num) num = grid[y, x];
				}
			}
			return num;
		}
	
		/// <summary>
		/// Сглаживающий фильтр (теоретически, может работать очень долго)
		/// </summary>
		/// <param name="grid">Растровые данные</param>
		/// <param name="xRadius">Эффективный горизонтальный радиус фильтра</param>
		/// <param name="yRadius">Вертикальный радиус фильтра</param>
		public static void Smooth(Grid grid, double xRadius, double yRadius)
		{
			// A Grid is passed through the IGridF overload, so only its computing rectangle is
			// smoothed.
			Smooth((IGridF)grid, xRadius, yRadius);
		}

		/// <summary>
		/// Сглаживающий фильтр (теоретически, может работать очень долго)
		/// </summary>
		/// <param name="grid">Растровые данные</param>
		/// <param name="radius">Эффективный радиус фильтра по обеим осям</param>
		public static void Smooth(IGridF grid, double radius)
		{
			GridOp.Smooth(grid, radius, radius);
		}	

		/// <summary>
		/// Сглаживающий фильтр (теоретически, может работать очень долго)
		/// </summary>
		/// <param name="grid">Растровые данные</param>
		/// <param name="xRadius">Эффективный горизонтальный радиус фильтра</param>
		/// <param name="yRadius">Вертикальный радиус фильтра</param>
		public static void Smooth(IGridF grid, double xRadius, double yRadius)
		{
			// Only the computing rectangle from StartRow/EndRow and StartCol/EndCol is filtered;
			// cells outside it are neither read nor written.
			int height = grid.EndRow - grid.StartRow;
			int width = grid.EndCol - grid.StartCol;
			
			// Компоненты фильтра - могут быть нормированными - зависит от функции, которую используем в качестве фильтра

			float[] wFilter = null;
			
			// Горизонтальная составляющая фильтра 
			if (2.0 * xRadius > 1.0)
			{
				float[] line = new float[width];
				float[] lineNew = new float[width];
				
				// Kernel half-width in cells. For xRadius = 1.5, diamhorz = 3 and the kernel has 7
				// taps.
				int diamhorz = (int)Math.Ceiling(2.0 * xRadius);
				
				wFilter = new float[diamhorz + 1 + diamhorz];
				for (int i = -diamhorz; i <= diamhorz; i++)
				{
					// Raised-cosine weights 0.5 + 0.5·cos(π·i / (2·radius)). For xRadius = 1.5
					// this gives 1 at i = 0, 0.75 at ±1, 0.25 at ±2 and 0 at ±3.
					wFilter[diamhorz + i] = (float)(0.5 + 0.5 * Math.Cos(Math.PI * i / (2.0 * xRadius)));
				}

				// 2. Нормируем фильтр
				double sum1 = 0;
				// Normalising makes the taps sum to 1, so a constant row passes unchanged. In the
				// 1.5 example the sum is 3, giving 1/3, 0.25, 1/12 and 0.
				for (int i = -diamhorz; i <= diamhorz; i++)
				{
					sum1 += wFilter[diamhorz + i];
				}
				for (int i = -diamhorz; i <= diamhorz; i++)
				{
					wFilter[diamhorz + i] /= (float)sum1;
				}
				
				// Each row is copied into line first, so every output cell is computed from the
				// unfiltered values. lineNew is written back only after the whole row is done.
				for (int y = grid.StartRow; y < grid.EndRow; y++)
				{
					int startCol = grid.StartCol;
					
					for (int n = 0; n < width; n++)
					{
						line[n] = grid[y, startCol + n];
					}

					// Left edge: j starts at -i so that line[i + j] never goes below index 0. The
					// missing taps are left out and the result is divided by the sum of the taps
					// actually used (sum3). Without this the edge cells would darken.
					for (int i = 0; i < diamhorz && i < width; i++)
					{
						// Пересчитываем фильтр и применяем с новыми весами
						double sum2 = 0;
						double sum3 = 0;
						// The i + j < width bound also keeps short rows, narrower than the kernel,
						// inside the array.
						for (int j = -i; j <= diamhorz && i + j < width; j++)
						{
							sum2 += line[i + j] * wFilter[diamhorz + j];
							sum3 += wFilter[diamhorz + j];
						}

						lineNew[i] = (float)(sum2 / sum3);
					}

					// Весь диапазон целиком (обычная фильтрация по всей X-ной оси)
					for (int x = diamhorz; x < width - diamhorz; x++)
					{
						double sum = 0;
						for (int i = -diamhorz; i <= diamhorz; i++)
						{
							sum += line[x + i] * wFilter[diamhorz + i];
						}
						lineNew[x] = (float)sum;
					}

					// When width <= diamhorz, the left-edge loop has already covered every cell of
					// the row, so the right-edge pass is skipped.
					if (width > diamhorz)
					{
						// Right edge mirrors the left one: taps past the end of the row are
						// dropped and the rest are renormalised.
						for (int i = width - diamhorz; i < width; i++)
						{
							// Пересчитываем фильтр и применяем с новыми весами
							double sum2 = 0;
							double sum3 = 0;
							for (int j = Math.Max(-diamhorz, -i); i + j < width; j++)
							{
								sum2 += line[i + j] * wFilter[diamhorz + j];
								sum3 += wFilter[diamhorz + j];
							}

							lineNew[i] = (float)(sum2 / sum3);
						}
					}
				
					// Запись результата вычислений обратно в сетку
					for (int n = 0; n < width; n++)
					{
						grid[y, startCol + n] = lineNew[n];
					}
				}
			}

			// Теперь, если требуется - производим вычисления по оси Y
			
			if (2.0 * yRadius > 1.0)
			{
				float[] line = new float[height];
				float[] lineNew = new float[height];
				
				int diamvert = (int)Math.Ceiling(2.0 * yRadius);
				
				// When yRadius == xRadius, the horizontal condition was also true, so wFilter
				// already holds the same normalised kernel and is reused. Any change to that
				// condition must keep wFilter built for this case.
				if (yRadius != xRadius)
				{
					wFilter = new float[diamvert + 1 + diamvert];
					for (int i = -diamvert; i <= diamvert; i++)
					{
						wFilter[diamvert + i] = (float)(0.5 + 0.5 * Math.Cos(Math.PI * i / (2.0 * yRadius)));
					}

					// 2. Нормируем фильтр
					double sum1 = 0;
					for (int i = -diamvert; i <= diamvert; i++)
					{
						sum1 += wFilter[diamvert + i];
					}
					for (int i = -diamvert; i <= diamvert; i++)
					{
						wFilter[diamvert + i] /= (float)sum1;
					}
				}
				
				for (int x = grid.StartCol; x < grid.EndCol; x++)
				{
					int startRow = grid.StartRow;
					
					for (int n = 0; n < height; n++)
					{
						line[n] = grid[startRow + n, x];
					}

					// Same edge renormalisation as the horizontal pass, applied to columns.
					for (int i = 0; i < diamvert && i < height; i++)
					{
						// Пересчитываем фильтр и применяем с новыми весами
						double sum2 = 0;
						double sum3 = 0;
						for (int j = -i; j <= diamvert && i + j < height; j++)
						{
							sum2 += line[i + j] * wFilter[diamvert + j];
							sum3 += wFilter[diamvert + j];
						}

						lineNew[i] = (float)(sum2 / sum3);
					}

					// Весь диапазон целиком (обычная фильтрация по всей Y-ной оси)
					for (int y = diamvert; y < height - diamvert; y++)
					{
						double sum = 0;
						for (int i = -diamvert; i <= diamvert; i++)
						{
							sum += line[y + i] * wFilter[diamvert + i];
						}
						lineNew[y] = (float)sum;
					}
					
					if (height > diamvert)
					{
						for (int i = height - diamvert; i < height; i++)
						{
							// Пересчитываем фильтр и применяем с новыми весами
							double sum2 = 0;
							double sum3 = 0;
							for (int j = Math.Max(-diamvert, -i); i + j < height; j++)
							{
								sum2 += line[i + j] * wFilter[diamvert + j];
								sum3 += wFilter[diamvert + j];
							}

							lineNew[i] = (float)(sum2 / sum3);
						}
					}
				
					// Запись результата вычислений обратно в сетку
					for (int n = 0; n < height; n++)
					{
						grid[startRow + n, x] = lineNew[n];
					}
				}
			}
		}

		/// <summary>
		/// Изменяет размер грида, применяя выбранный метод интерполяции
		/// </summary>
		/// <param name="grid">Растровые данные</param>
		/// <param name="newSize">Новый размер</param>
		/// <param name="resampleMethod">Метод интерполяции</param>
		public static void Resample(Grid grid, Size newSize, GridResampleMethod resampleMethod)
		{
			// Both the source and the new size must be at least 2×2. Bilinear and bicubic sampling
			// read a 2-cell neighbourhood, and x0-- / y0-- in the helpers must not go negative.
			if (grid.Width < 2 || grid.Height < 2)
			{
				throw new ArgumentException();
			}

			if (newSize.Width < 2 || newSize.Height < 2)
			{
				throw new ArgumentException();
			}

			int srcHeight = grid.Height;
			int srcWidth = grid.Width;
			int destHeight = newSize.Height;
			int destWidth = newSize.Width;

			// Source cells per destination cell. Shrinking 100 to 50 columns gives scaleX = 2.
			double scaleX = (double) srcWidth/destWidth;
			double scaleY = (double) srcHeight/destHeight;
			var data = new double[newSize.Height, newSize.Width];

			if (resampleMethod == GridResampleMethod.NearestNeighbour)
			{
				double[,] source = (grid.Data);
				for (int y = 0; y < destHeight; y++)
				{
					for (int x = 0; x < destWidth; x++)
					{
						// Rounds to the nearest source index; the +0.5 can overshoot the last row
						// or column, hence the clamps below.
						int yy = (int)(y * scaleY + 0.5);
						int xx = (int)(x * scaleX + 0.5);
						if (yy >= srcHeight)
						{
							yy = srcHeight - 1;
						}
						if (xx >= srcWidth)
						{
							xx = srcWidth - 1;
						}
						data[y, x] = source[yy, xx];
					}
				}
			}
			else if (resampleMethod == GridResampleMethod.Bilinear)
			{
				// Before interpolating, the grid is smoothed in place with a radius of half the
				// scale, so that shrinking does not alias. The caller's grid data is changed by
				// this step before being replaced. Enlarging gives a radius below 0.5, so no
				// smoothing happens.
				Smooth(grid, scaleX * 0.5, scaleY * 0.5);
				ProcessBilinearResampling(data, grid.Data, scaleX, scaleY);
			}
			else if (resampleMethod == GridResampleMethod.Bicubic)
			{
				Smooth(grid, scaleX * 0.5, scaleY * 0.5);
				ProcessBicubicResampling(data, grid.Data, scaleX, scaleY);
			}
			else
			{
				// Any resampling method other than the three handled above is rejected.
				throw new Exception();
			}

			// The cell step grows by the same ratio as the cell count shrinks, keeping the
			// physical extent the same. For example, 100 columns resampled to 50 with StepX 10
			// give StepX 20.
			grid.Data = data;
			grid.StepX = grid.StepX*srcWidth/destWidth;
			grid.StepY = grid.StepY*srcHeight/destHeight;
		}

		/// <summary>
		/// Возвращает максимально возможную вырезку из грида, с ббоих краёв которой находятся,
		/// обрамляющие её, значения, не превышающие threshold
		/// Другими словами: обрезает грид слева-направо и снизу-вверх до тех пор, пока значения
		/// по краям грида не станут больше, чем threshold.
		/// </summary>
		/// <param name="grid">Растровые данные</param>
		/// <param name="threshold">Максимально допустимое значение по краям обрезки</param>
		/// <returns></returns>
		public static Grid Truncate(Grid grid, double threshold)
		{
			int startRow = grid.Height - 1;
			int endRow = 0;
			int startCol = grid.Width - 1;
			int endCol = 0;

			for (int x = 0; x < grid.Width; x++)
			{
				for (int y = 0; y < grid.Height; y++)
				{
					if (grid[y, x] > threshold)
					{
						if (y < startRow)
						{
							startRow = y;
						}
						if (y > endRow)
						{
							endRow = y;
						}
						if (x < startCol)
						{
							startCol = x;
						}
						if (x > endCol)
						{
							endCol = x;
						}
					}
				}
			}

			Grid ret = GetRectangle(grid, startRow, startCol, endRow - startRow + 1, endCol - startCol + 1);
			ret.SetModified();
			return ret;
		}

		public static Primitive[] GetLevelLines(Grid grid, double[] levels, double tolerance)
		{
			// Builds contour lines at each of the given levels in LevelLineMode.Greater, with the
			// given tolerance.
			return LevelLineBuilder.BuildLevelLines(grid, levels,
				LevelLineMode.Greater, tolerance);
		}

		/// <summary>
		/// Установка ячеек сетки в значение <paramref name="value"/>, попавших в примитив <paramref name="mask"/>.
		/// </summary>
		/// <param name="grid">Обрабатываемая сетка</param>
		/// <param name="value">Устанавливаемое значение</param>
		/// <param name="mask">Маска</param>
		/// <param name="rasterizationMode">Режим растеризации</param>
		public static void Set(IGrid grid, double value,  Primitive mask,
			RasterizationFlags rasterizationMode = RasterizationFlags.Fractional)
		{
			GridSetProcedure procedure = new GridSetProcedure(value);
			// The rasterizer is opened, fed the mask and then ended in that order. The procedure
			// visits the covered cells while ProcessPrimitive runs.
			IPrimitiveRasterizer rasterizer = PrimitiveRasterizer.Begin(grid, rasterizationMode);
			rasterizer.ProcessPrimitive(mask, procedure);
			rasterizer.End();
		}

		/// <summary>
		/// Прибавление <paramref name="value"/> к ячейкам сетки, попавших в примитив <paramref name="mask"/>.
		/// </summary>
		/// <param name="grid">Обрабатываемая сетка</param>
		/// <param name="value">Добавляемое значение</param>
		/// <param name="mask">Маска</param>
		/// <param name="rasterizationMode">Режим растеризации</param>
		public static void Add(IGrid grid, double value, Primitive mask,
			RasterizationFlags rasterizationMode = RasterizationFlags.Fractional)
		{
			GridAddProcedure procedure = new GridAddProcedure(value);
			IPrimitiveRasterizer rasterizer = PrimitiveRasterizer.Begin(grid, rasterizationMode);
			rasterizer.ProcessPrimitive(mask, procedure);
			rasterizer.End();
		}

		/// <summary>
		/// Умножение ячеек сетки, попавших в примитив <paramref name="mask"/> на <paramref name="value"/>.
		/// </summary>
		/// <param name="grid">Обрабатываемая сетка</param>
		/// <param name="value">Множитель</param>
		/// <param name="mask">Маска</param>
		/// <param name="rasterizationMode">Режим растеризации</param>
		public static void Mul(IGrid grid, double value, Primitive mask,
			RasterizationFlags rasterizationMode = RasterizationFlags.Fractional)
		{
			GridMultiplyProcedure procedure = new GridMultiplyProcedure(value);
			IPrimitiveRasterizer rasterizer = PrimitiveRasterizer.Begin(grid, rasterizationMode);
			rasterizer.ProcessPrimitive(mask, procedure);
			rasterizer.End();
		}

		/// <summary>
		/// Вычисляет сумму всех ячеек сетки, попавших в примитив <paramref name="mask"/>.
		/// </summary>
		/// <param name="grid">Вычисляемая сетка</param>
		/// <param name="mask">Маска</param>
		/// <param name="rasterizationMode">Режим растеризации</param>
		/// <returns>Сумма ячеек</returns>
		public static double Sum(IGrid grid, Primitive mask,
			RasterizationFlags rasterizationMode = RasterizationFlags.Fractional)
		{
			var procedure = new CalcGridSumProcedure(null);
			IPrimitiveRasterizer rasterizer = PrimitiveRasterizer.Begin(grid, rasterizationMode);
			rasterizer.ProcessPrimitive(mask, procedure);
			rasterizer.End();
			// The sum is read only after End, once the rasterizer has finished visiting cells.
			return procedure.Sum;
		}
		
		/// <summary>
		/// Вычисляет среднее арифметическое всех ячеек сетки, попавших в примитив <paramref name="mask"/>.
		/// </summary>
		/// <param name="grid">Вычисляемая сетка</param>
		/// <param name="mask">Маска</param>
		/// <param name="rasterizationMode">Режим растеризации</param>
		/// <returns>Среднее арифметическое ячеек</returns>
		public static double Avg(IGrid grid, Primitive mask,
			RasterizationFlags rasterizationMode = RasterizationFlags.Fractional)
		{
			var procedure = new CalcGridAvgProcedure(null);
			IPrimitiveRasterizer rasterizer = PrimitiveRasterizer.Begin(grid, rasterizationMode);
			rasterizer.ProcessPrimitive(mask, procedure);
			rasterizer.End();
			return procedure.Avg;
		}

		/// <summary>
		/// Находит минимальное значение ячеек сетки, попавших в примитив <paramref name="mask"/>.
		/// </summary>
		/// <param name="grid">Вычисляемая сетка</param>
		/// <param name="mask">Маска</param>
		/// <param name="rasterizationMode">Режим растеризации</param>
		/// <returns>Минимальное значение ячеек</returns>
		public static double Min(IGrid grid, Primitive mask,
			RasterizationFlags rasterizationMode = RasterizationFlags.Morphological8)
		{
			// Fractional mode gives cells partial weights. These suit a sum or an average but not
			// an extreme, so only binary modes are accepted.
			if (rasterizationMode == RasterizationFlags.Fractional)
			{
				throw new ArgumentException("В методе Min() допускаются только бинарные режимы растеризации. Для получения минимума интерполированных значений можно воспользоваться методом MinInterpolated().", "rasterizationMode");
			}
			var procedure = new CalcGridMinProcedure(null);
			IPrimitiveRasterizer rasterizer = PrimitiveRasterizer.Begin(grid, rasterizationMode);
			rasterizer.ProcessPrimitive(mask, procedure);
			rasterizer.End();
			return procedure.Min;
		}

		/// <summary>
		/// Находит максимальное значение ячеек сетки, попавших в примитив <paramref name="mask"/>.
		/// </summary>
		/// <param name="grid">Вычисляемая сетка</param>
		/// <param name="mask">Маска</param>
		/// <param name="rasterizationMode">Режим растеризации</param>
		/// <returns>Максимальное значение ячеек</returns>
		public static double Max(IGrid grid, Primitive mask,
			RasterizationFlags rasterizationMode = RasterizationFlags.Morphological8)
		{
			// Fractional mode gives cells partial weights. These suit a sum or an average but not
			// an extreme, so only binary modes are accepted.
			if (rasterizationMode == RasterizationFlags.Fractional)
			{
				throw new ArgumentException("В методе Max() допускаются только бинарные режимы растеризации. Для получения максимума интерполированных значений можно воспользоваться методом MaxInterpolated().", "rasterizationMode");
			}
			var procedure = new CalcGridMaxProcedure(null);
			IPrimitiveRasterizer rasterizer = PrimitiveRasterizer.Begin(grid, rasterizationMode);
			rasterizer.ProcessPrimitive(mask, procedure);
			rasterizer.End();
			return procedure.Max;
		}

		/// <summary>
		/// Находит минимальное значение сетки, попавших в примитив <paramref name="mask"/>,
		/// используя билинейную интерполяцию по x и y.
		/// </summary>
		/// <param name="grid">Вычисляемая сетка</param>
		/// <param name="mask">Маска</param>
		/// <param name="step">Доля шага сетки, выдерживаемая при сэмплировании границ</param>
		/// <returns>Минимальное значение сетки</returns>
		public static double MinInterpolated(IGrid grid, Primitive mask, double step = 0.25)
		{
			if (step <= 0 || step > 1)
			{
				// step is a fraction of StepX, in (0, 1]. Zero or negative would make the boundary
				// walk never advance; the default 0.25 samples four points per cell.
				throw new ArgumentOutOfRangeException("step", "Параметр step должен быть в пределах от 0 до 1");
			}
			ExtentD gridExtent = grid.Extent;
			// Starts at +Infinity, so a mask with no sampled points inside the grid, and no
			// polygon interior, returns +Infinity.
			double min = double.PositiveInfinity;
			// Only boundary points are sampled by interpolation. Points outside the grid extent
			// are skipped because GetBilinear has no cells to read there.
			foreach (PointD point in PrimitiveOp.GetPoints(mask, grid.StepX * step))
			{
				if (gridExtent.Contains(point))
				{
					var value = grid.GetBilinear(point);
					if (value < min)
					{
						min = value;
					}
				}
			}
			
			// Если полигон, тогда к минимуму полученных значений сравниваем
			// интерполированный минимум внутри полигона
			if (mask.GeometryType == GeometryType.Polygon)
			{
				var gridMin = Min(grid, mask, RasterizationFlags.Threshold75);
				if (gridMin < min)
				{
					min = gridMin;
				}
			}

			return min;
		}

		/// <summary>
		/// Находит максимальное значение сетки, попавших в примитив <paramref name="mask"/>,
		/// используя билинейную интерполяцию по x и y.
		/// </summary>
		/// <param name="grid">Вычисляемая сетка</param>
		/// <param name="mask">Маска</param>
		/// <param name="step">Доля шага сетки, выдерживаемая при сэмплировании границ</param>
		/// <returns>Максимальное значение сетки</returns>
		public static double MaxInterpolated(IGrid grid, Primitive mask, double step = 0.25)
		{
			if (step <= 0 || step > 1)
			{
				throw new ArgumentOutOfRangeException("step", "Параметр step должен быть в пределах от 0 до 1");
			}
			ExtentD gridExtent = grid.Extent;
			// Starts at -Infinity, so a mask with no sampled points inside the grid, and no
			// polygon interior, returns -Infinity.
			double max = double.NegativeInfinity;
			foreach (PointD point in PrimitiveOp.GetPoints(mask, grid.StepX * step))
			{
				if (gridExtent.Contains(point))
				{
					var value = grid.GetBilinear(point);
					if (value > max)
					{
						max = value;
					}
				}
			}
			// Если полигон, тогда к максимуму полученных значений сравниваем
			// интерполированный максимум внутри полигона
			if (mask.GeometryType == GeometryType.Polygon)
			{
				var gridMax = Max(grid, mask, RasterizationFlags.Threshold75);
				if (gridMax > max)
				{
					max = gridMax;
				}
			}
			return max;
		}

		/// <summary>
		/// Установка ячеек сетки в значение <paramref name="value"/>, попавших в экстент <paramref name="extent"/>.
		/// </summary>
		/// <param name="grid">Обрабатываемая сетка</param>
		/// <param name="value">Устанавливаемое значение</param>
		/// <param name="extent">Экстент</param>
		/// <param name="rasterizationMode">Режим растеризации</param>
		public static void Set(IGrid grid, double value,  ExtentD extent,
			RasterizationFlags rasterizationMode = RasterizationFlags.Fractional)
		{
			GridSetProcedure procedure = new GridSetProcedure(value);
			IPrimitiveRasterizer rasterizer = PrimitiveRasterizer.Begin(grid, rasterizationMode);
			rasterizer.ProcessRectangle(extent, procedure);
			rasterizer.End();
		}

		/// <summary>
		/// Прибавление <paramref name="value"/> к ячейкам сетки, попавших в экстент <paramref name="extent"/>.
		/// </summary>
		/// <param name="grid">Обрабатываемая сетка</param>
		/// <param name="value">Добавляемое значение</param>
		/// <param name="extent">Экстент</param>
		/// <param name="rasterizationMode">Режим растеризации</param>
		public static void Add(IGrid grid, double value, ExtentD extent,
			RasterizationFlags rasterizationMode = RasterizationFlags.Fractional)
		{
			GridAddProcedure procedure = new GridAddProcedure(value);
			IPrimitiveRasterizer rasterizer = PrimitiveRasterizer.Begin(grid, rasterizationMode);
			rasterizer.ProcessRectangle(extent, procedure);
			rasterizer.End();
		}

		/// <summary>
		/// Умножение ячеек сетки, попавших в экстент <paramref name="extent"/> на <paramref name="value"/>.
		/// </summary>
		/// <param name="grid">Обрабатываемая сетка</param>
		/// <param name="value">Множитель</param>
		/// <param name="extent">Экстент</param>
		/// <param name="rasterizationMode">Режим растеризации</param>
		public static void Mul(IGrid grid, double value, ExtentD extent,
			RasterizationFlags rasterizationMode = RasterizationFlags.Fractional)
		{
			GridMultiplyProcedure procedure = new GridMultiplyProcedure(value);
			IPrimitiveRasterizer rasterizer = PrimitiveRasterizer.Begin(grid, rasterizationMode);
			rasterizer.ProcessRectangle(extent, procedure);
			rasterizer.End();
		}

		/// <summary>
		/// Вычисляет сумму всех ячеек сетки, попавших в экстент <paramref name="extent"/>.
		/// </summary>
		/// <param name="grid">Вычисляемая сетка</param>
		/// <param name="extent">Экстент</param>
		/// <param name="rasterizationMode">Режим растеризации</param>
		/// <returns>Сумма ячеек</returns>
		public static double Sum(IGrid grid, ExtentD extent,
			RasterizationFlags rasterizationMode = RasterizationFlags.Fractional)
		{
			var procedure = new CalcGridSumProcedure(null);
			IPrimitiveRasterizer rasterizer = PrimitiveRasterizer.Begin(grid, rasterizationMode);
			rasterizer.ProcessRectangle(extent, procedure);
			rasterizer.End();
			return procedure.Sum;
		}
		
		/// <summary>
		/// Вычисляет среднее арифметическое всех ячеек сетки, попавших в экстент <paramref name="extent"/>.
		/// </summary>
		/// <param name="grid">Вычисляемая сетка</param>
		/// <param name="extent">Экстент</param>
		/// <param name="rasterizationMode">Режим растеризации</param>
		/// <returns>Среднее арифметическое ячеек</returns>
		public static double Avg(IGrid grid, ExtentD extent,
			RasterizationFlags rasterizationMode = RasterizationFlags.Fractional)
		{
			var procedure = new CalcGridAvgProcedure(null);
			IPrimitiveRasterizer rasterizer = PrimitiveRasterizer.Begin(grid, rasterizationMode);
			rasterizer.ProcessRectangle(extent, procedure);
			rasterizer.End();
			return procedure.Avg;
		}

		/// <summary>
		/// Находит минимальное значение ячеек сетки, попавших в экстент <paramref name="extent"/>.
		/// </summary>
		/// <param name="grid">Вычисляемая сетка</param>
		/// <param name="extent">Экстент</param>
		/// <param name="rasterizationMode">Режим растеризации</param>
		/// <returns>Минимальное значение ячеек</returns>
		public static double Min(IGrid grid, ExtentD extent,
			RasterizationFlags rasterizationMode = RasterizationFlags.Morphological8)
		{
			// Fractional mode gives cells partial weights. These suit a sum or an average but not
			// an extreme, so only binary modes are accepted.
			if (rasterizationMode == RasterizationFlags.Fractional)
			{
				throw new ArgumentException("В методе Min() допускаются только бинарные режимы растеризации. Для получения минимума интерполированных значений можно воспользоваться методом MinInterpolated().", "rasterizationMode");
			}
			var procedure = new CalcGridMinProcedure(null);
			IPrimitiveRasterizer rasterizer = PrimitiveRasterizer.Begin(grid, rasterizationMode);
			rasterizer.ProcessRectangle(extent, procedure);
			rasterizer.End();
			return procedure.Min;
		}

		/// <summary>
		/// Находит максимальное значение ячеек сетки, попавших в экстент <paramref name="extent"/>.
		/// </summary>
		/// <param name="grid">Вычисляемая сетка</param>
		/// <param name="extent">Экстент</param>
		/// <param name="rasterizationMode">Режим растеризации</param>
		/// <returns>Максимальное значение ячеек</returns>
		public static double Max(IGrid grid, ExtentD extent,
			RasterizationFlags rasterizationMode = RasterizationFlags.Morphological8)
		{
			// Fractional mode gives cells partial weights. These suit a sum or an average but not
			// an extreme, so only binary modes are accepted.
			if (rasterizationMode == RasterizationFlags.Fractional)
			{
				throw new ArgumentException("В методе Max() допускаются только бинарные режимы растеризации. Для получения максимума интерполированных значений можно воспользоваться методом MaxInterpolated().", "rasterizationMode");
			}
			var procedure = new CalcGridMaxProcedure(null);
			IPrimitiveRasterizer rasterizer = PrimitiveRasterizer.Begin(grid, rasterizationMode);
			rasterizer.ProcessRectangle(extent, procedure);
			rasterizer.End();
			return procedure.Max;
		}

		/// <summary>
		/// Находит минимальное значение сетки, попавших в экстент <paramref name="extent"/>,
		/// используя билинейную интерполяцию по x и y.
		/// </summary>
		/// <param name="grid">Вычисляемая сетка</param>
		/// <param name="extent">Экстент</param>
		/// <param name="step">Доля шага сетки, выдерживаемая при сэмплировании границ</param>
		/// <returns>Минимальное значение сетки</returns>
		public static double MinInterpolated(IGrid grid, ExtentD extent, double step = 0.25)
		{
			// Clipping to the grid extent first means every boundary point lies inside the grid.
			// An extent that does not overlap the grid returns NaN, unlike the primitive overload.
			extent = ExtentD.Intersection(extent, grid.Extent);
			if (extent.IsEmpty)
			{
				return double.NaN;
			}
			
			double min = double.PositiveInfinity;
			foreach (PointD point in _GetPointsOrRectangle(extent, grid.StepX * step))
			{
				var value = grid.GetBilinear(point);
				if (value < min)
				{
					min = value;
				}
			}
			
			// К минимуму значений на границе сравниваем минимум внутри экстента
			
				var gridMin = Min(grid, extent, RasterizationFlags.Threshold75);
				if (gridMin < min)
				{
					min = gridMin;
				}
			

			return min;
		}

		/// <summary>
		/// Находит максимальное значение сетки, попавших в экстент <paramref name="extent"/>,
		/// используя билинейную интерполяцию по x и y.
		/// </summary>
		/// <param name="grid">Вычисляемая сетка</param>
		/// <param name="extent">Экстент</param>
		/// <param name="step">Доля шага сетки, выдерживаемая при сэмплировании границ</param>
		/// <returns>Максимальное значение сетки</returns>
		public static double MaxInterpolated(IGrid grid, ExtentD extent, double step = 0.25)
		{
			extent = ExtentD.Intersection(extent, grid.Extent);
			if (extent.IsEmpty)
			{
				return double.NaN;
			}
			
			double max = double.NegativeInfinity;
			foreach (PointD point in _GetPointsOrRectangle(extent, grid.StepX * step))
			{
				var value = grid.GetBilinear(point);
				if (value > max)
				{
					max = value;
				}
			}
			// К максимуму значений на границе сравниваем максимум внутри экстента
			var gridMax = Max(grid, extent, RasterizationFlags.Threshold75);
				if (gridMax > max)
				{
					max = gridMax;
				}
			return max;
		}
		
		private static IEnumerable<PointD> _GetPointsOrRectangle(
			ExtentD extent, double step)
		{
			// Walks the rectangle's perimeter counter-clockwise, starting at (XMin, YMin), with
			// constant spacing step. The leftover of pos carries across each corner so the spacing
			// stays even. For example, with width 1 and step 0.4, points fall at 0, 0.4 and 0.8;
			// pos becomes 1.2, so the next side starts 0.2 along.
			double pos = 0.0;
			double width = extent.Width;
			double height = extent.Height;
			while (pos < width)
			{
				yield return new PointD(extent.XMin + pos, extent.YMin);
				pos += step;
			}
			pos -= width;
			while (pos < height)
			{
				yield return new PointD(extent.XMax, extent.YMin + pos);
				pos += step;
			}
			pos -= height;
			while (pos < width)
			{
				yield return new PointD(extent.XMax - pos, extent.YMax);
				pos += step;
			}
			pos -= width;
			while (pos < height)
			{
				yield return new PointD(extent.XMin, extent.YMax - pos);
				pos += step;
			}
		}

		private static void ProcessBilinearResampling(double[,] dest, double[,] src, double scaleX, double scaleY)
		{
			int sourceHeight = src.GetLength(0);
			int sourceWidth = src.GetLength(1);
			int destHeight = dest.GetLength(0);
			int destWidth = dest.GetLength(1);

			for (int y = 0; y < destHeight; y++)
			{
				for (int x = 0; x < destWidth; x++)
				{
					double xx = x * scaleX;
					double yy = y * scaleY;
					int y0 = (int)yy;
					int x0 = (int)xx;

					// Pulls the base cell back one step at the last row or column so that y0 + 1
					// and x0 + 1 stay in range. The alpha values then reach 1 or more and weight
					// fully toward the far cell.
					if (y0 + 1 >= sourceHeight) y0--;
					if (x0 + 1 >= sourceWidth) x0--;

					double alphaX = xx - x0;
					double alphaY = yy - y0;

					double value00 = src[y0, x0];
					double value01 = src[y0, x0 + 1];
					double value10 = src[y0 + 1, x0];
					double value11 = src[y0 + 1, x0 + 1];

					// Standard bilinear blend. With alphaX = 0.25, alphaY = 0 this gives
					// 0.75·value00 + 0.25·value01.
					dest[y, x] = (value00 * (1 - alphaX) + value01 * alphaX) * (1 - alphaY) +
									(value10 * (1 - alphaX) + value11 * alphaX) * (alphaY);
				}
			}
		}

		/// <summary>
		/// Cubic blending of four samples with u in [0, 1]. At u = 0 it returns (v0 + 16·v1 + v2) /
		/// 18, and at u = 1 it returns (v1 + 16·v2 + v3) / 18. So the curve passes near, not
		/// exactly through, v1 and v2, with slight smoothing.
		/// </summary>
		private static double Cubic(double u, double v0, double v1, double v2, double v3)
		{
			return ((((-7.0 * v0 + 21.0 * v1 - 21.0 * v2 + 7.0 * v3) * u +
				 (15.0 * v0 - 36.0 * v1 + 27.0 * v2 - 6.0 * v3)) * u +
				 (-9.0 * v0 + 9.0 * v2)) * u + (v0 + 16.0 * v1 + v2)) * (1.0 / 18);
		}

		private static void ProcessBicubicResampling(double[,] dest, double[,] src, double scaleX, double scaleY)
		{
			int sourceHeight = src.GetLength(0);
			int sourceWidth = src.GetLength(1);
			int destHeight = dest.GetLength(0);
			int destWidth = dest.GetLength(1);
			// 4×4 neighbourhood around the sample, reused for every destination cell. Rows and
			// columns 1–2 hold the central 2×2 square; rows and columns 0 and 3 hold the outer
			// ring.
			var bi = new double[4, 4];

			for (int y = 0; y < destHeight; y++)
			{
				for (int x = 0; x < destWidth; x++)
				{
					double xx = x * scaleX;
					double yy = y * scaleY;
					int y0 = (int)yy;
					int x0 = (int)xx;

					if (y0 + 1 >= sourceHeight) y0--;
					if (x0 + 1 >= sourceWidth) x0--;

					double alphaX = xx - x0;
					double alphaY = yy - y0;

					// Интерполяция в центральном квадрате 2х2
					bi[1, 1] = src[y0, x0];
					bi[1, 2] = src[y0, x0 + 1];
					bi[2, 1] = src[y0 + 1, x0];
					bi[2, 2] = src[y0 + 1, x0 + 1];

					// Where the outer ring would fall outside the source, the nearest central
					// value is repeated. This clamps the edges instead of reading out of bounds.
					if (x0 - 1 >= 0)
					{
						bi[1, 0] = src[y0, x0 - 1];
						bi[2, 0] = src[y0 + 1, x0 - 1];
					}
					else
					{
						bi[1, 0] = bi[1, 1];
						bi[2, 0] = bi[2, 1];
					}

					if (x0 + 2 < sourceWidth)
					{
						bi[1, 3] = src[y0, x0 + 2];
						bi[2, 3] = src[y0 + 1, x0 + 2];
					}
					else
					{
						bi[1, 3] = bi[1, 2];
						bi[2, 3] = bi[2, 2];
					}

					if (y0 - 1 >= 0)
					{
						if (x0 - 1 >= 0)
							bi[0, 0] = src[y0 - 1, x0 - 1];
						else
							bi[0, 0] = bi[1, 1];

						bi[0, 1] = src[y0 - 1, x0];
						bi[0, 2] = src[y0 - 1, x0 + 1];
						if (x0 + 2 < sourceWidth)
							bi[0, 3] = src[y0 - 1, x0 + 2];
						else
							bi[0, 3] = bi[1, 2];
					}
					else
					{
						bi[0, 0] = bi[1, 1];
						bi[0, 1] = bi[1, 1];
						bi[0, 2] = bi[1, 2];
						bi[0, 3] = bi[1, 2];
					}

					if (y0 + 2 < sourceHeight)
					{
						if (x0 - 1 >= 0)
							bi[3, 0] = src[y0 + 2, x0 - 1];
						else
							bi[3, 0] = bi[2, 1];

						bi[3, 1] = src[y0 + 2, x0];
						bi[3, 2] = src[y0 + 2, x0 + 1];
						if (x0 + 2 < sourceWidth)
							bi[3, 3] = src[y0 + 2, x0 + 2];
						else
							bi[3, 3] = bi[2, 2];
					}
					else
					{
						bi[3, 0] = bi[2, 1];
						bi[3, 1] = bi[2, 1];
						bi[3, 2] = bi[2, 2];
						bi[3, 3] = bi[2, 2];
					}

					for (int i = 1; i < 3; i++)
						for (int j = 1; j < 3; j++)
						{
							bi[i, j] = src[y0 - 1 + i, x0 - 1 + j];
						}

					// Four horizontal cubics, one per row of the neighbourhood, are blended by one
					// vertical cubic.
					dest[y, x] =
						Cubic(alphaY,
						Cubic(alphaX, bi[0, 0], bi[0, 1], bi[0, 2], bi[0, 3]),
						Cubic(alphaX, bi[1, 0], bi[1, 1], bi[1, 2], bi[1, 3]),
						Cubic(alphaX, bi[2, 0], bi[2, 1], bi[2, 2], bi[2, 3]),
						Cubic(alphaX, bi[3, 0], bi[3, 1], bi[3, 2], bi[3, 3]));
				}
			}
		}
		
		/// <summary>
		/// Возвращает сетку в пределах прямоугольника, границы которого указаны в сеточных координатах
		/// </summary>
		/// <param name="grid">Сетка</param>
		/// <param name="startI">Начальная строка прямоугольника</param>
		/// <param name="startJ">Начальный столбец прямоугольника</param>
		/// <param name="height">Высота прямоугольника</param>
		/// <param name="width">Ширина прямоугольника</param>
		/// <returns>Вырезка из сетки</returns>
		[Obsolete("Заменить на метод IGrid.ToGrid()")]
		public static Grid GetRectangle(Grid grid, int startI, int startJ, int height, int width)
		{
			return grid.ToGrid(startI, startJ, height, width);
		}

		/// <summary>
		/// Минимальное значение массива
		/// </summary>
		/// <param name="grid">Растровый объект</param>
		/// <returns>Минимальное число сетки</returns>
		[Obsolete("Заменить на метод Min()")]
		public static double GetMin(Grid grid)
		{
			int width = grid.Width;
			int height = grid.Height;
			
			double num = grid[0, 0];
			
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					if (grid[y, x] < num) num = grid[y, x];
				}
			}
			return num;
		}
	
		/// <summary>
		/// Максимальное значение массива
		/// </summary>
		/// <param name="grid">Растровый объект</param>
		/// <returns>Максимальное число массива</returns>
		[Obsolete("Заменить на метод Max()")]
		public static double GetMax(Grid grid)
		{
			int width = grid.Width;
			int height = grid.Height;
			
			double num = grid[0, 0];
			
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					if (grid[y, x] > num) num = grid[y, x];
				}
			}
			return num;
		}
	}
}
