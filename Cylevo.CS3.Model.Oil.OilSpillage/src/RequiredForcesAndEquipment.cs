namespace Cylevo.CS3.Model.Oil.OilSpillage
{
    /// <summary>
    /// Output of the crews and equipment estimate; AllForceQuantity is a separate figure next to
    /// the three personnel counts, not computed here.
    /// </summary>
    public class RequiredForcesAndEquipment
    {
        // итоговая производительность нефтесборных устройств (тонн/час);
        public double TotalPerformanceOilSkimmer { get; set; }
        // производительность одного нефтесборного устройства, заявленном нефтесборочной компанией (тонн/час);
        public double PerformanceOilSkimmer { get; set; }

        // количество нефтесборных устройств (в штуках);
        public int TotalOilSkimmerQuantity { get; set; }
        // количество бульдозеров (в штуках);
        public int BulldozerQuantity { get; set; }
        // количество экскаваторов (в штуках);
        public int ExcavatorQuantity { get; set; }

        // количество персонала, необходимого для локализации разлива нефти (в человеках);
        public int PersonellQuantityForLocalizationSpill { get; set; }
        // количество персонала, необходимого для сбора разлитой нефти (в человеках);
        public int PersonellQuantityForCollectSpilledOil { get; set; }
        // количество персонала, необходимого для доставки техники (в человеках);
        public int PersonellQuantityForDeliveryEquipment { get; set; }

        // количество всего привлекаемого персонала (в человеках);
        public int AllForceQuantity { get; set; }
        // длина боновых заграждений (метров);
        public double OilBoomLength { get; set; }
        // длина берегопротекционных заграждений на непегкодоступном побережье (метров);
        public double ShoreProtectionLength { get; set; }

        // время на развертывание сил и средств (часов).
        public double OperationTime { get; set; }
    }
}
