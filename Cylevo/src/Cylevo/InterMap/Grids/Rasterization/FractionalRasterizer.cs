/*
 * Dispatches primitives to a polygon rasterizer or a polyline-and-point rasterizer that share one
 * transform and clip. When started on a grid, it wraps each primitive's procedure in Begin(grid)
 * and End, if that procedure also implements IGridProcessor. Instances are taken from and returned
 * to a static pool shared across threads under a lock.
 */
using System;
using System.Collections.Generic;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap.Grids.Rasterization
{
    /// <summary>
    /// Растеризатор с частичным заполнением ячеек: полигоны передаются
    /// <see cref="FractionalPolygonRasterizer"/>, полилинии и точки - <see cref="FractionalPolylineAndPointRasterizer"/>.
    /// Экземпляры берутся из пула методом <see cref="GetOrCreateInstance"/> и возвращаются в него
    /// методом <see cref="ReleaseInstance"/>.
    /// </summary>
    internal class FractionalRasterizer : IPrimitiveRasterizer, IGridProcessor
    {
        /// <summary>
        /// Static and shared by all threads; every access locks the stack itself.
        /// </summary>
        private static readonly Stack<FractionalRasterizer> _Pool = new Stack<FractionalRasterizer>();

        private readonly FractionalPolygonRasterizer _PolygonRasterizer = new FractionalPolygonRasterizer();
        private readonly FractionalPolylineAndPointRasterizer _PolylineRasterizer = new FractionalPolylineAndPointRasterizer();
        private IGrid _Grid;

        /// <summary>
        /// Возвращает свободный экземпляр из пула или создает новый
        /// </summary>
        public static FractionalRasterizer GetOrCreateInstance()
        {
            // Only the pop is locked; when the pool is empty, a new instance is built outside the
            // lock.
            lock (_Pool)
            {
                if (_Pool.Count > 0)
                    return _Pool.Pop();
            }
            return new FractionalRasterizer();
        }

        /// <summary>
        /// Возвращает экземпляр в пул
        /// </summary>
        public static void ReleaseInstance(FractionalRasterizer rasterizer)
        {
            if (rasterizer == null)
                throw new ArgumentNullException("rasterizer");
            lock (_Pool)
            {
                _Pool.Push(rasterizer);
            }
        }

        /// <summary>
        /// Начинает растеризацию на гриде. Процедуры, обрабатывающие гриды, получают этот грид.
        /// </summary>
        public void Begin(IGrid grid)
        {
            // _Grid is assigned after the call because the overload below clears it, so starting
            // on a plain extent leaves no grid for procedures.
            Begin(grid.IsAutoExpand ? ExtentD.Infinite : grid.Extent, grid.StepX, grid.StepY, grid.StartPoint.X, grid.StartPoint.Y);
            _Grid = grid;
        }

        public void Begin(ExtentD extent, double stepX = 1, double stepY = 1, double startX = 0, double startY = 0)
        {
            _Grid = null;
            // Both inner rasterizers get the same transform and clip, so either kind of primitive
            // lands on the same cells.
            _PolygonRasterizer.Begin(extent, stepX, stepY, startX, startY);
            _PolylineRasterizer.Begin(extent, stepX, stepY, startX, startY);
        }

        public void End()
        {
            _Grid = null;
            _PolygonRasterizer.End();
            _PolylineRasterizer.End();
        }

        public void ProcessPrimitive(Primitive primitive, IScanlineProcedure procedure)
        {
            // Polygons go to the polygon rasterizer, and every other geometry type goes to the
            // polyline-and-point one.
            var gridProcessor = _BeginProcedure(procedure);
            if (primitive.GeometryType == GeometryType.Polygon)
                _PolygonRasterizer.ProcessPrimitive(primitive, procedure);
            else
                _PolylineRasterizer.ProcessPrimitive(primitive, procedure);
            if (gridProcessor != null)
                gridProcessor.End();
        }

        public void ProcessRectangle(ExtentD extent, IScanlineProcedure procedure)
        {
            var gridProcessor = _BeginProcedure(procedure);
            _PolygonRasterizer.ProcessRectangle(extent, procedure);
            if (gridProcessor != null)
                gridProcessor.End();
        }

        /// <summary>
        /// Returns the procedure as an IGridProcessor already begun on the current grid, or null
        /// when it is not one or no grid was given, in which case the caller ends nothing.
        /// </summary>
        private IGridProcessor _BeginProcedure(IScanlineProcedure procedure)
        {
            var gridProcessor = procedure as IGridProcessor;
            if (gridProcessor == null || _Grid == null)
                return null;
            gridProcessor.Begin(_Grid);
            return gridProcessor;
        }
    }
}
