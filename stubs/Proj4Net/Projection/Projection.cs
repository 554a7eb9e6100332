// Заменитель библиотеки Proj4Net: проекция системы координат (CoordinateReferenceSystem.Projection).
// 039 различает по типу географическую СК (LongLatProjection) и поперечную проекцию Меркатора
// (TransverseMercatorProjection, SouthernHemisphere - для осей СК).
namespace Proj4Net.Projection
{
    /// <summary>
    /// Проекция, заданная параметром +proj строки proj4
    /// </summary>
    public class Projection
    {
        internal Projection(bool southernHemisphere)
        {
            SouthernHemisphere = southernHemisphere;
        }

        /// <summary>
        /// Проекция для южного полушария (+south)
        /// </summary>
        public bool SouthernHemisphere { get; private set; }
    }

    /// <summary>
    /// Географические координаты: долгота, широта в градусах (+proj=longlat)
    /// </summary>
    public class LongLatProjection : Projection
    {
        internal LongLatProjection() : base(false)
        {
        }
    }

    /// <summary>
    /// Поперечная проекция Меркатора (+proj=tmerc, +proj=utm)
    /// </summary>
    public class TransverseMercatorProjection : Projection
    {
        internal TransverseMercatorProjection(bool southernHemisphere) : base(southernHemisphere)
        {
        }
    }
}
