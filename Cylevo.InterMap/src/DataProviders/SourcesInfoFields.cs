/*
 * Column names for the SourcesInfo table describing geometry sources: id, table and source names,
 * geometry type, coordinate system, index change time, sizes and extent bounds.
 */
namespace Cylevo.InterMap.DataProviders
{
    internal static class SourcesInfoFields
    {
        public const string Id = "Id";
        public const string TableName = "TableName";
        public const string SourceName = "SourceName";
        public const string GeometryType = "GeometryType";
        public const string CoordSystem = "CoordSystem";
        public const string IndexChangedTime = "IndexChangedTime";
        public const string XSize = "XSize";
        public const string YSize = "YSize";
        public const string XMin = "XMin";
        public const string XMax = "XMax";
        public const string YMin = "YMin";
        public const string YMax = "YMax";
    }
}
