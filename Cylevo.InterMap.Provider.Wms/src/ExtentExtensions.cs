using System.Globalization;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap.Provider.Wms
{
    public static class ExtentExtensions
    {
        /// <summary>
        /// Экстент в виде параметра BBOX запроса WMS: "xmin,ymin,xmax,ymax"
        /// </summary>
        public static string ToWMSExtent(this ExtentF extent)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", extent.XMin, extent.YMin, extent.XMax, extent.YMax);
        }
    }
}
