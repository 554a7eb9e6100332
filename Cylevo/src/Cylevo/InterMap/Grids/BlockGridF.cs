using System;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids.Implementation;

namespace Cylevo.InterMap.Grids
{
	///<summary>
	/// Сетка высот заданного шага.
	/// В качестве хранилища использует грид блоков.
	///</summary>
	public class BlockGridF : IGrid, IGridF, IDisposable
	{
		/// <summary>
		/// Also used as the largest exponent tried by the power-of-two checks, so block sizes range
		/// from 1 to 2^31.
		/// </summary>
		public const int DefaultBlockSize = 32;

		/// <summary>
		/// _CurBlockRow and _CurBlockCol are the block-aligned origin of the one cached block.
		/// int.MinValue means no block is held yet.
		/// </summary>
		private int _CurBlockRow;
		private int _CurBlockCol;
		private int _BlockSize;
		private float[,] _CurBlock;
		private double _Step;
		private double _InvStep;
		private double _StartX;
		private double _StartY;
		/// <summary>
		/// Set on writes into _CurBlock and passed to the provider when the block is released.
		/// </summary>
		private bool _IsModified;
		/// <summary>
		/// Bounds are in cell indices, start inclusive and end exclusive. All four being zero is
		/// treated as empty.
		/// </summary>
		private int _StartRow;
		private int _StartCol;
		private int _EndRow;
		private int _EndCol;

		public static BlockGridF OpenGSSurfer(string fileName, int blockSize = DefaultBlockSize, int cacheSize = 1000000, int coordinateSystemCode = 0)
		{
			var provider = new GSSurferBlockGridProvider(fileName, blockSize, cacheSize, true) { CoordinateSystemCode = coordinateSystemCode };
			// The provider's Scale is used as the single step for both axes.
			return new BlockGridF(provider, provider.Scale)
			{
				StartPoint = new PointD(provider.Extent.XMin, provider.Extent.YMin),
			};
		}

		/// <summary>
		/// Copies step, origin, bounds or auto-expansion mode and the coordinate system, but not
		/// the cell values. Only square cells are supported.
		/// </summary>
		public static BlockGridF ConstructCompatible(IGrid originalGrid, float defaultValue = 0)
		{
			double step = originalGrid.StepX;
			if (originalGrid.StepY != step)
				throw new NotSupportedException();
			if (originalGrid.IsAutoExpand)
				return new BlockGridF(step, DefaultBlockSize, defaultValue, originalGrid.CoordinateSystemCode)
				{
					StartPoint = originalGrid.StartPoint
				};
			return new BlockGridF(originalGrid.Extent, originalGrid.StartPoint, step, DefaultBlockSize, defaultValue, originalGrid.CoordinateSystemCode);
		}

		/// <summary>
		/// Инициализация по шагу регулярной сетки и размеру блока
		/// </summary>
		/// <param name="step">
		/// double 
		/// шаг регулярной сетки
		/// Важно! за начало сетки принимается собственное начало координат
		/// </param>
		/// <param name="blockSize">
		/// int 
		/// размер стороны блока, кратный 2
		/// блока обязательно должен быть степенью двойки!
		/// размер стороны блока по умолчанию равен 32
		/// </param>
		/// <param name="defaultValue">Значение элементов grid-а по умолчанию</param>
		/// <param name="coordinateSystemCode">Код картографической проекции</param>
		public BlockGridF(double step = 1, int blockSize = DefaultBlockSize, float defaultValue = 0, int coordinateSystemCode = 0)
		{
			if (step <= 0) throw new ArgumentException("step");
			if (!_CheckBlockSize(blockSize))
				throw new ArgumentException("Переметр blockSize должен быть степенью числа 2", "blockSize");
			_BlockSize = blockSize;
			_CurBlockRow = int.MinValue;
			_CurBlockCol = int.MinValue;
			_Step = step;
			_InvStep = 1/_Step;
			BlockProvider = new BlockGridFStorage(blockSize)
			{
				DefaultValue = defaultValue,
				CoordinateSystemCode = coordinateSystemCode,
			};
			_CoordinateSystemCode = coordinateSystemCode;
		}

