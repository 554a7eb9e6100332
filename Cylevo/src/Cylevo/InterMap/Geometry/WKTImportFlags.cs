namespace Cylevo.InterMap.Geometry
{
    /// <summary>
    /// Флаги чтения геометрии из WKT.
    /// </summary>
    public enum WKTImportFlags
    {
        None = 0,
    }
}
