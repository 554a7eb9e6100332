namespace Cylevo.CS3.Model.ReactorDestruction
{
    /// <summary>
    /// Фаза аварии
    /// </summary>
    public enum AccidentPhases
    {
        /// <summary>
        /// Ранняя фаза
        /// </summary>
        EarlyPhase,

        /// <summary>
        /// Средняя фаза
        /// </summary>
        MiddlePhase
    }
}
