using System;

namespace Cylevo.InterMap.Helpers
{
    /// <summary>
    /// Сведения о среде исполнения.
    /// </summary>
    public static class EnvironmentHelper
    {
        /// <summary>
        /// Возвращает true при работе под Linux (Unix).
        /// </summary>
        public static bool IsLinux()
        {
            return Environment.OSVersion.Platform == PlatformID.Unix;
        }
    }
}
