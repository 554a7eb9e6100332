namespace Cylevo.InterMap.Grids
{
    /// <summary>
    /// Each block taken with GetBlock is handed back through ReleaseBlock. isModified tells the
    /// provider whether the data changed.
    /// </summary>
    public interface IBlockGridProvider
    {
        /// <summary>
        /// Returns block or creates empty block if this doesn't exist
        /// </summary>
        double[,] GetBlock(int startRow, int startCol);

        /// <summary>
        /// Releases block
        /// </summary>
        void ReleaseBlock(int startRow, int startCol, double[,] blockData, bool isModified);

        /// <summary>
        /// Gives bounds as row and column indices, not coordinates.
        /// </summary>
        void GetBounds(out int startRow, out int startCol, out int endRow, out int endCol);

        int GetBlockSize();
        
        bool IsReadonly();

        bool IsAutoExpand();

        int GetCoordinateSystemCode();

        /// <summary>
        /// Callers lock on this object when they share the provider.
        /// </summary>
        object GetSyncRoot();
    }
}
