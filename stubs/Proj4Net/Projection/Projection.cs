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
        internal Projection(string name, bool southernHemisphere)
        {
            Name = name;
            SouthernHemisphere = southernHemisphere;
        }

        /// <summary>
        /// Значение параметра +proj, например "tmerc"
        /// </summary>
        internal string Name { get; private set; }

        /// <summary>
        /// Проекция для южного полушария (+south)
        /// </summary>
        public bool SouthernHemisphere { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Географические координаты: долгота, широта в градусах (+proj=longlat)
    /// </summary>
    public class LongLatProjection : Projection
    {
        internal LongLatProjection(string name) : base(name, false)
        {
        }
    }

    /// <summary>
    /// Поперечная проекция Меркатора (+proj=tmerc, +proj=utm)
    /// </summary>
    public class TransverseMercatorProjection : Projection
    {
        internal TransverseMercatorProjection(string name, bool southernHemisphere) : base(name, southernHemisphere)
        {
        }
    }
}
