using System.Drawing;
using System.Threading.Tasks;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Model.Flood.DamBreak
{
    /// <summary>
    /// Картографические данные для прогноза прорыва плотины: пересчёт в проекцию карты и из неё,
    /// поиск реки и зданий, характеристики разрушения зданий.
    /// </summary>
    public interface IGeoProvider : IGeoService
    {
        PointF ConvertToProjection(PointF point, int fromCoordSystemCode);

        PointD ConvertToProjection(PointD point, int fromCoordSystemCode);

        Primitive ConvertFromProjection(Primitive primitive, int toCoordSystemCode);

        /// <summary>
        /// Линия реки у точки (проекция карты)
        /// </summary>
        Task<Primitive> SearchRiver(PointF point);

        /// <summary>
        /// Здания в зоне затопления
        /// </summary>
        Task<Building[]> GetBuildings(Primitive floodZone, int coordSystemCode);

        /// <summary>
        /// Пороги разрушения для типа здания, от полного разрушения к среднему
        /// </summary>
        DestructionLevelValues[] GetDestructionCharacteristics(string buildingTypeName);
    }
}