		/// <summary>
		/// Инициализация с передачей источника данных
		/// </summary>
		/// <param name="blockProvider">Источник блоков</param>
		/// <param name="step">Шаг регулярной сетки</param>
		/// <remarks>За начало сетки всегда принимается собственное начало координат</remarks>
		public BlockGridF(IBlockGridFProvider blockProvider, double step = 1)
		{
			int blockSize = blockProvider.GetBlockSize();
			if (step <= 0) throw new ArgumentException("step");
			// Same power-of-two test as _CheckBlockSize, applied to the size reported by the
			// provider.
			int p = 0;
			while ((1 << p) < blockSize && p < DefaultBlockSize)
				p++;
			if ((1 << p) != blockSize)
				throw new ArgumentException("blockSize");
			_BlockSize = blockSize;
			_CurBlockRow = int.MinValue;
			_CurBlockCol = int.MinValue;
			_Step = step;
			_InvStep = 1/_Step;
			BlockProvider = blockProvider;
			// Bounds come from the provider. _CoordinateSystemCode stays -1, so the code is
			// fetched lazily from the provider.
			BlockProvider.GetBounds(out _StartRow, out _StartCol, out _EndRow, out _EndCol);
		}

		/// <summary>
		/// Конструктор с явным указанием экстента сетки и без привязки к проекции
		/// </summary>
		/// <param name="extent">Экстент сетки</param>
		/// <param name="step">Шаг регулярной сетки</param>
		/// <param name="blockSize">
		/// Размер блока данных
		/// Размер блока обязательно должны быть степенями двойки!
		/// По умолчанию равно <see cref="DefaultBlockSize"/>
		/// </param>
		/// <param name="defaultValue">Значение элементов grid-а по умолчанию</param>
		/// <param name="coordinateSystemCode">Код системы проекции</param>
		/// <remarks>
		/// Крайние точки сетки сдвигаются до значений, кратных step
		/// Крайние значения сетки будут выравнены на кратность 2^n
		/// </remarks>
		/// <exception cref="ArgumentException">Переметр step должен быть положительным</exception>
		/// <exception cref="ArgumentException">Переметр blockSize должен быть степенью числа 2</exception>
		public BlockGridF(ExtentD extent, double step, int blockSize = DefaultBlockSize, float defaultValue = 0, int coordinateSystemCode = 0)
		{
			if (step <= 0) throw new ArgumentException("step");
			if (!_CheckBlockSize(blockSize))
				throw new ArgumentException("Переметр blockSize должен быть степенью числа 2", "blockSize");
			_BlockSize = blockSize;
			_CurBlockRow = int.MinValue;
			_CurBlockCol = int.MinValue;
			_Step = step;
			_InvStep = 1/_Step;
			//Выравниваем на шаг сетки
			//Выравнивание на расчитанное значение блока обязательно
			_StartRow = (int)Math.Round(extent.YMin * _InvStep);
			_StartCol = (int)Math.Round(extent.XMin * _InvStep);
			_EndRow = (int)Math.Round(extent.YMax * _InvStep);
			_EndCol = (int)Math.Round(extent.XMax * _InvStep);
			BlockProvider = new BlockGridFStorage(_StartRow, _StartCol, _EndRow, _EndCol, blockSize)
			{
				DefaultValue = defaultValue,
				CoordinateSystemCode = coordinateSystemCode,
			};
			_CoordinateSystemCode = coordinateSystemCode;
		}

