using System;
using System.Drawing;
using System.IO;
using Cylevo.InterMap.GeoTiff;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Geometry.Exceptions;
using Cylevo.InterMap.Grids.Implementation;
using Cylevo.InterMap.Utilities;

namespace Cylevo.InterMap.Grids
{
    /// <summary>
    /// Регулярная сетка значений двойной точности, целиком хранящаяся в памяти.
    /// Данные хранятся как [строка, столбец]; строка 0 лежит у StartPoint.Y, столбец 0 - у StartPoint.X.
    /// </summary>
    public class Grid : IGrid, IGridF
    {
        private double[,] _Data;
        private double _StartX, _StartY;
        private double _StepX = 1, _StepY = 1;
        private double _MinValue, _MaxValue;
        private bool _IsStatisticsValid;

        #region Конструкторы

        /// <summary>
        /// Создает сетку заданного размера (Width - число столбцов, Height - число строк) с шагом 1 от начала координат.
        /// </summary>
        public Grid(Size size)
            : this(new double[size.Height, size.Width])
        {
        }

        /// <summary>
        /// Создает сетку заданного размера в заданной системе координат.
        /// </summary>
        public Grid(Size size, int coordinateSystemCode)
            : this(new double[size.Height, size.Width])
        {
            CoordinateSystemCode = coordinateSystemCode;
        }

        /// <summary>
        /// Создает сетку заданного размера, растянутую между углами startPoint и endPoint.
        /// </summary>
        public Grid(Size size, PointD startPoint, PointD endPoint, int coordinateSystemCode)
            : this(new double[size.Height, size.Width], startPoint, endPoint, coordinateSystemCode)
        {
        }

        /// <summary>
        /// Создает сетку на массиве данных с шагом 1 от начала координат. Массив не копируется.
        /// </summary>
        public Grid(double[,] data)
            : this(data, new PointD(0, 0), 1, 1, 0)
        {
        }

        /// <summary>
        /// Создает сетку на массиве данных с заданным левым нижним углом и шагами. Массив не копируется.
        /// </summary>
        public Grid(double[,] data, PointD startPoint, double stepX, double stepY, int coordinateSystemCode = 0)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            _Data = data;
            _StartX = startPoint.X;
            _StartY = startPoint.Y;
            _StepX = stepX;
            _StepY = stepY;
            CoordinateSystemCode = coordinateSystemCode;
        }

        /// <summary>
        /// Создает сетку на массиве данных, покрывающую экстент. Массив не копируется.
        /// </summary>
        public Grid(double[,] data, ExtentD extent, int coordinateSystemCode)
            : this(data, new PointD(extent.XMin, extent.YMin), new PointD(extent.XMax, extent.YMax), coordinateSystemCode)
        {
        }

