/*
 * Lists kinds of geographic layer; Unknown comes first, so it is the default value.
 */
namespace Cylevo.CS3.Engine.Common
{
    public enum GeoLayerType
    {
        Unknown,
        Forest,
        ForestFireBarrier,
        Rivers,
        ForestLayer,
        ForestCoverGridGenerated,
        Hydrography,
        Ground
    }
}
