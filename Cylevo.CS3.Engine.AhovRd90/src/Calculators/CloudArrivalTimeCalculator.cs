using System;
using Cylevo.CS3.Model.AhovRd90;
using Cylevo.CS3.Model.Common;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Cylevo.CS3.Configurations;

namespace Cylevo.CS3.Engine.AhovRd90.Calculators
{
    /// <summary>
    /// Статический класс, определяющий время выхода облака выброса АХОВ на заданную точку
    /// </summary>
    public static class CloudArrivalTimeCalculator
    {
        /// <summary>
        /// Рассчитывает время выхода облака выброса АХОВ на заданную точку
        /// </summary>
        /// <param name="point">Точка</param>
        /// <param name="task">Задача прогнозирования последствий выброса АХОВ</param>
        /// <returns>Время выхода облака выброса АХОВ или null, если точка вне зоны заражения.</returns>
        public static TimeSpan? Calculate(GeoPoint point, AhovRd90Task task)
        {
            // Only the computed zone polygon decides whether the point is affected, so a task
            // without results cannot be answered.
            if (!task.IsResult)
            {
                throw new Exception("Задача прогнозирования последствий выброса АХОВ не содержит результатов расчета.");
            }
            // The point, the zone and the release centre are all brought into this one system, so
            // the containment test and the distance use the same coordinates.
            int codeCoordSystem = CommonSettings.Instance.DefaultCS;

            // преобразование координат заданной точки
            PointD targetPoint = new PointD(point.Longitude, point.Latitude);
            if (codeCoordSystem != point.CoordinateSystemCode)
            {
                GeoTransform geoTransportRect = GeoTransform.FromCodes(point.CoordinateSystemCode,
                                                                       CommonSettings.Instance.DefaultCS);
                targetPoint = geoTransportRect.Transform(targetPoint);
            }

            // получение полигона зоны заражения и преобразование координат его вершин
            Primitive zone = Primitive.FromWkt(task.Result.ZoneAllWkt, 0);
            // The zone is stored in the result's coordinate system, which need not match the
            // point's system.
            if (task.Result.CoordSystemCode != codeCoordSystem)
            {
                var geoTransformPolygon = GeoTransform.FromCodes(task.Result.CoordSystemCode,
                                                                 CommonSettings.Instance.DefaultCS);
                zone = zone.Transform(geoTransformPolygon);
            }
            // Проверка попадания заданной точки в зону заражения
            if (PrimitiveOp.IsPointInside(targetPoint.ToPointF(), zone, true))
            {
                // преобразование координат центра выброса АХОВ
                PointD centerEmissionPoint = new PointD(task.InputData.Longitude, task.InputData.Latitude);
                // The release centre comes in the input data's coordinate system, which may differ
                // from both the point's and the result's.
                if (codeCoordSystem != task.InputData.InputCoordSystemCode)
                {
                    GeoTransform geoTransportRect = GeoTransform.FromCodes(task.InputData.InputCoordSystemCode,
                                                                       CommonSettings.Instance.DefaultCS);
                    centerEmissionPoint = geoTransportRect.Transform(centerEmissionPoint);
                }

                // расстояние от центра выброса АХОВ до заданной точки (в километрах)
                double distance = (Math.Sqrt((centerEmissionPoint.X - targetPoint.X) *
                    (centerEmissionPoint.X - targetPoint.X) + (centerEmissionPoint.Y - targetPoint.Y) *
                    (centerEmissionPoint.Y - targetPoint.Y))) / 1000;

                // The distance above is planar and divided by 1000, so it is in kilometres only
                // when the default system is measured in metres.
                double transferringSpeed = SpeedTransferCloudCalculator.SpeedTransferCloud(task.InputData.WindSpeed,
                                                                         task.InputData.AtmosphereType);

                return TimeSpan.FromHours(AhovRd90Calculator.Time(distance, transferringSpeed));
            }
            // Points outside the zone get no arrival time.
            return null;
        }
    }
}
