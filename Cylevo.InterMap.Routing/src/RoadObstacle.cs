using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap.Routing {
  /// <summary>
  /// Препятствие, как то запрет проезда по всему сегменту, запрет поворот, ограничения скорости.
  /// </summary>
  public class RoadObstaсle {
    /// <summary>
    /// The Penalty applies to this geometry.
    /// </summary>
    public Primitive Geometry { get; set; }

    /// <summary>
    /// Штраф перемещения. Если это бесконечность, то объект закрывает проезд.
    /// </summary>
    public double Penalty { get; set; } = double.PositiveInfinity;
  }
}
