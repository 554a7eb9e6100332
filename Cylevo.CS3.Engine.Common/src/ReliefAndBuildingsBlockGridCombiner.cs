using Cylevo.InterMap.Grids;

namespace Cylevo.CS3.Engine.Common
{
    /// <summary>
    /// Комбинирование зданий с рельефом
    /// </summary>
    public class ReliefAndBuildingsBlockGridCombiner : ResamplingBlockGridProvider
    {
        #region Properties

        /// <summary>
        /// Высота зданий по умолчанию
        /// </summary>
        public double DefaultBuildingHeight { get; set; } = 10.0;

        /// <summary>
        /// Сетка зданий.
        /// </summary>
        public IGridF BuildingsGrid { get; set; }

        #endregion

        #region .ctor

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="reliefGrid">Сетка рельефа (данных рельефа)</param>
        /// <param name="buildingsGrid">Сетка зданий (данных о зданиях)</param>
        /// <param name="blockSize">Размер блока</param>
        /// <param name="cacheSize">Размер кэша</param>
        public ReliefAndBuildingsBlockGridCombiner(
            IGridF reliefGrid, IGridF buildingsGrid, int blockSize = DefaultBlockSize, int cacheSize = DefaultCacheSize)
            : base(reliefGrid, buildingsGrid.StepX, blockSize, cacheSize)

        {
            //Проверка совместимости
            if (reliefGrid.CoordinateSystemCode != buildingsGrid.CoordinateSystemCode)
            {
                // Building cells are added to relief cells by row and column, so both grids must
                // share a coordinate system.
                throw new System.ArgumentException();
            }
            // The output step is taken from the buildings grid, and BuildingsGrid.TryGet reads by
            // output row and column, so the two indexings line up.
            BuildingsGrid = buildingsGrid;
        }

        #endregion

        /// <summary>
        /// Данные блока
        /// </summary>
        /// <param name="startRow">Начальная строка</param>
        /// <param name="startCol">Начальная колонка</param>       
        protected override double[,] GetBlockData(int startRow, int startCol)
        {
            // Only the float path carries building heights; the double path throws.
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Данные блока
        /// </summary>
        /// <param name="startRow">Начальная строка</param>
        /// <param name="startCol">Начальная колонка</param>
        protected override float[,] GetBlockDataF(int startRow, int startCol)
        {
            var result = base.GetBlockDataF(startRow, startCol);
            for (int i = 0; i < BlockSize; i++)
            {
                for (int j = 0; j < BlockSize; j++)
                {
                    // Cells outside the buildings grid count as 0 and add nothing.
                    float building = BuildingsGrid.TryGet(startRow + i, startCol + j) ?? default(float);
                    if (building != 0.0f)
                    {
                        // The building cell value scales DefaultBuildingHeight. For example, 1
                        // adds 10 m and 2 adds 20 m.
                        result[i, j] += (float)(building * DefaultBuildingHeight);
                    }
                }
            }
            return result;
        }
    }
}
