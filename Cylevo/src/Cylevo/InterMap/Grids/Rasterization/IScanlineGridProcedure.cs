namespace Cylevo.InterMap.Grids.Rasterization
{
    /// <summary>
    /// Процедура обработки сканлиний, работающая с гридом: растеризатор вызывает Begin(grid) до
    /// сканлиний примитива и End() после них.
    /// </summary>
    public interface IScanlineGridProcedure : IScanlineProcedure, IGridProcessor
    {
    }
}