		/// <summary>
		/// Конструктор с явным указанием экстента сетки
		/// </summary>
		/// <param name="extent">Экстент сетки</param>
		/// <param name="startPoint">Стартовая точка сетки</param>
		/// <param name="step">Шаг регулярной сетки</param>
		/// <param name="blockSize">
		/// Размер блока данных
		/// Размер блока обязательно должны быть степенями двойки!
		/// По умолчанию равно <see cref="DefaultBlockSize"/>
		/// </param>
		/// <param name="defaultValue">Значение элементов grid-а по умолчанию</param>
		/// <param name="coordinateSystemCode">Код системы проекции</param>
		/// <remarks>
		/// Крайние точки сетки сдвигаются до значений, кратных step
		/// Крайние значения сетки будут выравнены на кратность 2^n
		/// </remarks>
		/// <exception cref="ArgumentException">Переметр step должен быть положительным</exception>
		/// <exception cref="ArgumentException">Переметр blockSize должен быть степенью числа 2</exception>
		public BlockGridF(ExtentD extent, PointD startPoint, double step, int blockSize = DefaultBlockSize, float defaultValue = 0, int coordinateSystemCode = 0)
		{
			if (step <= 0) throw new ArgumentException("step");
			if (!_CheckBlockSize(blockSize))
				throw new ArgumentException("Переметр blockSize должен быть степенью числа 2", "blockSize");
			_BlockSize = blockSize;
			_CurBlockRow = int.MinValue;
			_CurBlockCol = int.MinValue;
			_Step = step;
			_InvStep = 1 / _Step;
			StartPoint = startPoint;
			//Выравниваем на шаг сетки
			//Выравнивание на расчитанное значение блока обязательно
			_StartRow = (int)Math.Round((extent.YMin - startPoint.Y) * _InvStep);
			_StartCol = (int)Math.Round((extent.XMin - startPoint.X) * _InvStep);
			_EndRow = (int)Math.Round((extent.YMax - startPoint.Y) * _InvStep);
			_EndCol = (int)Math.Round((extent.XMax - startPoint.X) * _InvStep);
			BlockProvider = new BlockGridFStorage(_StartRow, _StartCol, _EndRow, _EndCol, blockSize)
			{
				DefaultValue = defaultValue,
				CoordinateSystemCode = coordinateSystemCode,
			};
			_CoordinateSystemCode = coordinateSystemCode;
		}

		public double StepX { get { return _Step; } }
		public double StepY { get { return _Step; } }

		/// <summary>
		/// Текущий размер блока
		/// Размер блока будет задан при конструировании объекта и больше не поменяется
		/// Размер блока всегда кратен степени двойки
		/// </summary>
		public int BlockSize { get { return _BlockSize; } }

		public int CoordinateSystemCode
		{
			get
			{
				// -1 marks the code as not yet known. It is filled from the provider on first
				// read.
				if (_CoordinateSystemCode == -1)
				{
					_CoordinateSystemCode = BlockProvider.GetCoordinateSystemCode();
				}
				return _CoordinateSystemCode;
			}
		}

		/// <summary>
		/// Провайдер блоков, обеспечивающий представление данных как непрерывного массива
		/// </summary>
		public IBlockGridFProvider BlockProvider { get; private set; }

		/// <summary>
		/// Название сетки
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Единицы измерения значений
		/// </summary>
		public string ValueUnits { get; set; }

		public bool IsAutoExpand
		{
			get { return BlockProvider.IsAutoExpand(); }
		}

		/// <summary>
		/// Fast path when the cell is inside the cached block. Any other cell swaps the cached
		/// block first, which may release a modified block to the provider.
		/// </summary>
		public float this[int row, int col]
		{
			get
			{
				int rowGrid = row - _CurBlockRow;
				int colGrid = col - _CurBlockCol;
				if (rowGrid < 0 || rowGrid >= _BlockSize || colGrid < 0 || colGrid >= _BlockSize)
					return _ChangeCurBlockAndGet(row, col);
				return _CurBlock[rowGrid, colGrid];
			}
			set
			{
				int rowGrid = row - _CurBlockRow;
				int colGrid = col - _CurBlockCol;
				if (rowGrid < 0 || rowGrid >= _BlockSize || colGrid < 0 || colGrid >= _BlockSize)
					_ChangeCurBlockAndSet(row, col, value);
				else
				{
					_CurBlock[rowGrid, colGrid] = value;
					_IsModified = true;
				}
			}
		}

		public float this[Pos2I pos]
		{
			get
			{
				return this[pos.Row, pos.Col];
			}
			set
			{
				this[pos.Row, pos.Col] = value;
			}
		}

