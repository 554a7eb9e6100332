namespace Cylevo.InterMap
{
    /// <summary>
    /// Система координат, построенная средствами Proj4Net
    /// </summary>
    internal interface IProj4NetCoordinateSystem
    {
        /// <summary>
        /// Система координат в терминологии Proj4Net
        /// </summary>
        Proj4Net.CoordinateReferenceSystem CoordinateReferenceSystem { get; }
    }
}
