using System;
using System.Linq;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;
using BitMiracle.LibTiff.Classic;

namespace Cylevo.InterMap.GeoTiff {
	internal class GeoTiffBlockGridProvider : GeoTiffDecoder, IBlockGridFProvider, IDisposable {

		public GeoTiffBlockGridProvider(string fileName, int channel = 0) {
			_Tiff = Tiff.Open(fileName, "r");
			try {

			// читаем битность и формат пикселей
			_BitsPerSample = _Tiff.GetField(TiffTag.BITSPERSAMPLE)[0].ToInt();
			_SampleFormat = ReadSampleFormat(_Tiff);

			// только блочные файлы
			if (!_Tiff.IsTiled()) {
				throw new NotSupportedException("Не поддерживаются не блочные GeoTIFF файлы");
			}

			// размер блока
			_BlockSize = _Tiff.GetField(TiffTag.TILEWIDTH)[0].ToInt();

			// проверка размера блока
			if (_Tiff.GetField(TiffTag.TILELENGTH)[0].ToInt() != _BlockSize) {
				throw new NotSupportedException("Не поддерживаются GeoTIFF файлы с неквадратными блоками");
			}

			// вычисление log2 размера блока
			_BlockSizeLog2 = _Log2(_BlockSize);

			// проверка, что размер блока степень 2
			if ((1 << _BlockSizeLog2) != _BlockSize) {
				throw new NotSupportedException("Размер блока должен быть степенью числа 2");
			}

			// буфер для чтения
			var packedBufferSize = _Tiff.TileSize();
			_Buffer = new byte[packedBufferSize];

			// ширина и высота растра в пикселях
			_Width = _Tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
			_Height = _Tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();

			// канал данных
			_Channel = channel;
			
			// количество каналов в записи - если их больше одного, то
			// при чтении данных их будет надо перемещать
			_SamplesPerPixel = ReadSamplesPerPixel(_Tiff);

			// вычисление числа блоков в файле - во-первых,
			// размер растра может не быть кратен размеру блока
			var imageWidth = _Tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
			var imageHeight = _Tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
			_NumBlockRows = (int)Math.Ceiling(imageHeight / (double)_BlockSize);
			var numBlockCols = (int)Math.Ceiling(imageWidth / (double)_BlockSize);
			_Blocks = new float[_NumBlockRows, numBlockCols][,];

			// чтение заголовка GeoTIFF
			var geoTiffDictionary = ReadGetKeyDirectoryTag(_Tiff);
			if (geoTiffDictionary != null) {
				// чтение данных файла GeoTIFF
				var geoTiffPixelScale = ReadGeoTiffModelPixelScaleField(_Tiff);
				var geoTiffTiePointArray = ReadGeoTiffModelTiePoints(_Tiff);

				// обработка данных
				var geoTiffModelType = (GeoTiffModelType)geoTiffDictionary[GeoTiffKey.GTModelTypeGeoKey];
				if (geoTiffModelType == GeoTiffModelType.Geographic) {
					_CoordinateSystemCode = (int)geoTiffDictionary[GeoTiffKey.GeographicTypeGeoKey];
				} else if (geoTiffModelType == GeoTiffModelType.Projected) {
					_CoordinateSystemCode = (int)geoTiffDictionary[GeoTiffKey.ProjectedCSTypeGeoKey];
				} else {
					throw new NotSupportedException(
						"Типы систем координат кроме ModelTypeProjected и ModelTypeGeographic не поддерживаются"
					);
				}

				if (geoTiffTiePointArray.Length > 1) {
					throw new NotSupportedException("Не поддерживаются GeoTIFF файлы, содержащие более одной точки привязки");
				}

				if (geoTiffTiePointArray.Length < 1) {
					throw new NotSupportedException("Не поддерживаются GeoTIFF файлы без точки привязки");
				}

				// берём поэтому единственную точку
				var geoTiffTiePoint = geoTiffTiePointArray.Single();

				// не поддерживается привязка к точкам, отличным от верхнего левого пикселя
				if (geoTiffTiePoint.I != 0 || geoTiffTiePoint.J != 0) {
					throw new NotSupportedException("Не поддерживаются GeoTIFF с привязкой к точке, отличной от (0, 0)");
				}

				// не поддерживается 3-мерная привязка
				if (geoTiffTiePoint.K != 0 || geoTiffTiePoint.Z != 0) {
					throw new NotSupportedException("Не поддерживаются GeoTIFF с привязкой к трёхмерной точке");
				}

				// считывание шага сетки и проверка равенства шагов по X и Y
				_Step = geoTiffPixelScale[0];
				if (Math.Abs(_Step - geoTiffPixelScale[1]) > SQUARE_STEP_TOLERANCE * _Step) {
					throw new NotSupportedException($"Шаг сетки по X ({_Step}) отличается от шага сетки по Y {geoTiffPixelScale[1]}");
				}

				/*
				 * вычисление начальной точки
				 * 
				 * Дело в том, что мы к верхней левой точке geoTiffTiePoint "приложили" пиксель (пиксель GeoTIFF
				 * интерпретируется как прямоугольник, лежащий справа и снизу от указанной точки), а чтобы работать
				 * с узлами, мы должны от края пикселя перейти к центру.
				 */
				if (IsInvertY) {
					_StartPoint = new PointD(
						geoTiffTiePoint.X - _Step * 0.5,
						geoTiffTiePoint.Y - _Step * (_NumBlockRows * _BlockSize - 0.5)
					);
				} else {
					_StartPoint = new PointD(geoTiffTiePoint.X - _Step * 0.5, geoTiffTiePoint.Y - _Step * 0.5);
				}

				// единицы измерения высоты
				LinearUnit verticalUnit;
				object verticalUnitObj;
				if (geoTiffDictionary.TryGetValue(GeoTiffKey.VerticalUnitsGeoKey, out verticalUnitObj)) {
					verticalUnit = (LinearUnit)verticalUnitObj;
				} else {
					verticalUnit = LinearUnit.Meter;
				}

				var verticalUnitsPerMeter = verticalUnit.UnitsPerMeter();

				/*
				 * Коэффициент масштабирования вертикальных единиц (часто используется как раз для плавающих значений).
				 * Третий элемент массива равен 0 у двумерных файлов (по спецификации GeoTIFF, так пишет GDAL) -
				 * тогда масштаба нет.
				 */
				var tags = _Tiff.GetField(TiffTag.GEOTIFF_MODELPIXELSCALETAG);
				if (tags != null) {
					var ar = tags[1].ToDoubleArray();
					if (ar[2] != 0) {
						verticalUnitsPerMeter *= ar[2];
					}
				}

				// для большинства GeoTIFF файлов это будет 1
				_Scale = verticalUnitsPerMeter;
			} else {
				// не указан - ставим какой есть
				_Step = 1.0;

				// данные считаем безразмерными
				_Scale = 1.0;
			}
			} catch {
				_Tiff?.Close();
				throw;
			}
		}

