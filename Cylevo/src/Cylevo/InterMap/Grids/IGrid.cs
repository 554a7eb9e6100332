using Cylevo.InterMap.Geometry;
using System;

namespace Cylevo.InterMap.Grids
{
    /// <summary>
    /// Cells are addressed by row and column within StartRow..EndRow and StartCol..EndCol.
    /// GetRowIndex, GetColIndex and GetPoint map between cells and coordinates using StepX and
    /// StepY.
    /// </summary>
    public interface IGrid
    {
        double StepX { get; }
        double StepY { get; }
        ExtentD Extent { get; }
        PointD StartPoint { get; }

        int StartRow { get; }
        int StartCol { get; }
        int EndRow { get; }
        int EndCol { get; }

        bool IsReadonly { get; }
        bool IsAutoExpand { get; }

        int CoordinateSystemCode { get; }

        /// <summary>
        /// Название сетки
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Единицы измерения значений
        /// </summary>
        string ValueUnits { get; }

        /// <summary>
        /// Both indexers have a setter even when IsReadonly is true.
        /// </summary>
        double this[int row, int col] { get; set; }

        double this[Pos2I pos] { get; set; }

        double GetBilinear(PointD point);

        double GetNearest(PointD point);

        void SetNearest(PointD point, double value);

        int GetRowIndex(PointD point);

        int GetColIndex(PointD point);

        PointD GetPoint(int row, int col);

        /// <summary>
        /// Создаёт прокси-объект для доступа к значениям грида, используя указанный режим блокировки
        /// </summary>
        LockedGrid Lock(int startRow, int startCol, int numRows, int numCols, GridLockMode lockMode = GridLockMode.ReadWrite);
        /// <summary>
        /// Takes the LockedGrid returned by Lock on the same grid.
        /// </summary>
        void Unlock(LockedGrid lockedGrid);

        /// <summary>
        /// Создает кэширующий грид из указанного региона
        /// </summary>
        Grid ToGrid(int startRow, int startCol, int numRows, int numCols);

        /// <summary>
        /// Создает кэширующий грид из указанного региона. Тип ячеек приводится к типу float
        /// </summary>
        GridF ToGridF(int startRow, int startCol, int numRows, int numCols);

        /// <summary>
        /// Размер ячейки по оси X. Только для чтения
        /// </summary>
        [Obsolete("Заменить на StepX")]
        double ScaleX { get; }
        /// <summary>
        /// Размер ячейки по оси Y. Только для чтения
        /// </summary>
        [Obsolete("Заменить на StepY")]
        double ScaleY { get; }
    }
}
