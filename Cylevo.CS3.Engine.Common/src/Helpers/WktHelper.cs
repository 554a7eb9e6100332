using System;

namespace Cylevo.CS3.Engine.Common.Helpers
{
    /// <summary>
    /// Помошник для работы с Wkt объекта
    /// </summary>
    public static class WktHelper
    {
        /// <summary>
        /// Определить, является ли Wkt пустой областью
        /// </summary>
        /// <param name="wkt">Необходимый объект</param>
        /// <returns>TRUE - Если область пуста</returns>
        public static bool IsEmpty(string wkt)
        {
            if (String.IsNullOrEmpty(wkt))
            {
                return true;
            }

            // Matches WKT such as "POINT EMPTY" without regard to case. The leading space means a
            // bare "EMPTY" is not matched.
            return (wkt.ToLower().Contains(" empty"));
        }
    }
}