		public float[,] GetBlock(int startRow, int startCol) {

			/*
			 * переведём координаты начала блока в координаты блока в его файле, для этого
			 * достаточно сократить их на размер блока
			 */
			var blockRow = startRow >> _BlockSizeLog2;
			var blockCol = startCol >> _BlockSizeLog2;

			// если ось Y инвертирована, то номер строки блоков в файле считается с другого конца
			if (IsInvertY) {
				blockRow = _NumBlockRows - 1 - blockRow;
			}

			// а блок загружен?
			if (_Blocks[blockRow, blockCol] == null) {

				lock (_Sync) {

					// повторная проверка - блок мог быть загружен другим потоком
					if (_Blocks[blockRow, blockCol] == null) {

						_Tiff.ReadTile(_Buffer, 0, blockCol << _BlockSizeLog2, blockRow << _BlockSizeLog2, 0, 0);

						// перекодировка тайла
						if ((_SampleFormat == TiffSampleFormat.Uint || _SampleFormat == 0) && _BitsPerSample == 8 && IsInvertY) {
							// формат - без знака, 8 бит
							_Blocks[blockRow, blockCol] = _ReadBlockByteInvertY(_Buffer);
						} else if ((_SampleFormat == TiffSampleFormat.Uint || _SampleFormat == 0) && _BitsPerSample == 8) {
							// формат - без знака, 8 бит
							_Blocks[blockRow, blockCol] = _ReadBlockByte(_Buffer);
						} else if (_SampleFormat == TiffSampleFormat.Int && _BitsPerSample == 16 && IsInvertY) {
							// формат - со знаком, 16 бит
							_Blocks[blockRow, blockCol] = _ReadBlockInt16InvertY(_Buffer);
						} else if (_SampleFormat == TiffSampleFormat.Int && _BitsPerSample == 16) {
							// формат - со знаком, 16 бит
							_Blocks[blockRow, blockCol] = _ReadBlockInt16(_Buffer);
						} else if (_SampleFormat == TiffSampleFormat.Int && _BitsPerSample == 32 && IsInvertY) {
							// формат - со знаком, 32 бит
							_Blocks[blockRow, blockCol] = _ReadBlockInt32InvertY(_Buffer);
						} else if (_SampleFormat == TiffSampleFormat.Int && _BitsPerSample == 32) {
							// формат - со знаком, 32 бит
							_Blocks[blockRow, blockCol] = _ReadBlockInt32(_Buffer);
						} else if (_SampleFormat == TiffSampleFormat.Uint && _BitsPerSample == 32 && IsInvertY) {
							// формат - без знака, 32 бит
							_Blocks[blockRow, blockCol] = _ReadBlockUInt32InvertY(_Buffer);
						} else if (_SampleFormat == TiffSampleFormat.Uint && _BitsPerSample == 32) {
							// формат - без знака, 32 бит
							_Blocks[blockRow, blockCol] = _ReadBlockUInt32(_Buffer);
						} else if (_SampleFormat == TiffSampleFormat.IEEEFP && _BitsPerSample == 32 && IsInvertY) {
							// формат - плавающий, 32 бит
							_Blocks[blockRow, blockCol] = _ReadBlockFloatInvertY(_Buffer);
						} else if (_SampleFormat == TiffSampleFormat.IEEEFP && _BitsPerSample == 32) {
							// формат - плавающий, 32 бит
							_Blocks[blockRow, blockCol] = _ReadBlockFloat(_Buffer);
						} else {
							// другие комбинации SampleFormat и BitsPerSample не поддерживаются
							throw new NotSupportedException($"Формат {_SampleFormat} не поддерживается с битностью {_BitsPerSample}");
						}
					}
				}
			}

			return _Blocks[blockRow, blockCol];
		}

