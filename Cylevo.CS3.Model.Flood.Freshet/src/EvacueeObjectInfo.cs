using System;

using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Model.Flood.Freshet
{
    /// <summary>
    /// Описывает пункт временного пребывания эвакуированного населения.
    /// </summary>
    public class EvacueeObjectInfo
    {
        /// <summary>
        /// Название пункта временного пребывания.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Местоположение пункта размещения в формате WKT.
        /// </summary>
        public string LocationWkt { get; set; }

        /// <summary>
        /// Численность размещаемого эвакуированного населения, чел.
        /// </summary>
        public int NumEvacuee { get; set; }

        /// <summary>
        /// Численность размещаемого эвакуированного населения, чел.
        /// </summary>
        [Obsolete("Заменить на NumEvacuee")]
        public int Poipulation
        {
            // Both accessors forward to NumEvacuee, so the two names always hold one value;
            // reading or writing either is equivalent and there is no separate backing field to
            // keep in sync.
            get { return NumEvacuee; }
            set { NumEvacuee = value; }
        }
    }
}
