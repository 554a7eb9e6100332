using System.Collections;

namespace Cylevo.InterMap
{
	/// <summary>
	/// Пространственный индекс: ключи объектов с их экстентами.
	/// </summary>
	public interface ISpatialIndex
	{
		/// <summary>
		/// Начинает групповое изменение индекса.
		/// </summary>
		void Begin();

		/// <summary>
		/// Завершает групповое изменение индекса.
		/// </summary>
		void End();

		void Add(object key, double minX, double minY, double maxX, double maxY);

		void Remove(object key);

		void Clear();

		/// <summary>
		/// Ключи объектов, экстенты которых содержат точку.
		/// </summary>
		IList Select(double x, double y);

		/// <summary>
		/// Ключи объектов, экстенты которых пересекают прямоугольник.
		/// </summary>
		IList Select(double minX, double minY, double maxX, double maxY);
	}
}
