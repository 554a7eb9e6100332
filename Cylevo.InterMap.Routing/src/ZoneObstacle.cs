/*
 * A zone obstacle whose entry penalty is the inherited Penalty, infinite unless set.
 */
namespace Cylevo.InterMap.Routing {
  public class ZoneObstacle : RoadObstaсle {
    public double PenaltyPerMeter { get; set; }

    public double EnterZonePenalty { get { return Penalty; } set { Penalty = value; } }

    public double ExitZonePenalty { get; set; }
  }
}
