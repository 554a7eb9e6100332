namespace Cylevo.InterMap.Grids
{
    /// <summary>
    /// ReadWrite is 0, so it is the value of an uninitialised GridLockMode.
    /// </summary>
    public enum GridLockMode
    {
        /// <summary>
        /// Грид может быть прочитан и записан в блоке
        /// </summary>
        ReadWrite,

        /// <summary>
        /// Грид блокируется только для чтения. После съема блокировки
        /// не записывается
        /// </summary>
        ReadOnly,

        /// <summary>
        /// Грид может быть прочитан и записан. После съема блокировки
        /// записывается только при изменениии данных
        /// </summary>
        WriteDirty,

        /// <summary>
        /// То же, что <see cref="ReadOnly"/>
        /// </summary>
        Read = ReadOnly,
    }
}
