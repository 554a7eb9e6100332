namespace Cylevo.InterMap.Geometry
{
    /// <summary>
    /// Starts at 1, so a zero value matches no member.
    /// </summary>
    public enum OverlayType : byte
    {
        Touch = 1,

        Overlap,
        
        Inside,

        // Names the callers use for the same checks.
        Intersects = Touch,
        Intersect = Touch,
        INTERSECT = Touch,
        Contains = Overlap,
        Within = Inside,
        LEFT = Inside,
    }
}
