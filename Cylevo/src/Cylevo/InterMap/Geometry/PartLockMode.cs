using System;

namespace Cylevo.InterMap.Geometry
{
    /// <summary>
    /// ReadWrite is 3, which equals ReadOnly | WriteOnly, so HasFlag checks on either single mode
    /// succeed for it.
    /// </summary>
    [Flags]
    public enum PartLockMode
    {
        /// <summary>
        /// Заблокировать только на чтение
        /// </summary>
        ReadOnly = 1,

        /// <summary>
        /// Заблокировать только на запись
        /// </summary>
        WriteOnly,

        /// <summary>
        /// Заблокировать на чтение и запись
        /// </summary>
        ReadWrite,
        
    }
}
