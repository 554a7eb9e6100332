/*
 * Report settings with nothing beyond the inherited template path and snapshots.
 */
namespace Cylevo.CS3.Configurations.Reports
{
    public class SolidExplosivReport : TaskReport
    {
    }
}
