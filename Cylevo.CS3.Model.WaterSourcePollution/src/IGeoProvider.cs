using System.Drawing;
using System.Threading.Tasks;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.InterMap.Geometry;
using System.Collections.Generic;

namespace Cylevo.CS3.Model.WaterSourcePollution
{
	/// <summary>
	/// Интерфейс для поиска рек по геометрии и проекциям географических координат.
	/// </summary>
	public interface IGeoProvider : IGeoService
	{
		/// <summary>
		/// Преобразует координаты из исходной проекции в проекцию карты.
		/// </summary>
		/// <param name="point">Координаты. Пикселы.</param>
		/// <param name="fromCoordSystemCode">Код используемой проекцией координат в ArcGIS.</param>
		/// <returns>Координаты. Проекция карты.</returns>
		PointF ConvertToProjection(PointF point, int fromCoordSystemCode);

		/// <summary>
		/// Преобразует координаты из исходной проекции в проекцию карты.
		/// </summary>
		/// <param name="point">Координаты. Пикселы.</param>
		/// <param name="fromCoordSystemCode">Код используемой проекцией координат в ArcGIS.</param>
		/// <returns>Координаты. Проекция карты.</returns>
		PointD ConvertToProjection(PointD point, int fromCoordSystemCode);

		/// <summary>
		/// Преобразует координаты из исходной проекции в проекцию карты.
		/// </summary>
		/// <param name="primitive">Линия, точки. Проекция карты.</param>
		/// <param name="fromCoordSystemCode">Код используемой проекцией координат в ArcGIS.</param>
		/// <returns>Координаты. Проекция карты.</returns>
		Primitive ConvertToProjection(Primitive primitive, int fromCoordSystemCode);

		/// <summary>
		/// Преобразует координаты из проекции карты в их проекцию.
		/// </summary>
		/// <param name="point">Координаты. Проекция карты.</param>
		/// <param name="toCoordSystemCode">Код используемой проекцией координат в ArcGIS.</param>
		/// <returns>Координаты. Пикселы.</returns>
		PointF ConvertFromProjection(PointF point, int toCoordSystemCode);

		/// <summary>
		/// Преобразует координаты из проекции карты в их проекцию.
		/// </summary>
		/// <param name="point">Координаты. Проекция карты.</param>
		/// <param name="toCoordSystemCode">Код используемой проекцией координат в ArcGIS.</param>
		/// <returns>Координаты. Пикселы.</returns>
		PointD ConvertFromProjection(PointD point, int toCoordSystemCode);

		/// <summary>
		/// Преобразует координаты из проекции карты в их проекцию.
		/// </summary>
		/// <param name="primitive">Линия, точки. Проекция карты.</param>
		/// <param name="toCoordSystemCode">Код используемой проекцией координат в ArcGIS.</param>
		/// <returns>Координаты. Пикселы.</returns>
		Primitive ConvertFromProjection(Primitive primitive, int toCoordSystemCode);

		/// <summary>
		/// Осуществляет поиск линии реки выбранного геопространственнным расположением.
		/// </summary>
		/// <param name="point">Координаты первоначального геопространственнного нахождения. Проекция карты.</param>
		/// <returns>Линия, точки реки.</returns>
		Task<Primitive> SearchRiver(PointF point);

		/// <summary>
		/// Осуществляет поиск близлежащих водопостов выделенной реки.
		/// </summary>
		/// <param name="riverPrimitive">Линия выделенной реки. Проекция карты.</param>
		/// <param name="additionalWaterGauges">Необязательный список водопостов, подлежащих проверке. Проекция карты.</param>
		/// <returns>Список обнаруженных водопостов. Проекция карты.</returns>
		WaterGauge[] SearchWaterGauges(Primitive riverPrimitive, ICollection<WaterGauge> additionalWaterGauges = null);
	}
}
