/*
 * Supplies fixed Russian display texts as read-only static properties: a label for "none" and a
 * name for each geometry type, from point through complex. Each getter returns a constant literal,
 * so nothing here depends on culture or resource files.
 */
namespace Cylevo.InterMap.Resources
{
    /// <summary>
    /// Строки интерфейса сборки.
    /// </summary>
    internal static class Strings
    {
        internal static string None
        {
            get { return "Нет"; }
        }

        internal static string GeometryType_Point
        {
            get { return "Точка"; }
        }

        internal static string GeometryType_Polyline
        {
            get { return "Линия"; }
        }

        internal static string GeometryType_Polygon
        {
            get { return "Полигон"; }
        }

        internal static string GeometryType_Grid
        {
            get { return "Грид"; }
        }

        internal static string GeometryType_Raster
        {
            get { return "Растр"; }
        }

        internal static string GeometryType_Complex
        {
            get { return "Составной"; }
        }
    }
}
