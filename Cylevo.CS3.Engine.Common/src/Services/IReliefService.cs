/*
 * Contract for a relief source. It offers asynchronous grid and single-point lookups, and reports
 * its extent, coordinate system code and grid step.
 */
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;
using System.Threading.Tasks;

namespace Cylevo.CS3.Engine.Common.Services
{
    public interface IReliefService : IService
    {
        Task<Grid> ReliefMatrixAsync(SpatialMatrixProperties properties);
        Task<double> ReliefPointAsync(PointD point);
        ExtentD GetExtent();
        int CoordSystemCode { get; }
        double GridStep { get; }
    }
}
