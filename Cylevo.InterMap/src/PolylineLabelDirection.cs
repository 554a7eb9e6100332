namespace Cylevo.InterMap
{
    /// <summary>
    /// Направление размещения подписи вдоль линии.
    /// </summary>
    public enum PolylineLabelDirection
    {
        /// <summary>Слева направо (в любом направлении линии).</summary>
        LeftToRight,

        /// <summary>По направлению линии, слева направо.</summary>
        ForwardLeftToRight,

        /// <summary>Только по направлению линии.</summary>
        ForwardOnly,

        /// <summary>Против направления линии.</summary>
        Backward
    }
}
