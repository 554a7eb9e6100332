using Cylevo.CS3.Model.Flood.Freshet;
using Cylevo.CS3.Model.Operations;
using System.ServiceModel;

namespace Cylevo.CS3.Service.Wcf.Flood.Freshet
{
    /// <summary>
    /// WCF contract for flood forecasting. Each Create operation returns a prefilled sample task,
    /// and the matching Execute operation takes that task and returns it with results. The default
    /// values of the optional parameters in GetRequiredForces belong to the .NET signature only.
    /// They are not carried in the service contract, so clients built from service metadata must
    /// send every argument explicitly. A change to any signature here changes the contract that
    /// existing clients depend on.
    /// </summary>
    [ServiceContract]
    public interface IFreshetService
    {
        /// <summary>
        /// Создает модель задачи на прогнозирование зоны затопления.
        /// </summary>
        [OperationContract]
        FreshetTask CreateTask();

        /// <summary>
        /// Выполняет прогноз зоны затопления.
        /// </summary>
        /// <param name="task">Задача на прогнозирование зоны затопления.</param>
        /// <returns>Модель задачи с результатами расчета.</returns>
        [OperationContract]
        FreshetTask ExecuteTask(FreshetTask task);

        /// <summary>
        /// Создает модель задачи на прогнозирование зоны затопления.
        /// </summary>
        [OperationContract]
        FreshetZoneTask CreateFreshetZoneTask();

        /// <summary>
        /// Выполняет прогноз зоны затопления.
        /// </summary>
        /// <param name="task">Задача на прогнозирование зоны затопления.</param>
        /// <param name="key">Ключ.</param>
        /// <returns>Модель задачи с результатами расчета.</returns>
        [OperationContract]
        FreshetZoneTask ExecuteFreshetZoneTask(FreshetZoneTask task, string key);

        /// <summary>
        /// Возвращает список имен типов русел.
        /// </summary>
        [OperationContract]
        string[] GetRoughnessFactorNames();

        /// <summary>
        /// Возвращает глубину затопления в переданной точке.
        /// </summary>
        /// <param name="taskHash">Идентификатор задачи.</param>
        /// <param name="pointInWkt">Точка в формате WKT.</param>
        /// <param name="coordSystemCode">Код системы координат.</param>
        /// <returns>Глубина затопления.</returns>
        [OperationContract]
        double GetDepthOfFlooding(string taskHash, string pointInWkt, int coordSystemCode);

        /// <summary>
        /// Возвращает необходимые силы и средства.
        /// </summary>
        /// <param name="floodZoneWkt">Строка в формате WKT с описанием границы зоны затопления.</param>
        /// <param name="coordSystemId">Код системы координат.</param>
        /// <param name="floatingCrafts">Массив идентификаторов плавучих средств.</param>
        /// <param name="landTransports">Массив идентификаторов сухопутных средств.</param>
        /// <param name="researchTime">Время, необходимое на рекогносцировку ЧС(человек - час).</param>
        /// <param name="researchForRiverTime">Время FreshetWorker на рекогносцировку (инженерную разведку) реки и пути эвакуации ― числа строк объектов в таблице «Гидрограф» (человек - час).</param>
        /// <param name="evacuationTime">Время, необходимое для проведения эвакуации (человек - час).</param>
        /// <param name="aerialReconnaissanceTime">Время, необходимое для воздушной разведки (человек - час).</param>
        /// <returns>Необходимые силы и средства.</returns>
        [OperationContract]
        RequiredForce GetRequiredForces(string floodZoneWkt, int coordSystemId, TransportType[] floatingCrafts, TransportType[] landTransports, int researchTime = 0, int researchForRiverTime = 0, int evacuationTime = 0, int aerialReconnaissanceTime = 0);
    }
}