		/// <summary>
		/// The previous block is handed back before any check, so modifications reach the provider
		/// before a read-only grid throws.
		/// </summary>
		protected void ChangeCurBlock(int row, int col)
		{
			if (_CurBlockRow != int.MinValue)
				BlockProvider.ReleaseBlock(_CurBlockRow, _CurBlockCol, _CurBlock, _IsModified);
			if (_IsModified)
			{
				if (IsReadonly)
					throw new InvalidOperationException();
				_IsModified = false;
			}
			// Masking floors to a multiple of the block size even for negative indices. With block
			// size 32: 37 gives 32, and -5 gives -32.
			_CurBlockRow = row & ~(_BlockSize - 1);
			_CurBlockCol = col & ~(_BlockSize - 1);
			// A block is out of range only if it lies entirely outside the bounds. Partial overlap
			// is allowed.
			if (_CurBlockRow + _BlockSize <= _StartRow || _CurBlockCol + _BlockSize <= _StartCol ||
				_CurBlockRow >= _EndRow || _CurBlockCol >= _EndCol)
			{
				// An auto-expanding provider grows the bounds to cover the whole block. A fixed
				// one rejects the access.
				if (BlockProvider.IsAutoExpand())
					_ExpandBounds(_CurBlockRow, _CurBlockCol, _BlockSize, _BlockSize);
				else
				{
					_CurBlockRow = int.MinValue;
					_CurBlockCol = int.MinValue;
					throw new InvalidOperationException("Индекс вышел за допустимые пределы");
				}
			}
			_CurBlock = BlockProvider.GetBlock(_CurBlockRow, _CurBlockCol);
		}

		private void _ChangeCurBlockAndSet(int row, int col, float value)
		{
			ChangeCurBlock(row, col);
			_CurBlock[row - _CurBlockRow, col - _CurBlockCol] = value;
			_IsModified = true;
		}

		private float _ChangeCurBlockAndGet(int row, int col)
		{
			ChangeCurBlock(row, col);
			return _CurBlock[row - _CurBlockRow, col - _CurBlockCol];
		}

		/// <summary>
		/// True only for 2^x with x from 0 to 32, which the masking in ChangeCurBlock relies on.
		/// </summary>
		private bool _CheckBlockSize(int blockSize)
		{
			int x = 0;
			while ((1 << x) < blockSize && x < DefaultBlockSize)
				x++;
			return (1 << x) == blockSize;
		}

		/// <summary>
		/// Walks every block overlapping the destination window, starting from the aligned block at
		/// or before startRow/startCol. Each block's copy range is clipped to the window. Example
		/// with block size 32, startRow 40 and 30 rows: block row 32 copies i = 8 to 31, and block
		/// row 64 copies i = 0 to 5.
		/// </summary>
		private void _CopyTo(double[,] dest, int startRow, int startCol)
		{
			int numRows = dest.GetLength(0);
			int numCols = dest.GetLength(1);

			int destRow = startRow & ~(_BlockSize - 1);
			int destCol = startCol & ~(_BlockSize - 1);
			for (int r = destRow; r < startRow + numRows; r += _BlockSize)
			{
				for (int c = destCol; c < startCol + numCols; c += _BlockSize)
				{
					if (_CurBlockRow != r || _CurBlockCol != c)
						ChangeCurBlock(r, c);
					int curStartRow = r - startRow;
					int curStartCol = c - startCol;

					int curStartRow1 = 0;
					int curStartCol1 = 0;
					int curEndRow1 = _BlockSize;
					int curEndCol1 = _BlockSize;
					if (curStartRow < 0)
						curStartRow1 = -curStartRow;
					if (curStartCol < 0)
						curStartCol1 = -curStartCol;
					if (curStartRow + curEndRow1 > numRows)
						curEndRow1 = numRows - curStartRow;
					if (curStartCol + curEndCol1 > numCols)
						curEndCol1 = numCols - curStartCol;

					for (int i = curStartRow1; i < curEndRow1; i++)
						for (int j = curStartCol1; j < curEndCol1; j++)
							dest[curStartRow + i, curStartCol + j] = _CurBlock[i, j];
				}
			}
		}

		private void _CopyTo(float[,] dest, int startRow, int startCol)
		{
			int numRows = dest.GetLength(0);
			int numCols = dest.GetLength(1);

			int destRow = startRow & ~(_BlockSize - 1);
			int destCol = startCol & ~(_BlockSize - 1);
			for (int r = destRow; r < startRow + numRows; r += _BlockSize)
				for (int c = destCol; c < startCol + numCols; c += _BlockSize)
				{
					if (_CurBlockRow != r || _CurBlockCol != c)
						ChangeCurBlock(r, c);
					int curStartRow = r - startRow;
					int curStartCol = c - startCol;

					int curStartRow1 = 0;
					int curStartCol1 = 0;
					int curEndRow1 = _BlockSize;
					int curEndCol1 = _BlockSize;
					if (curStartRow < 0)
						curStartRow1 = -curStartRow;
					if (curStartCol < 0)
						curStartCol1 = -curStartCol;
					if (curStartRow + curEndRow1 > numRows)
						curEndRow1 = numRows - curStartRow;
					if (curStartCol + curEndCol1 > numCols)
						curEndCol1 = numCols - curStartCol;

					for (int i = curStartRow1; i < curEndRow1; i++)
						for (int j = curStartCol1; j < curEndCol1; j++)
							dest[curStartRow + i, curStartCol + j] = _CurBlock[i, j];
				}
		}

