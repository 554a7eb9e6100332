using System.Collections.Generic;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap.Clustering
{
    /// <summary>
    /// Группа близко расположенных на изображении объектов, рисуемая одним значком.
    /// </summary>
    public class Cluster
    {
        /// <summary>
        /// Создаёт кластер с центром в мировых координатах.
        /// </summary>
        public Cluster(PointD center)
        {
            Center = center;
            Objects = new List<MapObject>();
        }

        /// <summary>
        /// Объекты кластера; первый — объект с наибольшим приоритетом.
        /// </summary>
        public List<MapObject> Objects { get; private set; }

        /// <summary>
        /// Центр кластера в мировых координатах (положение первого объекта).
        /// </summary>
        public PointD Center { get; private set; }
    }
}
