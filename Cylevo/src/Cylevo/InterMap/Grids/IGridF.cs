/*
 * Extends IGrid with float cell access; the indexers, GetBilinear, GetNearest and Lock hide
 * IGrid's same-signature members, so callers holding an IGrid reference get the double versions.
 */
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap.Grids
{
    public interface IGridF : IGrid
    {
        float this[int row, int col] { get; set; }

        float this[Pos2I pos] { get; set; }

        float GetBilinear(PointD point);

        float GetNearest(PointD point);
        
        LockedGridF Lock(int startRow, int startCol, int numRows, int numCols, GridLockMode lockMode = GridLockMode.ReadWrite);
        void Unlock(LockedGridF lockedGrid);

    }
}