		/// <summary>
		/// Inverse of _CopyTo with the same block walk and clipping. Values are narrowed to float
		/// and each touched block is loaded through ChangeCurBlock.
		/// </summary>
		private void _CopyFrom(double[,] src, int startRow, int startCol)
		{
			int numRows = src.GetLength(0);
			int numCols = src.GetLength(1);

			int destRow = startRow & ~(_BlockSize - 1);
			int destCol = startCol & ~(_BlockSize - 1);
			for (int r = destRow; r < startRow + numRows; r += _BlockSize)
				for (int c = destCol; c < startCol + numCols; c += _BlockSize)
				{
					if (_CurBlockRow != r || _CurBlockCol != c)
						ChangeCurBlock(r, c);
					int curStartRow = r - startRow;
					int curStartCol = c - startCol;

					int curStartRow1 = 0;
					int curStartCol1 = 0;
					int curEndRow1 = _BlockSize;
					int curEndCol1 = _BlockSize;
					if (curStartRow < 0)
						curStartRow1 = -curStartRow;
					if (curStartCol < 0)
						curStartCol1 = -curStartCol;
					if (curStartRow + curEndRow1 > numRows)
						curEndRow1 = numRows - curStartRow;
					if (curStartCol + curEndCol1 > numCols)
						curEndCol1 = numCols - curStartCol;

					for (int i = curStartRow1; i < curEndRow1; i++)
						for (int j = curStartCol1; j < curEndCol1; j++)
							_CurBlock[i, j] = (float)src[curStartRow + i, curStartCol + j];
					_IsModified = true;
				}
		}

		private void _CopyFrom(float[,] src, int startRow, int startCol)
		{
			int numRows = src.GetLength(0);
			int numCols = src.GetLength(1);

			int destRow = startRow & ~(_BlockSize - 1);
			int destCol = startCol & ~(_BlockSize - 1);
			for (int r = destRow; r < startRow + numRows; r += _BlockSize)
				for (int c = destCol; c < startCol + numCols; c += _BlockSize)
				{
					if (_CurBlockRow != r || _CurBlockCol != c)
						ChangeCurBlock(r, c);
					int curStartRow = r - startRow;
					int curStartCol = c - startCol;

					int curStartRow1 = 0;
					int curStartCol1 = 0;
					int curEndRow1 = _BlockSize;
					int curEndCol1 = _BlockSize;
					if (curStartRow < 0)
						curStartRow1 = -curStartRow;
					if (curStartCol < 0)
						curStartCol1 = -curStartCol;
					if (curStartRow + curEndRow1 > numRows)
						curEndRow1 = numRows - curStartRow;
					if (curStartCol + curEndCol1 > numCols)
						curEndCol1 = numCols - curStartCol;

					for (int i = curStartRow1; i < curEndRow1; i++)
						for (int j = curStartCol1; j < curEndCol1; j++)
							_CurBlock[i, j] = src[curStartRow + i, curStartCol + j];
					_IsModified = true;
				}
		}

		/// <summary>
		/// Bounds snap outward to whole blocks. Example with block size 32, empty bounds, startRow
		/// 5 and 40 rows: start 0 and end ((44 &amp; ~31) + 32) = 64.
		/// </summary>
		private void _ExpandBounds(int startRow, int startCol, int numRows, int numCols)
		{
			int mask = ~(_BlockSize - 1);
			// The 0/0 pair denotes empty bounds, so the requested area replaces them instead of
			// being merged into them.
			if (_StartRow == 0 && _EndRow == 0)
			{
				_StartRow = startRow & mask;
				_StartCol = startCol & mask;
				_EndRow = ((startRow + numRows - 1) & mask) + _BlockSize;
				_EndCol = ((startCol + numCols - 1) & mask) + _BlockSize;
			}
			else
			{
				if (startRow < _StartRow)
					_StartRow = startRow & mask;
				if (startCol < _StartCol)
					_StartCol = startCol & mask;
				if (startRow + numRows > _EndRow)
					_EndRow = ((startRow + numRows - 1) & mask) + _BlockSize;
				if (startCol + numCols > _EndCol)
					_EndCol = ((startCol + numCols - 1) & mask) + _BlockSize;
			}
		}

