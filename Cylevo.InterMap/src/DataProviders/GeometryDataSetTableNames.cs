/*
 * Holds the name of the table that describes geometry sources in a data set.
 */
namespace Cylevo.InterMap.DataProviders
{
    internal static class GeometryDataSetTableNames
    {
        public const string SourcesInfo = "SourcesInfo";
    }
}
