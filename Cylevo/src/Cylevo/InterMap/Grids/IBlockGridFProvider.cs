namespace Cylevo.InterMap.Grids
{
    /// <summary>
    /// Float counterpart of IBlockGridProvider. Each block taken with GetBlock is returned through
    /// ReleaseBlock with the same start row and column.
    /// </summary>
    public interface IBlockGridFProvider
    {
        /// <summary>
        /// Returns block or creates empty block if this doesn't exist
        /// </summary>
        float[,] GetBlock(int startRow, int startCol);

        /// <summary>
        /// Releases block
        /// </summary>
        void ReleaseBlock(int startRow, int startCol, float[,] blockData, bool isModified);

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
