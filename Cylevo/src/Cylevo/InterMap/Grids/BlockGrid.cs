using System;
using Cylevo.InterMap.Geometry;
using System.Diagnostics;
using Cylevo.InterMap.Grids.Implementation;

namespace Cylevo.InterMap.Grids
{
	/// <summary>
	/// Представляет блочно-структурированную растровую сетку. При необходимости позволяет динамически менять свои размеры.
	/// </summary>
	public class BlockGrid : IGrid, IGridF, IDisposable
	{
		/// <summary>
		/// Размер блока по умолчанию
		/// </summary>
		public const int DefaultBlockSize = 32;

		private int _CurBlockRow, _CurBlockCol;
		private int _BlockSize;
		private double[,] _CurBlock;
		private double _Step, _InvStep;
		private double _StartX, _StartY;
		private bool _IsModified;
		private int _StartRow, _StartCol;
		private int _EndRow, _EndCol;
		
		private int _CoordinateSystemCode = -1;
		/// <summary>
		/// Конструктор BlockGrid на базе BlockGridStorage
		/// </summary>
		/// <param name="step"></param>
		/// <param name="blockSize"></param>
		/// <param name="defaultValue"></param>
		/// <param name="coordinateSystemCode"></param>
		public BlockGrid(double step = 1, int blockSize = DefaultBlockSize, double defaultValue = 0, int coordinateSystemCode = 0)
		{
			if (step <= 0)
				throw new ArgumentException("step");
			if (!_CheckBlockSize(blockSize))
				throw new ArgumentException("Переметр blockSize должен быть степенью числа 2", "blockSize");

			_BlockSize = blockSize;
			_CurBlockRow = int.MinValue;
			_CurBlockCol = int.MinValue;
			_Step = step;
			_InvStep = 1 / _Step;

			// Создаем хранилище блоков
			BlockProvider = new BlockGridStorage(blockSize)
			{
				DefaultValue = defaultValue,
				CoordinateSystemCode = coordinateSystemCode
			};
			_CoordinateSystemCode = coordinateSystemCode;
		}

		/// <summary>
		/// Конструктор BlockGrid на базе BlockGridStorage
		/// </summary>
		/// <param name="extent"></param>
		/// <param name="step"></param>
		/// <param name="blockSize"></param>
		/// <param name="defaultValue"></param>
		/// <param name="coordinateSystemCode"></param>
		public BlockGrid(ExtentD extent, double step, int blockSize = DefaultBlockSize, double defaultValue = 0, int coordinateSystemCode = 0)
		{
			if (step <= 0)
				throw new ArgumentException("step");
			if (!_CheckBlockSize(blockSize))
				throw new ArgumentException("Переметр blockSize должен быть степенью числа 2", "blockSize");

			_BlockSize = blockSize;
			_CurBlockRow = int.MinValue;
			_CurBlockCol = int.MinValue;
			_Step = step;
			_InvStep = 1 / _Step;

			// The extent is converted to cell indices relative to the origin (0,0), with rounding
			// to the nearest index. For example, step 10 and XMin 15 give col 2.
			_StartRow = (int)Math.Round(extent.YMin * _InvStep);
			_StartCol = (int)Math.Round(extent.XMin * _InvStep);
			_EndRow = (int)Math.Round(extent.YMax * _InvStep);
			_EndCol = (int)Math.Round(extent.XMax * _InvStep);

			// Создаем хранилище блоков
			BlockProvider = new BlockGridStorage(_StartRow, _StartCol, _EndRow, _EndCol, blockSize)
			{
				DefaultValue = defaultValue,
				CoordinateSystemCode = coordinateSystemCode

			};
			_CoordinateSystemCode = coordinateSystemCode;
		}

		/// <summary>
		/// Конструктор BlockGrid на внешнем провайдере <see cref="IBlockGridProvider"/>. Для настройки нужных параметров провайдера нужно перед передачей провайдера настроить его параметры. 
		/// </summary>
		/// <param name="blockProvider">Блочный провайдер</param>
		/// <param name="step">Шаг сетки</param>
		public BlockGrid(IBlockGridProvider blockProvider, double step = 1)
		{
			var blockSize = blockProvider.GetBlockSize();
			if (step <= 0)
				throw new ArgumentException("step");
			var logBlockSize = 0;
			// This is the same power-of-two check as _CheckBlockSize, applied to the provider's
			// block size. DefaultBlockSize (32) also caps the shift count at 32.
			while ((1 << logBlockSize) < blockSize && logBlockSize < DefaultBlockSize)
				++logBlockSize;
			if ((1 << logBlockSize) != blockSize)
				throw new ArgumentException("blockSize");

			_BlockSize = blockSize;
			_CurBlockRow = int.MinValue;
			_CurBlockCol = int.MinValue;
			_Step = step;
			_InvStep = 1 / _Step;

			BlockProvider = blockProvider;
			// Bounds come from the provider instead of an extent. _CoordinateSystemCode stays at
			// its 0 initialiser here, so the lazy lookup in CoordinateSystemCode is not triggered
			// by this constructor.
			BlockProvider.GetBounds(out _StartRow, out _StartCol, out _EndRow, out _EndCol);
		}

