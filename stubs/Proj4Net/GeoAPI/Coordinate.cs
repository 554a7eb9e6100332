// Заменитель типа GeoAPI.Geometries.Coordinate (библиотека GeoAPI), который 039 передаёт в
// Proj4Net.ICoordinateTransform.Transform: точка с координатами X, Y.
namespace GeoAPI.Geometries
{
    /// <summary>
    /// Координата точки
    /// </summary>
    public class Coordinate
    {
        public double X { get; set; }

        public double Y { get; set; }
    }
}
