namespace Cylevo.InterMap
{
    /// <summary>
    /// Положение подписи относительно линии.
    /// </summary>
    public enum PolylineLabelAlignment
    {
        /// <summary>Над линией.</summary>
        AboveLine,

        /// <summary>Под линией.</summary>
        BelowLine,

        /// <summary>По центру линии.</summary>
        AlignCenter,

        /// <summary>Не задано.</summary>
        None
    }
}