		/// <summary>
		/// Конструктор BlockGrid на базе BlockGridStorage
		/// </summary>
		/// <param name="extent"></param>
		/// <param name="startPoint"></param>
		/// <param name="step"></param>
		/// <param name="blockSize"></param>
		/// <param name="defaultValue"></param>
		/// <param name="coordinateSystemCode"></param>
		public BlockGrid(ExtentD extent, PointD startPoint, double step, int blockSize = DefaultBlockSize, double defaultValue = 0, int coordinateSystemCode = 0)
		{
			if (step <= 0)
				throw new ArgumentException("step");
			if (!_CheckBlockSize(blockSize))
				throw new ArgumentException("Переметр blockSize должен быть степенью числа 2", "blockSize");

			_BlockSize = blockSize;
			_CurBlockRow = int.MinValue;
			_CurBlockCol = int.MinValue;
			_Step = step;
			_InvStep = 1 / _Step;

			StartPoint = startPoint;
			// The same conversion as above, but measured from startPoint. This grid's indices then
			// line up with a grid whose StartPoint is the same.
			_StartRow = (int)Math.Round((extent.YMin - startPoint.Y) * _InvStep);
			_StartCol = (int)Math.Round((extent.XMin - startPoint.X) * _InvStep);
			_EndRow = (int)Math.Round((extent.YMax - startPoint.Y) * _InvStep);
			_EndCol = (int)Math.Round((extent.XMax - startPoint.X) * _InvStep);

			BlockProvider = new BlockGridStorage(_StartRow, _StartCol, _EndRow, _EndCol, blockSize)
			{
				DefaultValue = defaultValue,
				CoordinateSystemCode = coordinateSystemCode
			};
			_CoordinateSystemCode = coordinateSystemCode;
		}

		/// <summary>
		/// Открывает файл GSSurferGrid в режиме readonly.
		/// </summary>
		/// <param name="fileName">Имя файла</param>
		/// <param name="blockSize">Размер блока для раскладки</param>
		/// <param name="cacheSize">Кэш в сетках</param>
		public static BlockGrid OpenGSSurfer(string fileName, int blockSize = DefaultBlockSize, int cacheSize = 1000000, int coordinateSystemCode = 0)
		{
			Implementation.GSSurferBlockGridProvider provider = new GSSurferBlockGridProvider(fileName, blockSize, cacheSize, true)
			{
				CoordinateSystemCode = coordinateSystemCode
			};
			// The provider supplies both step and origin. The grid's origin is set to the file
			// extent's minimum corner.
			var grid = new BlockGrid(provider, provider.Step);
			grid.StartPoint = new PointD(provider.Extent.XMin, provider.Extent.YMin);
			return grid;
		}

		/// <summary>
		/// Создает и возвращает сетку, которая будет совместима по параметрам с заданной.
		/// </summary>
		/// <param name="originalGrid">Исходная сетка</param>
		/// <param name="defaultValue">Значение по умолчанию</param>
		/// <returns>Сетка, совместимая по параметрам с исходной</returns>
		public static BlockGrid ConstructCompatible(IGrid originalGrid, float defaultValue = 0)
		{
			var step = originalGrid.StepX;
			// A single _Step serves both axes, so grids with different X and Y steps are rejected.
			if (originalGrid.StepY != step)
				throw new NotSupportedException();
			var grid = originalGrid;
			// An auto-expanding source gets an empty auto-expanding copy. Otherwise the copy is
			// fixed to the source's extent.
			if (grid.IsAutoExpand)
				return new BlockGrid(step, DefaultBlockSize, defaultValue, originalGrid.CoordinateSystemCode)
				{
					StartPoint = originalGrid.StartPoint
				};
			return new BlockGrid(originalGrid.Extent, originalGrid.StartPoint, step, DefaultBlockSize, defaultValue, originalGrid.CoordinateSystemCode);
		}

