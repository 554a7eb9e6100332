using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Geometry.Implementation;

namespace Cylevo.InterMap.Implementation
{
	/// <summary>
	/// Пул процессоров геометрии <see cref="GeometryProcessor"/> и массивов.
	/// </summary>
	/// <remarks>
	/// 1. Доступ к пулу выполняется через статические методы BeginProcessGeometry и EndProcessGeometry.
	/// 2. Экземпляр пула хранится в слабой ссылке и создаётся заново, если ссылка пуста.
	/// 3. Пока выполняется хотя бы одна операция, используемый пул удерживается сильной ссылкой.
	/// </remarks>
	internal class GeometryProcessorPool
	{
		#region -- Static members -----------------------------------------------

		/// <summary>
		/// Lets the pool be collected when no operation is running.
		/// </summary>
		static WeakReference<GeometryProcessorPool> _WeakReference;

		static int _LockLevel;

		static GeometryProcessorPool _LockedPool;

		/// <summary>
		/// Number of spare instances kept and the generation limit checked in _GetPool.
		/// </summary>
		public static int DesiredGeneration = GC.MaxGeneration;

		static List<GeometryProcessorPool> _References = new List<GeometryProcessorPool>();

		/// <summary>
		/// Обеспечивает захват процессора геометрии из пула статического доступа.
		/// </summary>
		/// <param name="coordinateSystemCode">Код системы координат.</param>
		/// <param name="offset">Смещение точек объектов.</param>
		/// <param name="noiseLevel">Размер «иголок», которые будут сглаживаться.</param>
		/// <returns>Захваченный экземпляр процессора геометрии.</returns>
		/// <remarks>
		/// Освободить процессор с помощью метода <see cref="EndProcessGeometry( Cylevo.InterMap.Geometry.Implementation.GeometryProcessor )"/>.
		/// </remarks>
		public static Cylevo.InterMap.Geometry.Implementation.GeometryProcessor BeginProcessGeometry(
			int coordinateSystemCode, PointF offset, float noiseLevel)
		{
			// The lock level is raised before the pool is read, so a concurrent End cannot clear
			// _LockedPool while this call holds it.
			Interlocked.Increment(ref _LockLevel);

			// Получить или создать пул.
			var pool = _LockedPool;
			// Retries until a pool with both inner pools is found.
			while (pool == null || pool._GeometryProcessorsPool == null || pool._IntArrayPool == null)
			{
				pool = _GetPool();
				_LockedPool = pool;
			}

			Cylevo.InterMap.Geometry.Implementation.GeometryProcessor geometryProcessor;
			if (!pool._GeometryProcessorsPool.TryPop(out geometryProcessor))
			{
				geometryProcessor = new Cylevo.InterMap.Geometry.Implementation.GeometryProcessor();
			}
			// A null popped from the stack is replaced as well.
			if (geometryProcessor == null)
			{
				geometryProcessor = new Cylevo.InterMap.Geometry.Implementation.GeometryProcessor();
			}
			geometryProcessor.Begin(pool._IntArrayPool, coordinateSystemCode, offset, noiseLevel);
			return geometryProcessor;
		}

		/// <summary>
		/// Освобождает процессор, захваченный методом <see cref="BeginProcessGeometry"/>.
		/// </summary>
		/// <param name="geometryProcessor">Возвращаемый процессор.</param>
		public static void EndProcessGeometry(Cylevo.InterMap.Geometry.Implementation.GeometryProcessor geometryProcessor)
		{
			geometryProcessor.End();
			// If the locked pool has already been cleared, the processor is not returned to any
			// pool.
			_LockedPool?._GeometryProcessorsPool?.Push(geometryProcessor);

			var lockLevel = Interlocked.Decrement(ref _LockLevel);
			if (lockLevel < 0)
			{
				System.Diagnostics.Trace.TraceWarning("LockLevel < 0 in GeometryProcessorPool.EndProcessGeometry");
			}
			else if (lockLevel == 0)
			{
				// With no operations left, the strong reference is dropped and the pool lives only
				// through the weak reference.
				_LockedPool = null;
			}
		}

		static GeometryProcessorPool _GetPool()
		{
			GeometryProcessorPool pool;
			if (_WeakReference != null && _WeakReference.TryGetTarget(out pool))
			{
				return pool;
			}
			// Слабая ссылка пуста: берём заготовленный экземпляр или создаём новый.
			lock (_References)
			{
				// Spare instances are reused so that a pool already promoted to an older GC
				// generation stays alive longer in the weak reference.
				if (_References.Count > 0)
				{
					pool = _References[_References.Count - 1];
					_References.RemoveAt(_References.Count - 1);
					pool._GeometryProcessorsPool = new ConcurrentStack<Cylevo.InterMap.Geometry.Implementation.GeometryProcessor>();
					pool._IntArrayPool = new ArrayPool<int>();
					_WeakReference = new WeakReference<GeometryProcessorPool>(pool);
					// Once a reused instance has passed DesiredGeneration, the spares are replaced
					// with a fresh set.
					if (GC.GetGeneration(pool) > DesiredGeneration)
					{
						_References.Clear();
						for(int i = 0; i < DesiredGeneration; i++)
						{
							_References.Add(new GeometryProcessorPool());
						}
					}
				}
				else
				{
					for(int i = 0; i < DesiredGeneration; i++)
					{
						_References.Add(new GeometryProcessorPool());
					}
					pool = new GeometryProcessorPool
					{
						_GeometryProcessorsPool = new ConcurrentStack<Cylevo.InterMap.Geometry.Implementation.GeometryProcessor>(),
						_IntArrayPool = new ArrayPool<int>()
					};
					_WeakReference = new WeakReference<GeometryProcessorPool>(pool);
				}
				return pool;
			}
		}

		#endregion

		#region -- Private fields -----------------------------------------------

		ConcurrentStack<Cylevo.InterMap.Geometry.Implementation.GeometryProcessor> _GeometryProcessorsPool;

		ArrayPool<int> _IntArrayPool;

		#endregion
	}
}