		///<summary>
		/// Описывающий прямоугольник сетки
		/// границы сетки по X и Y расчитываются в момент вычислений
		/// на основе размера стороны блока и индексов блоков
		///</summary>
		public ExtentD Extent
		{
			get
			{
				// Empty bounds report ExtentD.Empty. This is also the result for non-empty bounds
				// that start and end on row 0.
				if (_StartRow == 0 && _EndRow == 0)
					return ExtentD.Empty;
				return new ExtentD(_StartX + _StartCol * _Step, _StartY + _StartRow * _Step, 
					_StartX + _EndCol * _Step, _StartY + _EndRow * _Step, CoordinateSystemCode);
			}
		}

		///<summary>
		/// Задает и получает начало координат сетки
		/// Координаты начла сетки зависят от шага регулярной сетки и от индекса блока
		///</summary>
		public PointD StartPoint
		{
			get { return new PointD(_StartX, _StartY); }
			set { _StartX = value.X; _StartY = value.Y; }
		}

		/// <summary>
		/// Начальная строка
		/// </summary>
		public int StartRow { get { return _StartRow; } }
		/// <summary>
		/// Начальный столбец
		/// </summary>
		public int StartCol { get { return _StartCol; } }
		/// <summary>
		/// Конечная строка
		/// </summary>
		public int EndRow { get { return _EndRow; } }
		/// <summary>
		/// Конечный столбец
		/// </summary>
		public int EndCol { get { return _EndCol; } }

		public bool IsReadonly
		{
			get { return BlockProvider.IsReadonly(); }
		}

		///<summary>
		/// Восстанавливаем значение в точке point с помошю билинейной интерполяции
		///</summary>
		public float GetBilinear(PointD point)
		{
			// The half-cell shift is there because values sit at cell centres, (row + 0.5) * step
			// as in GetPoint. The four neighbours can span two blocks, and each may trigger a
			// block change.
			double row = (point.Y - _StartY)*_InvStep - 0.5;
			double col = (point.X - _StartX)*_InvStep - 0.5;
			int r0 = (int) Math.Floor(row);
			int c0 = (int) Math.Floor(col);
			row -= r0;
			col -= c0;
			float z00 = this[r0, c0];
			float z01 = this[r0, c0 + 1];
			float z10 = this[r0 + 1, c0];
			float z11 = this[r0 + 1, c0 + 1];
			return
				(float)(((z00 + (z01 - z00) * col) * (1 - row))
				+ ((z10 + (z11 - z10) * col) * row));
		}

		///<summary>
		/// Восстанавливаем значение в точке point по наибольшей площади ячейки (0-го приближения)
		///</summary>
		public float GetNearest(PointD point)
		{
			// Floor, not truncation, so points below or left of the origin map to negative
			// indices.
			int row = (int)Math.Floor((point.Y - _StartY) * _InvStep);
			int col = (int)Math.Floor((point.X - _StartX) * _InvStep);
			return this[row, col];
		}

		///<summary>
		/// Задает значение value с точке point по наибольшей площади ячейки (0-го приближения)
		///</summary>
		public void SetNearest(PointD point, float value)
		{
			int row = (int)Math.Floor((point.Y - _StartY) * _InvStep);
			int col = (int)Math.Floor((point.X - _StartX) * _InvStep);
			this[row, col] = value;
		}

		public int GetRowIndex(PointD point)
		{
			return (int)Math.Floor((point.Y - _StartY) * _InvStep);
		}

		public int GetColIndex(PointD point)
		{
			return (int)Math.Floor((point.X - _StartX) * _InvStep);
		}

		public PointD GetPoint(int row, int col)
		{
			return new PointD(_StartX + (col + 0.5) * _Step, _StartY + (row + 0.5) * _Step);
		}

