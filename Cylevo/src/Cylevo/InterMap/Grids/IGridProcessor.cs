/*
 * Declares a Begin and End pair that brackets work on one grid.
 */
namespace Cylevo.InterMap.Grids
{
    public interface IGridProcessor
    {
        void Begin(IGrid grid);

        void End();
    }
}
