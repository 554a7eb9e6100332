using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.BuildingCooling
{
    /// <summary>
    /// Исходные данные расчёта остывания зданий
    /// </summary>
    [DataContract]
    public class BuildingCoolingInputData
    {
        [DataMember]
        public List<FreezeHouse> FreezHouses { get; set; } = new List<FreezeHouse>();

        /// <summary>
        /// Температура наружного воздуха, °С
        /// </summary>
        [DataMember]
        public double Temperature { get; set; }

        [DataMember]
        public double? MinCoolingTemperature { get; set; }

        [DataMember]
        public int? AccumulationCoefficient { get; set; }
    }

    /// <summary>
    /// Результат расчёта остывания зданий и распределения жителей по ПВР
    /// </summary>
    [DataContract]
    public class BuildingCoolingResult
    {
        [DataMember]
        public List<FreezeHouse> Buildings { get; set; }

        /// <summary>
        /// Время, за которое нужно устранить аварию (наименьшее время остывания)
        /// </summary>
        [DataMember]
        public TimeSpan LiquidationTime { get; set; }

        [DataMember]
        public List<PVRDistribution> PVRDistribution { get; set; }

        [DataMember]
        public AffectedObject[] AffectedObjects { get; set; }
    }

    /// <summary>
    /// Распределение жителей здания по пунктам временного размещения
    /// </summary>
    [DataContract]
    public class PVRDistribution
    {
        [DataMember]
        public FreezeHouse House { get; set; }

        [DataMember]
        public List<PVRRoute> PVRRoutes { get; set; }
    }

    /// <summary>
    /// Маршрут до ПВР
    /// </summary>
    [DataContract]
    public class PVRRoute
    {
        [DataMember]
        public string PVRId { get; set; }

        [DataMember]
        public string PVRName { get; set; }

        [DataMember]
        public double Distance { get; set; }

        [DataMember]
        public int NumPeople { get; set; }

        [DataMember]
        public string RouteWkt { get; set; }
    }
}