		/// <summary>
		/// Получить LockedGridF
		/// </summary>
		/// <param name="startRow">Строка, с которой начинаетя запрашиваемый блок</param>
		/// <param name="startCol">Столбец, с которого начинаетя запрашиваемый блок</param>
		/// <param name="numRows">Количество строк в запрашиваемом блоке</param>
		/// <param name="numCols">Количество столбцов в запрашиваемом блоке</param>
		/// <param name="lockMode">Режим блокировки</param>
		/// <returns>Заблокированная сетка</returns>
		/// <remarks>До вызова <see cref="Unlock"/> запрашивать доступ к этой же Grid нельзя</remarks>
		public LockedGridF Lock(int startRow, int startCol, int numRows, int numCols, GridLockMode lockMode = GridLockMode.ReadWrite)
		{
			// Bounds are only expanded for WriteDirty. Other modes on an auto-expanding grid read
			// outside the bounds without growing them.
			if (numRows < 0 || numCols < 0)
				throw new ArgumentOutOfRangeException();
			// Проверяем границы запрашиваемого блока
			if (startRow < _StartRow || startCol < _StartCol || startRow + numRows > _EndRow || startCol + numCols > _EndCol)
			{
				if (BlockProvider.IsAutoExpand())
				{
					// Если выделенный провайдер разрешает расширяться, расширяемся
					// Если запрошен режим чтения, то расширяться не будем
					if (lockMode == GridLockMode.WriteDirty)
						_ExpandBounds(startRow, startCol, numRows, numCols);
				}
				else 
					throw new InvalidOperationException("Область вышла за допустимые пределы");
			}
			// Если блок запрошен "правильный", то используем его в качестве буферного,
			// иначе выделяем новый массив и заполняем его относительно навешанного на нас блока
			PointD newStartPoint = new PointD(_StartX + _Step * startCol, _StartY + _Step * startRow);
			// A request for exactly one aligned block shares the cached block array itself, so
			// writes go straight into it. Unlock then has nothing to copy.
			if (numRows == _BlockSize && numCols == _BlockSize && (startRow & (_BlockSize - 1)) == 0 && (startCol & (_BlockSize - 1)) == 0)
			{
				// Запрошен блок точно на наши границы, проверяем, не сидим ли мы уже на нем
				if (_CurBlockRow != startRow || _CurBlockCol != startCol)
					ChangeCurBlock(startRow, startCol);
				
				if (lockMode != GridLockMode.ReadOnly && !IsReadonly)
					_IsModified = true;
				return new LockedGridF(this, _CurBlock, newStartPoint, _Step, _Step, lockMode == GridLockMode.ReadOnly);
			}

			// Any other window gets a private copy, which Unlock writes back unless it is
			// read-only.
			float[,] buf = new float[numRows, numCols];
			// Если стоит WriteDirty, то заполнять ненужно - затрём
			if (lockMode != GridLockMode.WriteDirty)
			{
				_CopyTo(buf, startRow, startCol);
			}
			return new LockedGridF(this, buf, newStartPoint, _Step, _Step, lockMode == GridLockMode.ReadOnly);
		}

		/// <summary>
		/// Разблокировать сетку
		/// </summary>
		/// <param name="lockedGrid">Блок сетки, полученный через Lock</param>
		public void Unlock(LockedGridF lockedGrid)
		{
			// Проверяем не забыли блокировать...
			if (lockedGrid.Owner != this)
				throw new Exception();
			// Вычисляем файловые индексы блока
			PointD blockStart = lockedGrid.GetPoint(0, 0);
			// GetPoint(0, 0) is a cell centre, so flooring it recovers the original start indices
			// without rounding drift.
			var startRow = GetRowIndex(blockStart);
			var startCol = GetColIndex(blockStart);
			int numRows = lockedGrid.EndRow;
			int numCols = lockedGrid.EndCol;
			// This matches the shared-block case in Lock. The cached block must still be the same
			// one, or the lock's array no longer belongs to this grid.
			if (numRows == _BlockSize && numCols == _BlockSize && (startRow & (_BlockSize - 1)) == 0 && (startCol & (_BlockSize - 1)) == 0)
			{
				// Если этот блок - наш "буферный", то ничего не делаем - разблокировка блока будет при смене блока или диспозе грида
				if (_CurBlockRow != startRow || _CurBlockCol != startCol)
				{
					// Эта сетка не сидела ни над одной из областей, но блокнулась
					//Этого быть не должно!
					throw new Exception();
				}
			}
			else if (!lockedGrid.IsReadonly)
			{
				_CopyFrom(lockedGrid.Data, startRow, startCol);
			}
		}

