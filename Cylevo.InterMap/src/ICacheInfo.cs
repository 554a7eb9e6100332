using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap
{
	/// <summary>
	/// Сведения о том, какие области данных слоя уже загружены.
	/// </summary>
	public interface ICacheInfo
	{
		/// <summary>
		/// Возвращает true, если данные области (в системе координат <paramref name="coordinateSystem"/>) нужно загрузить.
		/// </summary>
		bool IsNeedToLoad(double xmin, double ymin, double xmax, double ymax, SpatialObject coordinateSystem);
	}
}