        /// <summary>
        /// Создает сетку на массиве данных, растянутую между углами startPoint и endPoint. Массив не копируется.
        /// </summary>
        public Grid(double[,] data, PointD startPoint, PointD endPoint, int coordinateSystemCode)
            : this(data, startPoint, 1, 1, coordinateSystemCode)
        {
            EndPoint = endPoint;
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Возвращает или устанавливает массив данных сетки [строка, столбец]
        /// </summary>
        public double[,] Data
        {
            get { return _Data; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                _Data = value;
                _IsStatisticsValid = false;
            }
        }

        /// <summary>
        /// Число столбцов
        /// </summary>
        public int Width
        {
            get { return _Data.GetLength(1); }
        }

        /// <summary>
        /// Число строк
        /// </summary>
        public int Height
        {
            get { return _Data.GetLength(0); }
        }

        /// <summary>
        /// Размер сетки в ячейках
        /// </summary>
        public Size Size
        {
            get { return new Size(Width, Height); }
        }

        /// <summary>
        /// Возвращает или устанавливает левый нижний угол сетки. Шаги при этом не меняются.
        /// </summary>
        public PointD StartPoint
        {
            get { return new PointD(_StartX, _StartY); }
            set
            {
                _StartX = value.X;
                _StartY = value.Y;
            }
        }

        /// <summary>
        /// Возвращает или устанавливает правый верхний угол сетки. Установка пересчитывает шаги.
        /// </summary>
        public PointD EndPoint
        {
            get { return new PointD(_StartX + Width * _StepX, _StartY + Height * _StepY); }
            set
            {
                _StepX = (value.X - _StartX) / Width;
                _StepY = (value.Y - _StartY) / Height;
            }
        }

        /// <summary>
        /// Шаг сетки по X
        /// </summary>
        public double StepX
        {
            get { return _StepX; }
            set { _StepX = value; }
        }

        /// <summary>
        /// Шаг сетки по Y
        /// </summary>
        public double StepY
        {
            get { return _StepY; }
            set { _StepY = value; }
        }

        /// <summary>
        /// Шаг сетки по X
        /// </summary>
        [Obsolete("Заменить на StepX")]
        public double ScaleX
        {
            get { return _StepX; }
        }

        /// <summary>
        /// Шаг сетки по Y
        /// </summary>
        [Obsolete("Заменить на StepY")]
        public double ScaleY
        {
            get { return _StepY; }
        }

        /// <summary>
        /// Система координат сетки (0 - условная)
        /// </summary>
        public int CoordinateSystemCode { get; set; }

        /// <summary>
        /// Название сетки
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Единицы измерения значений
        /// </summary>
        public string ValueUnits { get; set; }

        /// <summary>
        /// Флаг сетки только для чтения
        /// </summary>
        public bool IsReadonly { get; protected set; }

        /// <summary>
        /// Сетка в памяти не расширяется
        /// </summary>
        public bool IsAutoExpand
        {
            get { return false; }
        }

        public int StartRow
        {
            get { return 0; }
        }

        public int StartCol
        {
            get { return 0; }
        }

        public int EndRow
        {
            get { return Height; }
        }

        public int EndCol
        {
            get { return Width; }
        }

        /// <summary>
        /// Протяженность сетки
        /// </summary>
        public ExtentD Extent
        {
            get { return new ExtentD(StartPoint, EndPoint, CoordinateSystemCode); }
        }

        /// <summary>
        /// Минимальное значение сетки (без учета NaN). После изменения данных нужно вызвать <see cref="SetModified"/>.
        /// </summary>
        public double MinValue
        {
            get
            {
                _UpdateStatistics();
                return _MinValue;
            }
        }

        /// <summary>
        /// Максимальное значение сетки (без учета NaN). После изменения данных нужно вызвать <see cref="SetModified"/>.
        /// </summary>
        public double MaxValue
        {
            get
            {
                _UpdateStatistics();
                return _MaxValue;
            }
        }

        #endregion

        #region Индексаторы

        /// <summary>
        /// Возвращает или устанавливает значение сетки по индексу строки и столбца
        /// </summary>
        public double this[int row, int col]
        {
            get { return _Data[row, col]; }
            set { _Data[row, col] = value; }
        }

        /// <summary>
        /// Возвращает или устанавливает значение сетки по позиции
        /// </summary>
        public double this[Pos2I pos]
        {
            get { return _Data[pos.Row, pos.Col]; }
            set { _Data[pos.Row, pos.Col] = value; }
        }

        #endregion

        #region Методы

        /// <summary>
        /// Отмечает, что данные сетки изменены: MinValue и MaxValue будут вычислены заново.
        /// </summary>
        public void SetModified()
        {
            _IsStatisticsValid = false;
        }

        /// <summary>
        /// Возвращает значение в точке с билинейной интерполяцией по центрам ячеек.
        /// У краев сетки недостающие соседи заменяются крайними ячейками.
        /// </summary>
        /// <exception cref="PositionOutOfRangeException">Точка вне экстента сетки</exception>
        public double GetBilinear(PointD point)
        {
            double? value = ((IGrid)this).TryGetBilinear(point.X, point.Y);
            if (value == null)
                throw new PositionOutOfRangeException(GetRowIndex(point), GetColIndex(point), this);
            return value.Value;
        }

        /// <summary>
        /// Возвращает значение ячейки, содержащей точку
        /// </summary>
        /// <exception cref="PositionOutOfRangeException">Точка вне сетки</exception>
        public double GetNearest(PointD point)
        {
            int row = GetRowIndex(point);
            int col = GetColIndex(point);
            _CheckPosition(row, col);
            return _Data[row, col];
        }

        /// <summary>
        /// Устанавливает значение ячейки, содержащей точку
        /// </summary>
        /// <exception cref="PositionOutOfRangeException">Точка вне сетки</exception>
        public void SetNearest(PointD point, double value)
        {
            int row = GetRowIndex(point);
            int col = GetColIndex(point);
            _CheckPosition(row, col);
            _Data[row, col] = value;
        }

        public int GetRowIndex(PointD point)
        {
            return (int)Math.Floor((point.Y - _StartY) / _StepY);
        }

        public int GetColIndex(PointD point)
        {
            return (int)Math.Floor((point.X - _StartX) / _StepX);
        }

        /// <summary>
        /// Возвращает центр ячейки
        /// </summary>
        public PointD GetPoint(int row, int col)
        {
            return new PointD(_StartX + (col + 0.5) * _StepX, _StartY + (row + 0.5) * _StepY);
        }

        /// <summary>
        /// Блокирует область сетки и возвращает её копию. Изменения копии записываются обратно при <see cref="Unlock(LockedGrid)"/>
        /// (кроме режима ReadOnly).
        /// </summary>
        public LockedGrid Lock(int startRow, int startCol, int numRows, int numCols, GridLockMode lockMode = GridLockMode.ReadWrite)
        {
            if (numRows < 0 || numCols < 0)
                throw new ArgumentOutOfRangeException();
            if (startRow < 0 || startCol < 0 || startRow + numRows > Height || startCol + numCols > Width)
                throw new InvalidOperationException("Область вышла за допустимые пределы");
            var data = new double[numRows, numCols];
            // WriteDirty не читает данные: вызывающий заполняет все ячейки сам
            if (lockMode != GridLockMode.WriteDirty)
                _CopyTo(data, startRow, startCol);
            var start = new PointD(_StartX + _StepX * startCol, _StartY + _StepY * startRow);
            return new LockedGrid(this, data, start, _StepX, _StepY, lockMode == GridLockMode.ReadOnly, CoordinateSystemCode);
        }

        /// <summary>
        /// Снимает блокировку, записывая данные заблокированной области в сетку.
        /// </summary>
        public void Unlock(LockedGrid lockedGrid)
        {
            if (!ReferenceEquals(lockedGrid.Owner, this))
                throw new ArgumentException("Сетка заблокирована другим объектом", "lockedGrid");
            if (lockedGrid.IsReadonly)
                return;
            // Начало области восстанавливается по центру её первой ячейки
            var start = lockedGrid.GetPoint(0, 0);
            int startRow = GetRowIndex(start);
            int startCol = GetColIndex(start);
            var src = lockedGrid.Data;
            for (int r = 0; r < src.GetLength(0); r++)
                for (int c = 0; c < src.GetLength(1); c++)
                    _Data[startRow + r, startCol + c] = src[r, c];
            _IsStatisticsValid = false;
        }

        /// <summary>
        /// Возвращает копию области сетки
        /// </summary>
        public Grid ToGrid(int startRow, int startCol, int numRows, int numCols)
        {
            var data = new double[numRows, numCols];
            _CopyTo(data, startRow, startCol);
            var start = new PointD(_StartX + _StepX * startCol, _StartY + _StepY * startRow);
            return new Grid(data, start, _StepX, _StepY, CoordinateSystemCode) { Name = Name, ValueUnits = ValueUnits };
        }

        /// <summary>
        /// Возвращает копию области сетки. Значения приводятся к float.
        /// </summary>
        public GridF ToGridF(int startRow, int startCol, int numRows, int numCols)
        {
            var data = new float[numRows, numCols];
            for (int r = 0; r < numRows; r++)
                for (int c = 0; c < numCols; c++)
                    data[r, c] = (float)_Data[startRow + r, startCol + c];
            var start = new PointD(_StartX + _StepX * startCol, _StartY + _StepY * startRow);
            return new GridF(data, start, _StepX, _StepY, CoordinateSystemCode) { Name = Name, ValueUnits = ValueUnits };
        }

        /// <summary>
        /// Возвращает полную копию сетки
        /// </summary>
        public Grid Clone()
        {
            return ToGrid(0, 0, Height, Width);
        }

        /// <summary>
        /// Сохраняет сетку в файл формата Golden Software Surfer 6
        /// </summary>
        public void SaveAsGSSurfer(string fileName)
        {
            using (var stream = File.Create(fileName))
            {
                GsSurfer6Encoder.Default.Encode(this, stream);
            }
        }

        /// <summary>
        /// Сохраняет сетку в файл формата Golden Software Surfer 6
        /// </summary>
        public static void SaveAsGSSurfer(string fileName, GridF grid)
        {
            using (var stream = File.Create(fileName))
            {
                GsSurfer6Encoder.Default.Encode(grid, stream);
            }
        }

        /// <summary>
        /// Загружает сетку из файла. Формат (Golden Software Surfer 6 или GeoTIFF) определяется по сигнатуре файла.
        /// </summary>
        public static Grid Load(string fileName)
        {
            uint signature = FileSignatureHelper.TryGetSignature(fileName);
            if (FileSignatureHelper.IsGSSurfer6Signature(signature))
            {
                using (var stream = File.OpenRead(fileName))
                {
                    return GsSurfer6Encoder.Default.DecodeAsGrid(stream);
                }
            }
            if (FileSignatureHelper.IsTiffSignature(signature))
            {
                return GeoTiffDecoder.Default.LoadGeoTiffAsGrid(fileName);
            }
            throw new NotSupportedException(string.Format("Формат файла {0} не поддерживается", fileName));
        }

        public override string ToString()
        {
            var result = string.Format("{0}x{1}; StepX={2}; StepY={3}", Height, Width, _StepX, _StepY);
            if (CoordinateSystemCode != 0)
                result += string.Format("; epsg:{0}", CoordinateSystemCode);
            return result;
        }

        private void _CopyTo(double[,] dest, int startRow, int startCol)
        {
            for (int r = 0; r < dest.GetLength(0); r++)
                for (int c = 0; c < dest.GetLength(1); c++)
                    dest[r, c] = _Data[startRow + r, startCol + c];
        }

        private void _CheckPosition(int row, int col)
        {
            if (row < 0 || col < 0 || row >= Height || col >= Width)
                throw new PositionOutOfRangeException(row, col, this);
        }

        private void _UpdateStatistics()
        {
            if (_IsStatisticsValid)
                return;
            GridOp.MinMax(this, out _MinValue, out _MaxValue);
            _IsStatisticsValid = true;
        }

        #endregion

        #region IGridF

        float IGridF.this[int row, int col]
        {
            get { return (float)_Data[row, col]; }
            set { _Data[row, col] = value; }
        }

        float IGridF.this[Pos2I pos]
        {
            get { return (float)_Data[pos.Row, pos.Col]; }
            set { _Data[pos.Row, pos.Col] = value; }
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
    }
}
