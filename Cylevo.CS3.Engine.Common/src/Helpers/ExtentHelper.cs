using System.Drawing;
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.Common.Helpers
{
	/// <summary>
	/// Методы расширения для перерасчета прямоугольной области
	/// </summary>
	public static class ExtentHelper
	{
		/// <summary>
		/// Определяет, содержит ли данный экземпляр указанную точку (сравнение через float)
		/// </summary>
		/// <param name="extent"></param>
		/// <param name="point">Точка для проверки</param>
		/// <returns></returns>
		public static bool Contains(this ExtentF extent, PointF point)
		{
			// Boundaries are inclusive, so a point on an edge is contained.
			return point.X >= extent.XMin && point.X <= extent.XMax && point.Y >= extent.YMin && point.Y <= extent.YMax;
		}

		/// <summary>
		/// Определяет, содержит ли данный экземпляр указанную точку (сравнение через double)
		/// </summary>
		/// <param name="extent"></param>
		/// <param name="point">Точка для проверки</param>
		/// <returns></returns>
		public static bool Contains(this ExtentD extent, PointD point)
		{
			return point.X >= extent.XMin && point.X <= extent.XMax && point.Y >= extent.YMin && point.Y <= extent.YMax;
		}

		/// <summary>
		/// Получает левый нижний угол как точку (двойная точность)
		/// </summary>
		/// <param name="extent"></param>
		/// <returns></returns>
		public static PointD GetStartPoint(this ExtentD extent)
		{
			return new PointD(extent.XMin, extent.YMin);
		}

		/// <summary>
		///  Получает левый нижний угол как точку (одинарная точность)
		/// </summary>
		/// <param name="extent"></param>
		/// <returns></returns>
		public static PointF GetStartPoint(this ExtentF extent)
		{
			return new PointF(extent.XMin, extent.YMin);
		}

		/// <summary>
		/// Получает правый верхний угол как точку (двойная точность)
		/// </summary>
		/// <param name="extent"></param>		
		public static PointD GetEndPoint(this ExtentD extent)
		{
			return new PointD(extent.XMax, extent.YMax);
		}

		/// <summary>
		/// Получает правый верхний угол как точку (одинарная точность)
		/// </summary>
		/// <param name="extent"></param>
		/// <returns></returns>
		public static PointF GetEndPoint(this ExtentF extent)
		{
			return new PointF(extent.XMax, extent.YMax);
		}

		/// <summary>
		/// Расширяет область (двойная точность)
		/// </summary>
		/// <param name="extent"></param>
		/// <param name="width">Значения за которые область будет расширена по оси X</param>
		/// <param name="height">Значения за которые область будет расширена по оси Y</param>
		/// <returns></returns>
		public static ExtentD Expand(this ExtentD extent, double width, double height)
		{
			// A copy is built so the source extent is not modified.
			var expanded = new ExtentD(extent.XMin, extent.YMin, extent.XMax, extent.YMax);

			// Width and height are the total growth, split evenly on both sides. Example: XMin 0,
			// XMax 10, width 4 gives -2 to 12.
			expanded.XMin -= width / 2;
			expanded.XMax += width / 2;
			expanded.YMin -= height / 2;
			expanded.YMax += height / 2;
			return expanded;
		}

		/// <summary>
		/// Расширяет область (одинарная точность)
		/// </summary>
		/// <param name="extent"></param>
		/// <param name="width">Значения за которые область будет расширена по оси X</param>
		/// <param name="height">Значения за которые область будет расширена по оси Y</param>
		/// <returns></returns>
		public static ExtentF Expand(this ExtentF extent, float width, float height)
		{
			var expanded = new ExtentF(extent.XMin, extent.YMin, extent.XMax, extent.YMax);

			expanded.XMin -= width / 2;
			expanded.XMax += width / 2;
			expanded.YMin -= height / 2;
			expanded.YMax += height / 2;
			return expanded;
		}

		/// <summary>
		/// Расширяет область вокруг точки (двойная точность)
		/// </summary>
		/// <param name="point"></param>
		/// <param name="width">Значения за которые область будет расширена по оси X</param>
		/// <param name="height">Значения за которые область будет расширена по оси Y</param>
		/// <returns></returns>
		public static ExtentD Expand(this PointD point, double width, double height)
		{
			// The point becomes the centre of an extent of the given full size.
			return new ExtentD(point.X - width / 2, point.Y - height / 2, point.X + width / 2, point.Y + height / 2);
		}

		/// <summary>
		/// Расширяет область вокруг точки (одинарная точность)
		/// </summary>
		/// <param name="point"></param>
		/// <param name="width">Значения за которые область будет расширена по оси X</param>
		/// <param name="height">Значения за которые область будет расширена по оси Y</param>
		/// <returns></returns>
		public static ExtentF Expand(this PointF point, float width, float height)
		{
			return new ExtentF(point.X - width / 2, point.Y - height / 2, point.X + width / 2, point.Y + height / 2);
		}

		/// <summary>
		/// Конвертирует одинарную точность в двойную
		/// </summary>
		/// <param name="extent">ExtentF для конвертирования</param>
		/// <returns>ExtentD, конвертированный из ExtentF</returns>
		public static ExtentD ToExtentD(this ExtentF extent)
		{
			return new ExtentD(extent.XMin, extent.YMin, extent.XMax, extent.YMax);
		}
	}
}
