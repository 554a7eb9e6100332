using System.Collections.Generic;
using System.Linq;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Configurations;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using System;
using Cylevo.InterMap.Kernel;

namespace Cylevo.CS3.Provider.Population
{
    /// <summary>
    /// Answers population questions about a search geometry given as WKT by intersecting it with a
    /// layer through the configured geo service and reading a population attribute from each
    /// intersected map object.
    /// </summary>
    public class PopulationProvider : IPopulationProvider
    {
        private const string POPULATION_FIELD_NAME = "Population";         
        private const string FULL_GEOMETRY_FIELD_NAME = "OriginalGeometry";        
        /// <summary>
        /// Left null when the settings name no provider type, so every query depends on the
        /// configuration supplying one.
        /// </summary>
        private IGeoService _geoProvider;
        private Cylevo.CS3.Configurations.GeoProviderElement _geoProviderElement;

        public PopulationProvider ()
        {
            _geoProviderElement = CommonSettings.Instance.Providers.GeoProvider;
            if (_geoProviderElement?.Type != null)
            {
                // The configured type is instantiated through its parameterless constructor; the
                // cast throws if that type does not implement IGeoService.
                _geoProvider = (IGeoService)Activator.CreateInstance(_geoProviderElement.Type);
            }
        }

        /// <summary>
        /// The WKT is passed through in the caller's coordinate system without transformation, and
        /// each pair holds the intersected geometry's WKT with its unprorated population,
        /// defaulting to 0 when the attribute is absent.
        /// </summary>
        public KeyValuePair<string, int>[] GetPopulationForObjectsBySpatialFilter(string layerName, string wkt, int coordSystemCode, string filter = null)
        {
            Primitive searchObject = Primitive.FromWkt(wkt);          
            return _geoProvider.GetIntersection(
                layerName, searchObject, 
                coordSystemCode, 
                filter, 
                FULL_GEOMETRY_FIELD_NAME)                
                    .Select(mo => 
                        new KeyValuePair<string, int>(
                            mo.Geometry.ToWkt(), 
                            GetValue<int>(mo, layerName, POPULATION_FIELD_NAME, 0)))
                                .ToArray();
        }

        /// <summary>
        /// Divides the population inside the search geometry by its length for lines or its area
        /// for polygons, measured in the default coordinate system; for example 500 people over an
        /// area of 250 gives 2, while any other geometry type divides by 1 and returns the
        /// population itself.
        /// </summary>
        public double GetAverageDensityBySpatialFilter(string layerName, string wkt, int coordSystemCode, string filter = null)
        {
            var dcs = CommonSettings.Instance.DefaultCS;
            Primitive searchObject = Primitive.FromWkt(wkt);

            if (coordSystemCode != dcs)
            {
                GeoTransform transform = GeoTransform.FromCodes(coordSystemCode, dcs);
                searchObject = searchObject.Transform(transform);
            }         

            double density;

            switch (searchObject.GeometryType)
            {
                case GeometryType.Line:
                    density = PrimitiveOp.GetPerimeter(searchObject);
                    break;
                case GeometryType.Polygon:
                    density = PrimitiveOp.GetArea(searchObject);
                    break;
                default:
                    density = 1;
                    break;
            }

            // The primitive is already in the default system, so passing dcs here prevents a
            // second transformation.
            return GetPopulationBySpatialFilter(layerName, searchObject, dcs, filter) / density;
        }

        public int GetPopulationBySpatialFilter(string layerName, string wkt, int coordSystemCode, string filter = null)
        {
            var dcs = CommonSettings.Instance.DefaultCS;
            Primitive searchObject = Primitive.FromWkt(wkt);

            // Reprojection happens only when the caller's code differs from the default one, so
            // later area and perimeter measurements use one consistent system.
            if (coordSystemCode != dcs)
            {
                GeoTransform transform = GeoTransform.FromCodes(coordSystemCode, dcs);
                searchObject = searchObject.Transform(transform);
            }

            return GetPopulationBySpatialFilter(layerName, searchObject, dcs, filter);            
        }  
        
        /// <summary>
        /// Sums population over all intersected objects, scaling polygon pieces by the share of
        /// their original area that falls inside the search geometry.
        /// </summary>
        private int GetPopulationBySpatialFilter(string layerName, Primitive primitive, int coordSystemCode, string filter = null)
        {
            int population = 0;
            var intercects = _geoProvider.GetIntersection(
                            layerName, primitive, coordSystemCode, filter, FULL_GEOMETRY_FIELD_NAME);

            population += intercects.Select(mo =>
            {
                int pop = GetValue<int>(mo, layerName, POPULATION_FIELD_NAME, 0);

                if (mo.Geometry.GeometryType == Cylevo.InterMap.Geometry.GeometryType.Polygon)
                {
                    // An empty polygon is the fallback when the original geometry attribute is
                    // missing, which leaves the population unscaled.
                    Primitive originalGeometry = GetValue(mo, layerName, FULL_GEOMETRY_FIELD_NAME, new Primitive(Cylevo.InterMap.Geometry.GeometryType.Polygon));

                    // we need to split

                    if (!originalGeometry.IsEmpty)
                    {
                        // Rounds up the proportional share; for example 1000 people with a clipped
                        // area of 30 out of 90 gives 333.33, which becomes 334.
                        pop =
                             (int)Math.Ceiling(
                                    pop * PrimitiveOp.GetArea(mo.Geometry) / PrimitiveOp.GetArea(originalGeometry));
                    }
                }

                return pop;

            }).Sum();          

            return population;
        }

        /// <summary>
        /// Reads a semantic attribute with a fallback value; layerName does not take part in the
        /// lookup.
        /// </summary>
        private T GetValue<T>(MapObject mo, string layerName, string semanticFieldName, T defaultValue)
        {
            return mo.Semantics.TryGetValue<T>(semanticFieldName, defaultValue);
        }        
    }
}
