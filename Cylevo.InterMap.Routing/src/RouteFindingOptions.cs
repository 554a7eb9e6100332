namespace Cylevo.InterMap.Routing {
  /// <summary>
  /// Параметры для поиска маршрута
  /// </summary>
  public class RouteFindingOptions {
    /// <summary>
    /// Ширина ТС, метров
    /// </summary>
    public double? VehicleWidth { get; set; }

    /// <summary>
    /// Длина ТС, метров
    /// </summary>
    public double? VehicleLength { get; set; }

    /// <summary>
    /// Высота ТС, метров
    /// </summary>
    public double? VehicleHeight { get; set; }

    /// <summary>
    /// Вес ТС в тоннах.
    /// </summary>
    public double? VehicleWeight { get; set; }
  }
}
