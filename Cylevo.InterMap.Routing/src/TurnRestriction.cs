using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap.Routing {
  /// <summary>
  /// Запрет поворота.
  /// </summary>
  public class TurnRestriction {
    public long FromRoadSegmentId {
      get; set;
    }
    public long ToRoadSegmentId {
      get; set;
    }
    public TurnRestrictionType RestrictionType { get; set; }
    /// <summary>
    /// The junction point is used to choose between candidate shared vertices. It must be set for
    /// the restriction to be applied.
    /// </summary>
    public PointD? JointLocation { get; set; }

    public override string ToString() {
      // For example, "12-34:No", with "; X=..; Y=.." appended when a location is known.
      var s = string.Format("{0}-{1}:{2}", FromRoadSegmentId, ToRoadSegmentId, RestrictionType);
      if (JointLocation.HasValue) {
        s += string.Format("; X={0}; Y={1}", JointLocation.Value.X, JointLocation.Value.Y);
      }
      return s;
    }
  }

  /// <summary>
  /// Тип запрета поворота.
  /// </summary>
  public enum TurnRestrictionType {
    /// <summary>
    /// Только поворот по указанному.
    /// </summary>
    Only = 0,

    /// <summary>
    /// Запрет поворота по указанному.
    /// </summary>
    No = 1
  }
}
