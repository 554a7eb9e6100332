namespace Cylevo.InterMap.Grids.Implementation
{
    /// <summary>
    /// Выделение блоков для блочных сеток
    /// </summary>
    internal static class GridBlockPool
    {
        /// <summary>
        /// Выделяет квадратный блок заданного размера
        /// </summary>
        public static double[,] AllocateBlock(int blockSize)
        {
            return new double[blockSize, blockSize];
        }
    }
}
