/*
 * Plain data holder pairing a LinkType and an overwrite flag with a list of SpatialQuery items.
 */
namespace Cylevo.CS3.Provider.Geo.InterMap
{
    using System.Collections.Generic;
    using Cylevo.CS3.Configurations;

    internal class LinkedSpatialQuery
    {
        public LinkType LinkType { get; set; }

        public bool OverwriteGeometry { get; set; }

        /// <summary>
        /// Starts as an empty list, so it is non-null unless a caller assigns null.
        /// </summary>
        public List<SpatialQuery> SpatialQuerys { get; set; } = new List<SpatialQuery>();
    }
}