		/// <summary>
		/// Возвращает или устанавливает значение атрибута по умолчанию
		/// </summary>
		[Obsolete, DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public double DefaultValue { get; set; }

		/// <summary>
		/// Возвращает шаг сетки.
		/// </summary>
		public double StepX
		{
			get { return _Step; }
		}

		/// <summary>
		/// Возвращает шаг сетки.
		/// </summary>
		public double StepY
		{
			get { return _Step; }
		}
		
		/// <summary>
		/// Возвращает шаг сетки.
		/// </summary>
		[Obsolete("Заменить на StepX"), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public double ScaleX
		{
			get { return _Step; }
		}

		/// <summary>
		/// Возвращает шаг сетки.
		/// </summary>
		[Obsolete("Заменить на StepX"), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public double ScaleY
		{
			get { return _Step; }
		}

		/// <summary>
		/// Возвращает размер блоков по строкам и столбцам
		/// </summary>
		public int BlockSize
		{
			get { return _BlockSize; }
		}

		/// <summary>
		/// Система координат сетки (0 - условная)
		/// </summary>
		public int CoordinateSystemCode
		{
			get
			{
				// -1 means "not yet asked". The provider is queried once and the result is cached.
				if (_CoordinateSystemCode == -1)
				{
					_CoordinateSystemCode = BlockProvider.GetCoordinateSystemCode();
				}
				return _CoordinateSystemCode;
			}
		}

		/// <summary>
		/// Возвращает провайдер блоков
		/// </summary>
		public IBlockGridProvider BlockProvider { get; private set; }

		/// <summary>
		/// Название сетки
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Единицы измерения значений
		/// </summary>
		public string ValueUnits { get; set; }

		/// <summary>
		/// Возвращает флаг автоматического расширения сетки при выходе за её пределы.
		/// </summary>
		public bool IsAutoExpand
		{
			get { return BlockProvider.IsAutoExpand(); }
		}

		#region Индексаторы

		/// <summary>
		/// Возвращает или устанавливает значение сетки по заданному индексу строки и столбца
		/// </summary>
		/// <param name="row">Индекс строки (y)</param>
		/// <param name="col">Индекс столбца (x)</param>
		public double this[int row, int col]
		{
			get
			{
				// Fast path: the cell lies in the cached block, so no provider call is made.
				// _CurBlockRow starts at int.MinValue, so the first access always misses and loads
				// a block.
				int rowInCurBlock = row - _CurBlockRow;
				int colInCurBlock = col - _CurBlockCol;
				if (rowInCurBlock < 0 || rowInCurBlock >= _BlockSize || colInCurBlock < 0 || colInCurBlock >= _BlockSize)
					return _ChangeCurBlockAndGet(row, col);
				// No changes in the current block occur
				return _CurBlock[rowInCurBlock, colInCurBlock];
			}
			set
			{
				// A write inside the cached block only marks it modified; the provider receives
				// the data when the block is released on the next block change or on Dispose.
				int rowInCurBlock = row - _CurBlockRow;
				int colInCurBlock = col - _CurBlockCol;
				if (rowInCurBlock < 0 || rowInCurBlock >= _BlockSize || colInCurBlock < 0 || colInCurBlock >= _BlockSize)
					_ChangeCurBlockAndSet(row, col, value);
				else
				{
					// No changes in the current block occur
					_CurBlock[rowInCurBlock, colInCurBlock] = value;
					_IsModified = true;
				}
			}
		}

		/// <summary>
		/// Возвращает или устанавливает значение сетки по заданной позиции (см <see cref="Pos2I"/> )
		/// </summary>
		/// <param name="pos">Позиция</param>
		public double this[Pos2I pos]
		{
			get {
				return this[pos.Row, pos.Col];
			}
			set {
				this[pos.Row, pos.Col] = value;
			}
		}

		#endregion

		public override string ToString()
		{
			var result = string.Format("Step={0}; BlockSize={1}", _Step, BlockSize);
			if (BlockProvider.IsReadonly())
				result += "; Readonly";
			if (CoordinateSystemCode != 0)
				result += string.Format("; epsg:{0}", CoordinateSystemCode);
			result += string.Format("; {0}", BlockProvider);
			return result;
		}

		// Производит смену текущего блока
		// При этом, блок у провайдера сохраняется и освобождается
		// После этого, происходит смена текущих значений
		protected void ChangeCurBlock(int row, int col)
		{
			// Проверяем есть ли корректные данные в текущем блоке
			if (_CurBlockRow != int.MinValue)
			{
				// Освобождаем блок в провайдере
				BlockProvider.ReleaseBlock(_CurBlockRow, _CurBlockCol, _CurBlock, _IsModified);
			}
			// После освобождения обнуляем флаг изменений.
			if (_IsModified)
			{
				if (IsReadonly)
					throw new InvalidOperationException();
				_IsModified = false; 
			}
			// Block origins are aligned by masking, which needs a power-of-two block size. Two's
			// complement masking floors negative indices too: with size 32, row -1 maps to block
			// -32 and row 40 maps to block 32.
			_CurBlockRow = row & ~(_BlockSize - 1);
			_CurBlockCol = col & ~(_BlockSize - 1);
			// The test is at block granularity: a block that overlaps the bounds by even one cell
			// is accepted, so the provider may be asked for cells outside [Start, End).
			if (
				_CurBlockRow + _BlockSize <= _StartRow ||
				_CurBlockCol + _BlockSize <= _StartCol ||
				_CurBlockRow >= _EndRow ||
				_CurBlockCol >= _EndCol)
			{
				if (BlockProvider.IsAutoExpand())
				{
					_ExpandBounds(_CurBlockRow, _CurBlockCol, _BlockSize, _BlockSize);
				}
				else
				{
					_CurBlockRow = int.MinValue;
					_CurBlockCol = int.MinValue;
					throw new InvalidOperationException("Индекс вышел за допустимые пределы");
				}
			}
			_CurBlock = BlockProvider.GetBlock(_CurBlockRow, _CurBlockCol);
		}

		private void _ChangeCurBlockAndSet(int row, int col, double value)
		{
			ChangeCurBlock(row, col);
			_CurBlock[row - _CurBlockRow, col - _CurBlockCol] = value;
			_IsModified = true;
		}

		private double _ChangeCurBlockAndGet(int row, int col)
		{
			ChangeCurBlock(row, col);
			return _CurBlock[row - _CurBlockRow, col - _CurBlockCol];
		}

		// Проверяет правильность размера блока. Возвращает true если blockSize равен 2^n
		private bool _CheckBlockSize(int blockSize)
		{
			int logBlockSize = 0;
			// The loop is capped at 32 because a larger shift wraps in C#. Zero and negative sizes
			// fail because 1 << 0 is 1.
			while ((1 << logBlockSize) < blockSize && logBlockSize < DefaultBlockSize)
				++logBlockSize;
			return (1 << logBlockSize) == blockSize;
		}

		// Копирует блочные данные в обычную сетку в заданных пределах
		private void _CopyTo(double[,] dest, int startRow, int startCol)
		{
			int sizeRow = dest.GetLength(0);
			int sizeCol = dest.GetLength(1);
			// Iteration begins at the aligned block holding startRow/startCol, so the first block
			// is usually entered partway and clipped by rs/os.
			int br0 = startRow & ~(_BlockSize - 1);
			int bc0 = startCol & ~(_BlockSize - 1);
			for (int r = br0; r < startRow + sizeRow; r += _BlockSize)
				for (int c = bc0; c < startCol + sizeCol; c += _BlockSize)
				{
					if (_CurBlockRow != r || _CurBlockCol != c)
						ChangeCurBlock(r, c);
					// rd/cd are the block origin's offset in dest. A negative offset skips the
					// leading block rows or columns, and an overflow trims the trailing ones. For
					// example, with size 32, startRow 40, and 10 rows: block 32 gives rd -8, so
					// rows 8..17 of the block are copied.
					int rd = r - startRow;
					int cd = c - startCol;
					var rs = 0;
					var os = 0;
					var re = _BlockSize;
					var oe = _BlockSize;
					if (rd < 0)
						rs = -rd;
					if (cd < 0)
						os = -cd;
					if (rd + re > sizeRow)
						re = sizeRow - rd;
					if (cd + oe > sizeCol)
						oe = sizeCol - cd;
					for (var rs1 = rs; rs1 < re; rs1++)
						for (var os1 = os; os1 < oe; os1++)
							dest[rd + rs1, cd + os1] = _CurBlock[rs1, os1];
				}
		}

		// Копирует блочные данные в обычную сетку в заданных пределах
		private void _CopyTo(float[,] dest, int startRow, int startCol)
		{
			int sizeRow = dest.GetLength(0);
			int sizeCol = dest.GetLength(1);
			int br0 = startRow & ~(_BlockSize - 1);
			int bc0 = startCol & ~(_BlockSize - 1);
			for (int r = br0; r < startRow + sizeRow; r += _BlockSize)
				for (int c = bc0; c < startCol + sizeCol; c += _BlockSize)
				{
					if (_CurBlockRow != r || _CurBlockCol != c)
						ChangeCurBlock(r, c);
					int rd = r - startRow;
					int cd = c - startCol;
					var rs = 0;
					var os = 0;
					var re = _BlockSize;
					var oe = _BlockSize;
					if (rd < 0)
						rs = -rd;
					if (cd < 0)
						os = -cd;
					if (rd + re > sizeRow)
						re = sizeRow - rd;
					if (cd + oe > sizeCol)
						oe = sizeCol - cd;
					for (var rs1 = rs; rs1 < re; rs1++)
						for (var os1 = os; os1 < oe; os1++)
							dest[rd + rs1, cd + os1] = (float) _CurBlock[rs1, os1];
				}
		}

		// Копирует обычную сетку в блочные данные в заданных пределах
		private void _CopyFrom(double[,] src, int startRow, int startCol)
		{
			int sizeRow = src.GetLength(0);
			int sizeCol = src.GetLength(1);
			int br0 = startRow & ~(_BlockSize - 1);
			int bc0 = startCol & ~(_BlockSize - 1);
			for (int r = br0; r < startRow + sizeRow; r += _BlockSize)
				for (int c = bc0; c < startCol + sizeCol; c += _BlockSize)
				{
					if (_CurBlockRow != r || _CurBlockCol != c)
						ChangeCurBlock(r, c);
					// This mirrors _CopyTo with source and target swapped. Every touched block is
					// marked modified, even one only partly overwritten.
					int rs = r - startRow;
					int cs = c - startCol;
					var rd = 0;
					var od = 0;
					var re = _BlockSize;
					var oe = _BlockSize;
					if (rs < 0)
						rd = -rs;
					if (cs < 0)
						od = -cs;
					if (rs + re > sizeRow)
						re = sizeRow - rs;
					if (cs + oe > sizeCol)
						oe = sizeCol - cs;
					for (var rd1 = rd; rd1 < re; rd1++)
						for (var od1 = od; od1 < oe; od1++)
							_CurBlock[rd1, od1] = src[rs + rd1, cs + od1];
					_IsModified = true;
				}
		}

		// Копирует обычную сетку в блочные данные в заданных пределах
		private void _CopyFrom(float[,] src, int startRow, int startCol)
		{
			int sizeRow = src.GetLength(0);
			int sizeCol = src.GetLength(1);
			int br0 = startRow & ~(_BlockSize - 1);
			int bc0 = startCol & ~(_BlockSize - 1);
			for (int r = br0; r < startRow + sizeRow; r += _BlockSize)
				for (int c = bc0; c < startCol + sizeCol; c += _BlockSize)
				{
					if (_CurBlockRow != r || _CurBlockCol != c)
						ChangeCurBlock(r, c);
					int rs = r - startRow;
					int cs = c - startCol;
					var rd = 0;
					var od = 0;
					var re = _BlockSize;
					var oe = _BlockSize;
					if (rs < 0)
						rd = -rs;
					if (cs < 0)
						od = -cs;
					if (rs + re > sizeRow)
						re = sizeRow - rs;
					if (cs + oe > sizeCol)
						oe = sizeCol - cs;
					for (var rd1 = rd; rd1 < re; rd1++)
						for (var od1 = od; od1 < oe; od1++)
							_CurBlock[rd1, od1] = src[rs + rd1, cs + od1];
					_IsModified = true;
				}
		}

		// Расширяет диапазон
		private void _ExpandBounds(int startRow, int startCol, int numRows, int numCols)
		{
			var mask = ~(_BlockSize - 1);
			// Start and End both zero is the empty-grid marker (Extent also treats it so). The
			// first expansion replaces the bounds instead of widening them, so the zero origin is
			// not kept inside the range.
			if (_StartRow == 0 && _EndRow == 0)
			{
				_StartRow = startRow & mask;
				_StartCol = startCol & mask;
				// End is rounded up to the next block boundary past the last cell: with size 32,
				// startRow 10 and numRows 5 give Start 0 and End 32.
				_EndRow = ((startRow + numRows - 1) & mask) + _BlockSize;
				_EndCol = ((startCol + numCols - 1) & mask) + _BlockSize;
			}
			else
			{
				if (startRow < _StartRow)
					_StartRow = startRow & mask;
				if (startCol < _StartCol)
					_StartCol = startCol & mask;
				// Each side grows only if the new area passes it, so the bounds never shrink. New
				// limits are block-aligned, and the existing limits may stay unaligned.
				if (startRow + numRows > _EndRow)
					_EndRow = ((startRow + numRows - 1) & mask) + _BlockSize;
				if (startCol + numCols > _EndCol)
					_EndCol = ((startCol + numCols - 1) & mask) + _BlockSize;
			}
		}

		#region Implementation of IGrid

		/// <summary>
		/// Возвращает протяженность сетки
		/// </summary>
		public ExtentD Extent
		{
			get
			{
				if (_StartRow == 0 && _EndRow == 0)
					return ExtentD.Empty;
				// Bounds are exclusive at the end: End*step is the outer edge of the last cell.
				return new ExtentD(
				_StartX + (_StartCol * _Step),
				_StartY + (_StartRow * _Step),
				_StartX + (_EndCol * _Step),
				_StartY + (_EndRow * _Step),
				CoordinateSystemCode);
			}
		}

		/// <summary>
		/// Возвращает или устанавливает начальную точку грида
		/// </summary>
		public PointD StartPoint
		{
			get
			{
				return new PointD(_StartX, _StartY);
			}
			set
			{
				_StartX = value.X;
				_StartY = value.Y;
			}
		}

		/// <summary>
		/// Возвращает индекс начальной строки в сетке
		/// </summary>
		public int StartRow { get { return _StartRow; } }

		/// <summary>
		/// Возвращает индекс начальной стволбца в сетке
		/// </summary>
		public int StartCol { get { return _StartCol; } }

		/// <summary>
		/// Возвращает индекс конечной строки в сетке
		/// </summary>
		public int EndRow { get { return _EndRow; } }

		/// <summary>
		/// Возвращает индекс конечного столбца в сетке
		/// </summary>
		public int EndCol { get { return _EndCol; } }

        /// <summary>
        /// Возвращает флаг сетки толко для чтения
        /// </summary>
        public bool IsReadonly
        {
            get
            {
                return BlockProvider.IsReadonly();
            }

        }

		/// <summary>
		/// Возвращает значение сетки в заданной точке с билинейной интерполяцией
		/// </summary>
		/// <param name="point">Точка</param>
		public double GetBilinear(PointD point)
		{
			// The 0.5 shift treats cell values as sampled at cell centres, matching GetPoint. A
			// point at a cell centre gives u = v = 0 and returns that cell's value exactly.
			double u = (point.Y - _StartY) * _InvStep - 0.5;
			double v = (point.X - _StartX) * _InvStep - 0.5;

			// Floor, not a cast, so points below StartPoint give negative indices rather than
			// being truncated toward zero.
			int iu = (int) Math.Floor(u);
			int iv = (int) Math.Floor(v);

			u -= iu;
			v -= iv;
			// Reads the 2x2 neighbourhood iu..iu+1 and iv..iv+1, which may cross block boundaries
			// and trigger block changes or auto-expansion.
			double a00 = this[iu, iv];
			double a01 = this[iu, iv + 1];
			double a10 = this[iu + 1, iv];
			double a11 = this[iu + 1, iv + 1];

			double r = (a00 + (a01 - a00) * v)*(1 - u) +
				(a10 + (a11 - a10) * v) * u;

			return r;
		}

		/// <summary>
		/// Возвращает значение сетки в заданной точке, выбирая ближайшую
		/// </summary>
		/// <param name="point">Точка</param>
		public double GetNearest(PointD point)
		{
			// Floor of the offset selects the cell containing the point, since cells span
			// [StartPoint + i*step, StartPoint + (i+1)*step).
			int r = (int) Math.Floor((point.Y - _StartY) * _InvStep);
			int c = (int) Math.Floor((point.X - _StartX) * _InvStep);
			return this[r, c];
		}

		/// <summary>
		/// Устанавливает значение сетки ближайшей к заданной точке
		/// </summary>
		/// <param name="point">Точка</param>
		/// <param name="value">Значение</param>
		public void SetNearest(PointD point, double value)
		{
			int r = (int)Math.Floor((point.Y - _StartY) * _InvStep);
			int c = (int)Math.Floor((point.X - _StartX) * _InvStep);
			this[r, c] = value;
		}

		/// <summary>
		/// Возвращает значенение строки
		/// </summary>
		/// <param name="point">Точка</param>
		/// <returns></returns>
		public int GetRowIndex(PointD point)
		{
			return (int) Math.Floor((point.Y - _StartY) * _InvStep);
		}

		/// <summary>
		/// Возвращает значение столбца
		/// </summary>
		/// <param name="point">Точка</param>
		/// <returns></returns>
		public int GetColIndex(PointD point)
		{
			return (int)Math.Floor((point.X - _StartX) * _InvStep);
		}

		/// <summary>
		/// Возвращает координат точки
		/// </summary>
		/// <param name="row">Строка</param>
		/// <param name="col">Столбец</param>
		/// <returns></returns>
		public PointD GetPoint(int row, int col)
		{
			return new PointD(_StartX + (col + 0.5) * _Step, _StartY + (row + 0.5) * _Step);
		}

		/// <summary>
		/// Блокирует область сетки и возвращает её в виде обычной сетки.
		/// При этом сохраняется ссылка на блочную сетку, что позволит сохранить
		/// значения в неё.
		/// </summary>
		/// <param name="startRow">Начальный индекс строки</param>
		/// <param name="startCol">Начальный индекс столбца</param>
		/// <param name="numRows">Число строк</param>
		/// <param name="numCols">Число столбцов</param>
		/// <param name="lockMode">Режим блокировки</param>
		/// <returns></returns>
		public LockedGrid Lock(int startRow, int startCol, int numRows, int numCols, GridLockMode lockMode = GridLockMode.ReadWrite)
		{
			if (numRows < 0 || numCols < 0)
				throw new ArgumentOutOfRangeException();
			// Если блочное хранилище не умеет само расширяться то нам нужно в любом случае расширять
			// сетку чтобы выбранная область попала в пределы блочного хранилища.
			// В противном случае (?) можно менять индексы для выхода за пределы блочного хранилища. В данный
			// момент такие действия не допускаются
			if (startRow < _StartRow || startCol < _StartCol || startRow + numRows > _EndRow || startCol + numCols > _EndCol)
			{
				if (BlockProvider.IsAutoExpand())
				{
					if (lockMode == GridLockMode.WriteDirty)
						_ExpandBounds(startRow, startCol, numRows, numCols);
				}
				else
					throw new InvalidOperationException("Область вышла за допустимые пределы"); 
			}
			var start = new PointD(_StartX + _Step * startCol, _StartY + _Step * startRow);
			// Если блок сетки попадает в область блока локинга - возвращаем текущий блок без копирования ссылки
			// Считается что таким методом мы хотим иметь только один тип блокировок - ReadWrite - на основании
			// которых мы можем менять значения. Свойство LockMode в этом случае не будет учитыватся.
			if (numRows == _BlockSize && numCols == _BlockSize && ((startRow & (_BlockSize - 1)) == 0) && ((startCol & (_BlockSize - 1)) == 0))
			{
				if (_CurBlockRow != startRow || _CurBlockCol != startCol)
					ChangeCurBlock(startRow, startCol);
				return new LockedGrid(this, _CurBlock, start, _Step, _Step, lockMode == GridLockMode.ReadOnly, 0);
			}
			var data = new double[numRows, numCols];
			// WriteDirty skips reading, so the array starts as zeros and the caller is expected to
			// fill every cell.
			if (lockMode != GridLockMode.WriteDirty)
				_CopyTo(data, startRow, startCol);
			return new LockedGrid(this, data, start, _Step, _Step, lockMode == GridLockMode.ReadOnly, 0);
		}

		/// <summary>
		/// Разблокирует сетку. Внимание при разблокировке обязательно нужно проверять, что
		/// сетка блокировалась с помощью того же самого объекта-блочной сетки.
		/// </summary>
		/// <param name="lockedGrid">Блокированная сетка</param>
		public void Unlock(LockedGrid lockedGrid)
		{
			if (!ReferenceEquals(lockedGrid.Owner, this))
				throw new Exception();
			// The locked area's origin is recovered from its first cell centre, which floors back
			// to the original startRow/startCol.
			var start = lockedGrid.GetPoint(0, 0);
			var startRow = GetRowIndex(start);
			var startCol = GetColIndex(start);
			var endRow = lockedGrid.EndRow;
			var endCol = lockedGrid.EndCol;
			// Если блок сетки попадает в область блока локинга - то изменения уже внесены - возвращаем.
			if (endRow == _BlockSize && endCol == _BlockSize &&
						((startRow & (_BlockSize - 1)) == 0) && ((startCol & (_BlockSize - 1)) == 0))
			{
				if (_CurBlockRow != startRow || _CurBlockCol != startCol)
					throw new Exception();
				if (!lockedGrid.IsReadonly)
					_IsModified = true;
				return;
			}
			// Read-only locks are dropped without writing back.
			if (!lockedGrid.IsReadonly)
				_CopyFrom(lockedGrid.Data, startRow, startCol);
		}
    
		/// <summary>
		/// Возвращает значения сетки в виде обычной сетки <see cref="Grid"/>.
		/// Если сетка большая, то результат данного метода лучше выбирать на диск, а не в память.
		/// Для этих целей надо использовать методы для блокирования и разблокирования данных.
		/// </summary>
		/// <param name="startRow">Начальный индекс строки</param>
		/// <param name="startCol">Начальный индекс столбца</param>
		/// <param name="numRows">Число строк</param>
		/// <param name="numCols">Число столбцов</param>
		/// <returns>Сетка</returns>
		public Grid ToGrid(int startRow, int startCol, int numRows, int numCols)
		{
			// With auto-expand, bounds are not widened here. Out-of-range blocks are added one at
			// a time by ChangeCurBlock while copying.
			if (startRow < _StartRow || startCol < _StartCol || startRow + numRows > _EndRow || startCol + numCols > _EndCol)
			{
				if (!BlockProvider.IsAutoExpand())
					throw new InvalidOperationException("Область вышла за допустимые пределы"); 
			}
			var data = new double[numRows, numCols];
			_CopyTo(data, startRow, startCol);
			var start = new PointD(_StartX + _Step * startCol, _StartY + _Step * startRow);
			return new Grid(data, start, _Step, _Step, CoordinateSystemCode);
		}

		/// <summary>
		/// Возвращает значения сетки в виде обычной сетки <see cref="GridF"/>.
		/// Если сетка большая, то результат данного метода лучше выбирать на диск, а не в память.
		/// Для этих целей надо использовать методы для блокирования и разблокирования данных.
		/// </summary>
		/// <param name="startRow">Начальный индекс строки</param>
		/// <param name="startCol">Начальный индекс столбца</param>
		/// <param name="numRows">Число строк</param>
		/// <param name="numCols">Число столбцов</param>
		/// <returns>Сетка</returns>
		public GridF ToGridF(int startRow, int startCol, int numRows, int numCols)
		{
			if (startRow < _StartRow || startCol < _StartCol || startRow + numRows > _EndRow || startCol + numCols > _EndCol)
			{
				if (!BlockProvider.IsAutoExpand())
					throw new InvalidOperationException("Область вышла за допустимые пределы"); 
			}
			var data = new float[numRows, numCols];
			_CopyTo(data, startRow, startCol);
			var start = new PointD(_StartX + _Step * startCol, _StartY + _Step * startRow);
			return new GridF(data, start, _Step, _Step, CoordinateSystemCode);
		}

		#endregion

		#region IGridF

		float IGridF.this[int row, int col]
		{
			get
			{
				return (float)this[row, col];
			}
			set
			{
				this[row, col] = value;
			}
		}

		float IGridF.this[Pos2I pos]
		{
			get
			{
				return (float)this[pos];
			}
			set
			{
				this[pos] = value;
			}
		}

		float IGridF.GetBilinear(PointD point)
		{
			return (float)GetBilinear(point);
		}

		float IGridF.GetNearest(PointD point)
		{
			return (float)GetNearest(point);
		}

		LockedGridF IGridF.Lock(int startRow, int startCol, int numRows, int numCols, GridLockMode lockMode)
		{
			throw new NotSupportedException();
		}

		void IGridF.Unlock(LockedGridF lockedGrid)
		{
			throw new NotSupportedException();
		}


		#endregion

		public void Dispose()
		{
			// The provider is disposed with the grid. A block still held in _CurBlock is
			// released first.
			if (_CurBlockRow != int.MinValue)
			{
				BlockProvider.ReleaseBlock(_CurBlockRow, _CurBlockCol, _CurBlock, _IsModified);
				_CurBlockRow = int.MinValue;
				_CurBlockCol = int.MinValue;
				_IsModified = false;
			}
			IDisposable id = BlockProvider as IDisposable;
			if (id != null)
				id.Dispose();
		}
	}

}