		public void ReleaseBlock(int startRow, int startCol, float[,] blockData, bool isModified) {

			// данные только для чтения
			if (isModified) {
				throw new InvalidOperationException();
			}
		}

		public void GetBounds(out int startRow, out int startCol, out int endRow, out int endCol) {

			// по горизонтали спорных моментов нет
			startCol = 0;
			endCol = _Width;

			// по вертикали - зависит от IsInvertY
			if (IsInvertY) {
				startRow = (_NumBlockRows * _BlockSize) - _Height;
			} else {
				startRow = 0;
			}

			endRow = startRow + _Height;
		}

		public int GetBlockSize() {
			return _BlockSize;
		}

		public bool IsReadonly() {
			return true;
		}

		public bool IsAutoExpand() {
			return false;
		}

		public bool IsConcurrent() {
			return true;
		}

		public void SetConcurrent(bool isConcurrent = true) {
		}

		public PointD GetStartPoint() {
			return _StartPoint;
		}

		public int GetCoordinateSystemCode() {
			return _CoordinateSystemCode;
		}

		public double GetStep() {
			return _Step;
		}

		public object GetSyncRoot() {
			return _Sync;
		}

		public void Close() {
			_Tiff.Close();
		}

		void IDisposable.Dispose() {
			Close();
		}

		private float[,] _ReadBlockByte(byte[] buffer) {
			int k = _Channel;
			int delta = _SamplesPerPixel;
			float[,] array = new float[_BlockSize, _BlockSize];
			for (int i = 0; i < _BlockSize; i++) {
				for (int j = 0; j < _BlockSize; j++) {
					array[i, j] = buffer[k];
					k += delta;
				}
			}

			if (_Scale != 1.0) {
				_Mul(array, _Scale);
			}

			return array;
		}

		private float[,] _ReadBlockInt16(byte[] buffer) {
			int k = _Channel * 2;
			int delta = _SamplesPerPixel * 2;
			float[,] array = new float[_BlockSize, _BlockSize];
			for (int i = 0; i < _BlockSize; i++) {
				for (int j = 0; j < _BlockSize; j++) {
					array[i, j] = BitConverter.ToInt16(buffer, k);
					k += delta;
				}
			}

			if (_Scale != 1.0) {
				_Mul(array, _Scale);
			}

			return array;
		}

		private float[,] _ReadBlockInt32(byte[] buffer) {
			int k = _Channel * 4;
			int delta = _SamplesPerPixel * 4;
			float[,] array = new float[_BlockSize, _BlockSize];
			for (int i = 0; i < _BlockSize; i++) {
				for (int j = 0; j < _BlockSize; j++) {
					array[i, j] = BitConverter.ToInt32(buffer, k);
					k += delta;
				}
			}

			if (_Scale != 1.0) {
				_Mul(array, _Scale);
			}

			return array;
		}

		private float[,] _ReadBlockUInt32(byte[] buffer) {
			int k = _Channel * 4;
			int delta = _SamplesPerPixel * 4;
			float[,] array = new float[_BlockSize, _BlockSize];
			for (int i = 0; i < _BlockSize; i++) {
				for (int j = 0; j < _BlockSize; j++) {
					array[i, j] = BitConverter.ToUInt32(buffer, k);
					k += delta;
				}
			}

			if (_Scale != 1.0) {
				_Mul(array, _Scale);
			}

			return array;
		}

