using System.Drawing;

namespace Cylevo.InterMap.Geometry.Utilities
{
	/// <summary>
	/// Статический класс со вспомогательными функциями для геометрии.
	/// </summary>
	public static class PrimitiveUtils
	{
		/// <summary>
		/// Определяет является ли объект географии мультиполигоном. Требует, чтобы все кольца 
		/// с одинаковой ориентацией (левой или праввой) относились к одному полигону. Кольца полигонов
		/// с противоположной ориентацией - это дырки. Это правило нарушается только на самоперескающихся
		/// полигонах, то есть для самопересекающегося полигона этот метод верну true. 
		/// </summary>
		/// <param name="primitive"></param>
		/// <returns></returns>
		public static bool IsMultiPolygon(Primitive primitive)
		{
			// An empty primitive or one with a single ring is never a multipolygon.
			if (primitive.Count <= 1)
			{
				return false;
			}

			// The first ring sets which orientation counts as outer. Any later ring with the same
			// orientation is taken as a second outer ring.
			bool isReversed = !IsOuterRing(primitive[0]);

			for (int i = 1; i < primitive.Count; i++) 
			{
				if (IsOuterRing(primitive[i], isReversed)) 
				{
					return true;
				}
			}

			return false;
		}


		/// <summary>
		/// Вспомогательный метод, позволяющий определить является ли часть полилинии кольцом 
		/// с ориентацией по часовой стрелке с учетом флага isReversed. Если частью полилинии является 
		/// самопересекающийся полигон,то результат работы этого метода не определен.
		/// </summary>
		/// <param name="part">Кольцо полигона.</param>
		/// <param name="isReversed">Флаг, указывающий на то, что кольцо ориентированно против часовой стрелке.</param>
		/// <returns>true, если кольцо внешнее с учетом флага isReversed.</returns>
		public static bool IsOuterRing(Part part, bool isReversed = false)
		{
			// XOR with isReversed flips the sign test, so either orientation can be treated as
			// outer.
			return _GetContourArea(part.Points) > 0 ^ isReversed;
		}


		///<summary>
		/// Возвращает удвоенную площадь замкнутого контура.
		/// С точностью до знака - это z-компонента векторного произведения векторов.
		/// Если z-компонента > 0, то контур ориентирован против часовой стрелки, иначе - по часовой.
		///</summary>
		private static double _GetContourArea(PointF[] contour)
		{
			// Requires at least two points, because contour[1] is read before the loop.
			int n = contour.Length;
			double area = 0;
			// Every term is a cross product taken relative to contour[0], forming a fan of
			// triangles from the first vertex. Only the sign of the total is used by the callers.
			float cx = contour[0].X; // x_i
			float cy = contour[0].Y;
			float nx = contour[1].X; // x_{i+1}
			float ny = contour[1].Y;
			for (int i = 0; i < n; i++)
			{
				float cx_new = contour[i].X; // x_{i+2}
				float cy_new = contour[i].Y;

				double a = (nx - cx_new) * (ny - cy) - (ny - cy_new) * (nx - cx);

				area += a;

				nx = cx_new; // x_{i+2} -> x_i
				ny = cy_new;
			}

			return area * 0.5;
		}
	}
}
