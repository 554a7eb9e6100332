/*
 * How to zoom: to a distance, the entire map or an entire layer.
 */
namespace Cylevo.InterMap.MifMid
{
    internal enum ZoomType
    {
        Distance = 0,
        EntireMap = 1,
        EntireLayer = 2,
    }
}
