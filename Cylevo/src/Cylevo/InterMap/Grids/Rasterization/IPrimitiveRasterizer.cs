/*
 * Declares a rasterizer that turns primitives or rectangles into scanline runs passed to an
 * IScanlineProcedure.
 */
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap.Grids.Rasterization
{
    /// <summary>
    /// Растеризация примитивов
    /// </summary>
    public interface IPrimitiveRasterizer : IGridProcessor
    {
        /// <summary>
        /// Растеризует примитив
        /// </summary>
        void ProcessPrimitive(Primitive primitive, IScanlineProcedure procedure);

        void ProcessRectangle(ExtentD extent, IScanlineProcedure procedure);

        /// <summary>
        /// Overloads the inherited Begin(IGrid) to start from an extent and cell steps instead of a
        /// grid; the defaults are unit steps from start 0, 0.
        /// </summary>
        void Begin(ExtentD extent, double stepX = 1, double stepY = 1, double startX = 0, double startY = 0);
    }
}
