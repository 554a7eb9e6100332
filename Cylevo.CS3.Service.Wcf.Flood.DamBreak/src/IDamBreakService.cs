using System.ServiceModel;
using Cylevo.CS3.Model.Flood.DamBreak;
using Cylevo.CS3.Model.Flood.Freshet;
using Cylevo.CS3.Model.Operations;

namespace Cylevo.CS3.Service.Wcf.Flood.DamBreak
{
    /// <summary>
    /// WCF contract implemented by DamBreakService. The C# default values of the optional
    /// GetRequiredForces parameters are applied only by C# callers that reference this interface
    /// directly. They are not carried in service metadata, so proxy clients must pass all eight
    /// arguments. Zero research times mean no reconnaissance.
    /// </summary>
    [ServiceContract]
    public interface IDamBreakService
    {
        /// <summary>
        /// Создает задачу для типовой ЧС "прорыв плотины"
        /// </summary>
        [OperationContract]
        DamBreakTask CreateTask();

        /// <summary>
        /// Выполняет типовую ЧС "Прорыв плотины"
        /// </summary>
        /// <returns>Результат расчета</returns>
        [OperationContract]
        DamBreakTask ExecuteTask(DamBreakTask task);

        /// <summary>
        /// Показатели необходимых сил и средств
        /// </summary>
        /// <param name="floodZoneWkt">зона ЧС в формате WKT</param>
        /// <param name="coordSystemId">ИД системы координат</param>
        /// <param name="floatingCrafts">перечень типов плавсредств</param>
        /// <param name="landTransports">перечень типов наземного транспорта</param>
        /// <param name="researchTime">продолжительность разведки (0 - при отсутствии разведки)</param>
        /// <param name="researchForRiverTime">продолжительность разведки реки (0 - при отсутствии разведки реки)</param>
        /// <param name="evacuationTime">продолжительность евакуации</param>
        /// <param name="aerialReconnaissanceTime">продолжительность воздушной разведки</param>
        /// <returns>Необходимые силы и средства</returns>
        [OperationContract]
        RequiredForce GetRequiredForces(string floodZoneWkt,
            int coordSystemId,
            TransportType[] floatingCrafts,
            TransportType[] landTransports,
            int researchTime = 0,
            int researchForRiverTime = 0,
            int evacuationTime = 0,
            int aerialReconnaissanceTime = 0);
    }
}