		private float[,] _ReadBlockFloat(byte[] buffer) {
			int k = _Channel * 4;
			int delta = _SamplesPerPixel * 4;
			float[,] array = new float[_BlockSize, _BlockSize];
			for (int i = 0; i < _BlockSize; i++) {
				for (int j = 0; j < _BlockSize; j++) {
					array[i, j] = BitConverter.ToSingle(buffer, k);
					k += delta;
				}
			}

			if (_Scale != 1.0) {
				_Mul(array, _Scale);
			}

			return array;
		}

		private float[,] _ReadBlockByteInvertY(byte[] buffer) {
			int k = _Channel;
			int delta = _SamplesPerPixel;
			float[,] array = new float[_BlockSize, _BlockSize];
			for (int i = _BlockSize - 1; i >= 0; i--) {
				for (int j = 0; j < _BlockSize; j++) {
					array[i, j] = buffer[k];
					k += delta;
				}
			}

			if (_Scale != 1.0) {
				_Mul(array, _Scale);
			}

			return array;
		}

		private float[,] _ReadBlockInt16InvertY(byte[] buffer) {
			int k = _Channel * 2;
			int delta = _SamplesPerPixel * 2;
			float[,] array = new float[_BlockSize, _BlockSize];
			for (int i = _BlockSize - 1; i >= 0; i--) {
				for (int j = 0; j < _BlockSize; j++) {
					array[i, j] = BitConverter.ToInt16(buffer, k);
					k += delta;
				}
			}

			if (_Scale != 1.0) {
				_Mul(array, _Scale);
			}

			return array;
		}

		private float[,] _ReadBlockInt32InvertY(byte[] buffer) {
			int k = _Channel * 4;
			int delta = _SamplesPerPixel * 4;
			float[,] array = new float[_BlockSize, _BlockSize];
			for (int i = _BlockSize - 1; i >= 0; i--) {
				for (int j = 0; j < _BlockSize; j++) {
					array[i, j] = BitConverter.ToInt32(buffer, k);
					k += delta;
				}
			}

			if (_Scale != 1.0) {
				_Mul(array, _Scale);
			}

			return array;
		}

		private float[,] _ReadBlockUInt32InvertY(byte[] buffer) {
			int k = _Channel * 4;
			int delta = _SamplesPerPixel * 4;
			float[,] array = new float[_BlockSize, _BlockSize];
			for (int i = _BlockSize - 1; i >= 0; i--) {
				for (int j = 0; j < _BlockSize; j++) {
					array[i, j] = BitConverter.ToUInt32(buffer, k);
					k += delta;
				}
			}

			if (_Scale != 1.0) {
				_Mul(array, _Scale);
			}

			return array;
		}

		private float[,] _ReadBlockFloatInvertY(byte[] buffer) {
			int k = _Channel * 4;
			int delta = _SamplesPerPixel * 4;
			float[,] array = new float[_BlockSize, _BlockSize];
			for (int i = _BlockSize - 1; i >= 0; i--) {
				for (int j = 0; j < _BlockSize; j++) {
					array[i, j] = BitConverter.ToSingle(buffer, k);
					k += delta;
				}
			}

			if (_Scale != 1.0) {
				_Mul(array, _Scale);
			}

			return array;
		}

		private void _Mul(float[,] data, double num) {
			int h = data.GetLength(0);
			int w = data.GetLength(1);
			for (int i = 0; i < h; i++) {
				for (int j = 0; j < w; j++) {
					data[i, j] *= (float)num;
				}
			}
		}

		private int _Log2(int n) {
			for (int i = 0; i < 31; i++) {
				if ((1 << i) >= n) return i;
			}

			return 31;
		}

		private const double SQUARE_STEP_TOLERANCE = 0.000001; // 1 миллионная от шага

		private Object _Sync = new Object();						// синхронизация доступа к данным

		private Tiff _Tiff;											// дескриптор файла

		private int _BitsPerSample;									// количество бит на элемент
		private TiffSampleFormat _SampleFormat;						// формат элемента

		private int _SamplesPerPixel;								// количество каналов в записи

		private byte[] _Buffer;										// буфер для чтения тайла
		private float[,][,] _Blocks;								// все блоки

		private int _BlockSize;										// размер блока
		private int _BlockSizeLog2;                                 // log_2 размера блока
		private int _CoordinateSystemCode;                          // код системы координат

		private PointD _StartPoint;									// условное начало координат
		private double _Step;										// шаг дискретизации

		private int _Height;                                        // высота всей сетки
		private int _Width;                                         // ширина всей сетки
		private int _NumBlockRows;                                  // число строк блоков в сетке

		private double _Scale = 1.0;								// единицы высоты / метр
		private int _Channel;										// канал данных
	}

}
