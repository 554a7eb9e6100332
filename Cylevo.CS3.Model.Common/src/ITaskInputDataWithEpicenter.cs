/*
 * Input data exposing epicenter latitude, longitude and coordinate system code.
 */
namespace Cylevo.CS3.Model.Common
{
    public interface ITaskInputDataWithEpicenter
    {
        double GetLatitude();
        double GetLongitude();
        int GetEpicenterCoordSystemCode();
    }
}
