using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Rasterization;
using System;
using System.Threading;

namespace Cylevo.InterMap.Grids.Rasterization
{
	/// <summary>
	/// Статический класс для для создания и настройки растеризаторов.
	/// </summary>
	public static class PrimitiveRasterizer
	{
		/// <summary>
		/// Начинает процесс растеризации.
		/// </summary>
		/// <param name="grid">Параметры пространственной разбивки</param>
		/// <param name="rasterizationMode">Параметры растеризатора</param>
		public static IPrimitiveRasterizer Begin(IGrid grid, RasterizationFlags rasterizationMode = RasterizationFlags.Fractional)
		{
			// Instances are reused. End must be called so the instance can go back to the cache.
			var primitiveRasterizer = _GetRasterizer(rasterizationMode);
			primitiveRasterizer.Begin(grid);
			return primitiveRasterizer;
		}

		/// <summary>
		/// Начинает процесс растеризации.
		/// </summary>
		/// <param name="extent">Область растеризации</param>
		/// <param name="stepX">Шаг растра по X</param>
		/// <param name="stepY">Шаг растра по Y</param>
		/// <param name="rasterizationMode">Параметры растеризатора</param>
		public static IPrimitiveRasterizer Begin(ExtentD extent, double stepX, double stepY, RasterizationFlags rasterizationMode = RasterizationFlags.Fractional)
		{
			var primitiveRasterizer = _GetRasterizer(rasterizationMode);
			primitiveRasterizer.Begin(extent, stepX, stepY, 0.0, 0.0);
			return primitiveRasterizer;
		}
		
		/// <summary>
		/// Начинает процесс растеризации.
		/// </summary>
		/// <param name="extent">Область растеризации</param>
		/// <param name="stepX">Шаг растра по X</param>
		/// <param name="stepY">Шаг растра по Y</param>
		/// <param name="startX">Координата той точки geomPosition, которая должна соответствовать вершине левой нижней ячейки (с индексами [0, 0])</param>
		/// <param name="startY">Координата той точки geomPosition, которая должна соответствовать вершине левой нижней ячейки (с индексами [0, 0])</param>
		/// <param name="rasterizationMode">Параметры растеризатора</param>
		public static IPrimitiveRasterizer Begin(ExtentD extent, double stepX, double stepY, double startX, double startY, RasterizationFlags rasterizationMode = RasterizationFlags.Fractional)
		{
			var primitiveRasterizer = _GetRasterizer(rasterizationMode);
			primitiveRasterizer.Begin(extent, stepX, stepY, startX, startY);
			return primitiveRasterizer;
		}



		/// <summary>
		/// Заканчивает процесс растеризации
		/// </summary>
		/// <param name="primitiveRasterizer">Созданный ранее IPrimitiveRasterizer</param>
		public static void End(IPrimitiveRasterizer primitiveRasterizer)
		{
			primitiveRasterizer.End();
			// Returns the instance for reuse. Using it after End may share it with another caller.
			if (primitiveRasterizer is FractionalRasterizer)
			{
				FractionalRasterizer.ReleaseInstance((FractionalRasterizer) primitiveRasterizer);
			}
			else if (primitiveRasterizer is MorphologicalBinarizer)
			{
				_MorphologicalBinarizer = (MorphologicalBinarizer)primitiveRasterizer;
			}
			else if (primitiveRasterizer is ThresholdBinarizer)
			{
				_ThresholdBinarizer = (ThresholdBinarizer)primitiveRasterizer;
			}
		}
		
		private static IPrimitiveRasterizer _GetRasterizer(RasterizationFlags rasterizationMode)
		{
			// Fractional cannot be combined with other flags.
			if ((rasterizationMode & RasterizationFlags.Fractional) != default(RasterizationFlags))
			{
				if (rasterizationMode != RasterizationFlags.Fractional)
				{
					throw new ArgumentException(string.Format("Недопустимое значение параметра rasterizationMode: {0}", rasterizationMode));
				}
				return FractionalRasterizer.GetOrCreateInstance();
			}
			else
			{
				if ((rasterizationMode & RasterizationFlags.Morphological4) != default(RasterizationFlags) || (rasterizationMode & RasterizationFlags.Morphological8) != default(RasterizationFlags))
				{
					if ((rasterizationMode & RasterizationFlags.Morphological4) != default(RasterizationFlags) && (rasterizationMode & RasterizationFlags.Morphological8) != default(RasterizationFlags))
					{
						throw new ArgumentException(string.Format("Недопустимое значение параметра rasterizationMode: {0}", rasterizationMode));
					}
					// Interlocked.Exchange hands out the cached instance to one caller only; any
					// other caller gets a new one.
					var primitiveRasterizer = Interlocked.Exchange(ref _MorphologicalBinarizer, null) ?? new MorphologicalBinarizer();
					// режим пороговой обработки вычисляет единички, если значение не перекрывает порога
					if ((rasterizationMode & RasterizationFlags.Threshold100) == default(RasterizationFlags))
					{
						rasterizationMode |= RasterizationFlags.Threshold50;
					}
					primitiveRasterizer.Mode = rasterizationMode;
					return primitiveRasterizer;
				}
				else
				{
					var primitiveRasterizer = Interlocked.Exchange(ref _ThresholdBinarizer, null) ?? new ThresholdBinarizer();
					// режим пороговой обработки вычисляет единички, если значение не перекрывает порога
					if ((rasterizationMode & RasterizationFlags.Threshold100) == default(RasterizationFlags))
					{
						rasterizationMode |= RasterizationFlags.Threshold50;
					}
					primitiveRasterizer.Mode = rasterizationMode;
					return primitiveRasterizer;
				}
			}
		}

		#region Кэширование

		/// <summary>
		/// экземпляр пороговой отсечки
		/// </summary>
		private static ThresholdBinarizer _ThresholdBinarizer;

		/// <summary>
		/// экземпляр морфологического бинаризатора
		/// </summary>
		private static MorphologicalBinarizer _MorphologicalBinarizer;

		#endregion
    }
}
