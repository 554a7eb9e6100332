using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap.Implementation
{
	internal class PrimitiveTransformConveyor
	{
		/// <summary>
		/// Shared singleton. All callers contend for the single _Buffer through the atomic _Head
		/// and _Tail counters.
		/// </summary>
		public static readonly PrimitiveTransformConveyor Instance = new PrimitiveTransformConveyor();

		/// <summary>
		/// Размер буфера, содержащего преобразованные точки, в элементах
		/// </summary>
		private const int BUFFER_SIZE = 2048;

		/// <summary>
		/// Размер блока данных, преобразуемых на одном потоке, в элементах
		/// </summary>
		/// <remarks>При size &lt;= <see cref="BLOCK_SIZE">BLOCK_SIZE</see> преобразование выполняется на вызывающем потоке</remarks>
		private const int BLOCK_SIZE = 64;

		private PointD[] _Buffer = new PointD[BUFFER_SIZE];
		private int _Head;
		private int _Tail;
		private ManualResetEventSlim _BufferFlushedEvent = new ManualResetEventSlim(true);

		/// <summary>
		/// Задержка ожидания сброса события освобождения буфера в миллисекундах
		/// </summary>
		private const int BUFFER_WAIT_PERIOD = 1000;

		/// <summary>
		/// Длина ребра геометрии, начиная с которой это ребро будет разбито на кусочки при использовании градусной системы координат
		/// </summary>
		private const double DEGREE_SEGMENT_LENGTH_THRESHOLD = 0.05;

		/// <summary>
		/// Длина ребра геометрии, начиная с которой это ребро будет разбито на кусочки при использовании метрической системы координат
		/// </summary>
		private const double METER_SEGMENT_LENGTH_THRESHOLD = 5000;

		public void Transform(Primitive primitive, IGeoTransform geoTransform)
		{
			// Запрашиваем нужный размер буфера
			int bufferSize = primitive.Sum(part => part.Count);
			// Выделяем буфер
			int part0start = _AllocateBlock(ref bufferSize);
			// bufferSize may shrink inside _AllocateBlock, so the finally block releases exactly
			// what was granted rather than what was requested.
			try
			{
				// SplitLongSegments
				double segmentLengthThreshold = ((ExtentD)primitive.Extent)._IsGeodetic() ? DEGREE_SEGMENT_LENGTH_THRESHOLD : METER_SEGMENT_LENGTH_THRESHOLD;
				_SplitLongSegmentsIfNecessary(primitive, segmentLengthThreshold);

				// Преобразуем
				int partIndex = 0;
				// Each pass either packs as many whole consecutive parts as fit into the granted
				// range, or streams one oversized part through it in chunks.
				while (partIndex < primitive.Count)
				{
					// The first do-while always copies at least this part, which is known to fit,
					// so curSize never exceeds bufferSize.
					if (primitive[partIndex].Count <= bufferSize)
					{
						int curSize = 0;
						int i = partIndex;
						do
						{
							_CopyToBuffer(part0start + curSize, primitive[i]);
							curSize += primitive[i].Count;
							i++;
						} 
						while (i < primitive.Count && curSize + primitive[i].Count <= bufferSize);
						_DoParallelTransform(part0start, curSize, geoTransform);
						curSize = 0;
						// Parts are copied back in the same order and at the same offsets they
						// were packed, from partIndex up to i.
						do
						{
							_CopyFromBuffer(part0start + curSize, primitive[partIndex]);
							curSize += primitive[partIndex].Count;
							partIndex++;
						}
						while (partIndex < i);
					}
					else
					{
						Part part = primitive[partIndex];
						for (int i = 0; i < part.Count; i += bufferSize)
						{
							// The last chunk carries the remainder. For example, a part of 5000
							// points with bufferSize 2048 runs as 2048, 2048 and 904.
							int curSize = (i + bufferSize <= part.Count) ? bufferSize : (part.Count - i);
							_CopyToBuffer(part0start, part, i, curSize);
							_DoParallelTransform(part0start, curSize, geoTransform);
							_CopyFromBuffer(part0start, part, i, curSize);
						}
						partIndex++;
					}
				}
			}
			finally
			{
				_ReleaseBlock(bufferSize);
			}
		}

		/// <summary>
		/// Reserves a contiguous range of the shared buffer by advancing _Head atomically. If the
		/// full size does not fit but at least BLOCK_SIZE elements remain before the end, size is
		/// reduced to that tail. Otherwise the reservation is returned and the thread waits for the
		/// buffer to drain, retrying at most every BUFFER_WAIT_PERIOD ms.
		/// </summary>
		private int _AllocateBlock(ref int size)
		{
			while (true)
			{
				int end = Interlocked.Add(ref _Head, size);
				int start = end - size;
				if (end <= _Buffer.Length)
				{
					// Всё ок, блок полностью вмещается в конец буфера
					return start;
				}
				// Example: with start 2000 and a request of 100, end is 2100. 2000 + 64 fits
				// within 2048, so the 52 overflow elements are released and size becomes 48.
				if (start + BLOCK_SIZE <= _Buffer.Length)
				{
					//Часть блока влезает в конец буфера, значит освободим то, что не влезло...
					_ReleaseBlock(end - _Buffer.Length);
					// ...и изменим размер выделения под минимально необходимый
					size = _Buffer.Length - start;
					return start;
				}
				_ReleaseBlock(size); //Нет даже BLOCK_SIZE элементов — освобождаем весь блок
				//Попробуем ещё раз после освобождения буфера
				_BufferFlushedEvent.Reset(); //Сбрасываем состояние события...
				_BufferFlushedEvent.Wait(BUFFER_WAIT_PERIOD); //...и ждём, когда другой поток его установит
			}
		}

		/// <summary>
		/// Releases are counted on _Tail in any order. Only when _Tail catches up with _Head,
		/// meaning every reservation has been returned, are both rewound to zero and waiters woken.
		/// </summary>
		private void _ReleaseBlock(int size)
		{
			int end = Interlocked.Add(ref _Tail, size);
			// Если весь записанный в буфер - обратно в буфер, то начинаем сначала
			if (Interlocked.CompareExchange(ref _Head, 0, end) == end)
			{
				// Устанавливаем конец буфера в нулевую позицию
				Interlocked.Add(ref _Tail, -end);
				// Сигнал другим, ожидающим буфера, что можно пробовать захватить буфер
				_BufferFlushedEvent.Set();
			}
		}

		/// <summary>
		/// Runs on the calling thread for up to BLOCK_SIZE points. Otherwise it splits the range
		/// into near-equal slices, one per Parallel.For iteration, that write disjoint regions of
		/// _Buffer.
		/// </summary>
		private void _DoParallelTransform(int bufferStart, int size, IGeoTransform geoTransform)
		{
			if (size <= BLOCK_SIZE)
			{
				geoTransform.Transform(_Buffer, bufferStart, size);
			}
			else
			{
				// Ceiling divisions. With size 200: blockCount = 199/64 + 1 = 4 and blockSize =
				// 199/4 + 1 = 50, giving four slices of 50.
				int blockCount = (size - 1) / BLOCK_SIZE + 1;
				int blockSize = (size - 1) / blockCount + 1;
				Parallel.For(0, blockCount, i =>
					{
						int start = i * blockSize;
						int curBlockSize;
						// The last slice is cut short when the ceiling overshoots. With size 130:
						// blockCount 3, blockSize 44, and the slices are 44, 44 and 42.
						if (start + blockSize > size)
							curBlockSize = size - start;
						else
							curBlockSize = blockSize;
						geoTransform.Transform(_Buffer, bufferStart + start, curBlockSize);
					});
			}
		}

		/// <summary>
		/// A size of -1 means the whole part from sourceStart. Points are read under a read-only
		/// lock and widened from PointF to PointD.
		/// </summary>
		private void _CopyToBuffer(int bufferStart, Part sourcePart, int sourceStart = 0, int size = -1)
		{
			if (size == -1)
				size = sourcePart.Count;
			var points = sourcePart.LockPoints(PartLockMode.ReadOnly);
			for (int i = 0; i < size; i++)
				_Buffer[bufferStart + i] = (PointD)points[sourceStart + i];
			sourcePart.UnlockPoints();
		}

		/// <summary>
		/// Results are narrowed back to PointF, so the transform is computed in double but stored
		/// with float precision.
		/// </summary>
		private void _CopyFromBuffer(int bufferStart, Part destPart, int destStart = 0, int size = -1)
		{
			if (size == -1)
				size = destPart.Count;
			var points = destPart.LockPoints(PartLockMode.WriteOnly);
			for (int i = 0; i < size; i++)
				points[destStart + i] = (PointF)_Buffer[bufferStart + i];
			destPart.UnlockPoints();
		}

		/// <summary>
		/// Разбиение длинных ребер на кусочки
		/// </summary>
		/// <remarks>
		/// Ребра геометрии, проекция которых слишком длинная, при попадании в некоторые значения системы линейки будут выдавать
		/// геометрию, которая, очевидно, покажет в тех местах, где ты не хотеть, чтоб было.
		/// </remarks>
		/// <param name="primitive">Примитив для разбиения</param>
		/// <param name="segmentLengthThreshold">Длина элементарного отрезка</param>
		private void _SplitLongSegmentsIfNecessary(Primitive primitive, double segmentLengthThreshold)
		{
			// Squared lengths are compared throughout, so no square root is taken unless an edge
			// needs splitting.
			double vertexDistanceThreshold = segmentLengthThreshold * segmentLengthThreshold;
			ExtentF extent = primitive.Extent;
			// If the extent's diagonal is below the threshold, no edge can exceed it, so the whole
			// primitive is skipped.
			if (extent.Width * extent.Width + extent.Height * extent.Height < vertexDistanceThreshold)
				return;
			bool isPolygon = primitive.GeometryType == GeometryType.Polygon;
			foreach (var part in primitive)
			{
				PointF prev = part[0];
				for (int i = 1; ; )
				{
					PointF cur;
					if (i < part.Count)
					{
						cur = part[i];
					}
					else
					{
						// Polygons get one extra step with i == Count to test the closing edge
						// back to the first vertex. Other geometry types stop at the last vertex.
						if (!isPolygon || i != part.Count)
							break;
						cur = part[0];
					}
					if (_SqrDist(prev, cur) > vertexDistanceThreshold)
					{
						// Example: an edge of length 0.12 with threshold 0.05 gives ceil(2.4) = 3
						// segments, so 2 evenly spaced points are inserted.
						int segmentsCount = (int)Math.Ceiling(Math.Sqrt(_SqrDist(prev, cur)) / segmentLengthThreshold);
						float dx = (cur.X - prev.X) / segmentsCount;
						float dy = (cur.Y - prev.Y) / segmentsCount;
						PointF[] newVertices = new PointF[segmentsCount - 1];
						for (int k = 0; k < segmentsCount - 1; k++)
							newVertices[k] = new PointF(prev.X + dx * (k + 1), prev.Y + dy * (k + 1));
						// For the closing edge, i equals the old Count, so the new points are
						// appended after the last vertex.
						part.InsertPoints(i, newVertices);
						// Skips past the inserted points onto the original cur, which now sits at
						// i + segmentsCount - 1. The next edge then starts from cur and new points
						// are never re-tested.
						i += segmentsCount;
					}
					else
					{
						i++;
					}
					prev = cur;
				}
			}
		}

		private double _SqrDist(PointF s, PointF e)
		{
			double dx = e.X - s.X, dy = e.Y - s.Y;
			return dx * dx + dy * dy;
		}
	}
}