		public Grid ToGrid(int startRow, int startCol, int numRows, int numCols)
		{
			// Проверяем границы запрашиваемого блока
			if (startRow < _StartRow || startCol<_StartCol || startRow + numRows > _EndRow || startCol + numCols > _EndCol)
			{
				if (!BlockProvider.IsAutoExpand())
					throw new InvalidOperationException("Область вышла за допустимые пределы");
			}
			double[,] buf = new double[numRows, numCols];
			_CopyTo(buf, startRow, startCol);
			PointD newStartPoint = new PointD(_StartX + _Step*startCol, _StartY + _Step*startRow);
			return new Grid(buf, newStartPoint, _Step, _Step, CoordinateSystemCode);
		}

		public GridF ToGridF(int startRow, int startCol, int numRows, int numCols)
		{
			// Проверяем границы запрашиваемого блока
			if (startRow < _StartRow || startCol < _StartCol || startRow + numRows > _EndRow || startCol + numCols > _EndCol)
			{
				if (!BlockProvider.IsAutoExpand())
					throw new InvalidOperationException("Область вышла за допустимые пределы");
			}
			float[,] buf = new float[numRows, numCols];
			_CopyTo(buf, startRow, startCol);
			PointD newStartPoint = new PointD(_StartX + _Step * startCol, _StartY + _Step * startRow);
			return new GridF(buf, newStartPoint, _Step, _Step, CoordinateSystemCode);
		}

		public override string ToString()
		{
			string result = string.Format("Step={0}; BlockSize={1}", _Step, BlockSize);
			if (BlockProvider.IsReadonly())
				result += "; Readonly";
			if (CoordinateSystemCode != 0)
				result += string.Format("; epsg:{0}", CoordinateSystemCode);
			result += string.Format("; {0}", BlockProvider);
			return result;
		}

		#region Explicit interface implementations

		double IGrid.this[int row, int col]
		{
			get { return this[row, col]; }
			set { this[row, col] = (float)value; }
		}

		double IGrid.this[Pos2I pos]
		{
			get { return this[pos.Row, pos.Col]; }
			set { this[pos.Row, pos.Col] = (float)value; }
		}

		double IGrid.GetBilinear(PointD point)
		{
			return GetBilinear(point);
		}

		double IGrid.GetNearest(PointD point)
		{
			return GetNearest(point);
		}

		void IGrid.SetNearest(PointD point, double value)
		{
			SetNearest(point, (float)value);
		}

		/// <summary>
		/// LockedGrid is not supported. Use the float Lock and Unlock overloads instead.
		/// </summary>
		LockedGrid IGrid.Lock(int startRow, int startCol, int numRows, int numCols, GridLockMode lockMode)
		{
			throw new NotSupportedException();
		}

		void IGrid.Unlock(LockedGrid lockedGrid)
		{
			throw new NotSupportedException();
		}

		#endregion

		/// <summary>
		/// Releases the cached block to the provider first, then the provider itself.
		/// </summary>
		public void Dispose()
		{
			if (_CurBlockRow != int.MinValue)
			{
				BlockProvider.ReleaseBlock(_CurBlockRow, _CurBlockCol, _CurBlock, _IsModified);
				_CurBlockRow = int.MinValue;
				_CurBlockCol = int.MinValue;
				_IsModified = false;
			}
			IDisposable df = BlockProvider as IDisposable;
			if (df != null)
				df.Dispose();
		}

		private int _CoordinateSystemCode = -1;

		#region OBSOLETE

		/// <summary>
		/// Устаревшее свойство для задания/получения значения элементов grid-а по умолчанию
		/// </summary>
		[Obsolete]
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		public float DefaultValue { get; set; }
		/// <summary>
		/// Устаревшее свойство для получения шага по X
		/// </summary>
		[Obsolete("Заменить на StepX")]
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		public double ScaleX { get { return _Step; } }
		/// <summary>
		/// Устаревшее свойство для получения шага по Y
		/// </summary>
		[Obsolete("Заменить на StepX")]
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		public double ScaleY { get { return _Step; } }

		#endregion
	}
}
