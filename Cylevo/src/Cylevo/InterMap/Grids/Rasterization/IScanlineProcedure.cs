namespace Cylevo.InterMap.Grids.Rasterization
{
    /// <summary>
    /// Процедура обработки сканлиний (полосок)
    /// </summary>
    public interface IScanlineProcedure
    {
        /// <summary>
        /// Covers one row from startCol to endCol. weight is the coverage passed to the procedure.
        /// </summary>
        void ProcessScanLine(int row, int startCol, int endCol, float weight);
    }
}
