using System;
using System.Linq;
using Cylevo.CS3.Model.Common;
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.Common.Helpers
{
    public static class LicenseExtension
    {
        /// <summary>
        /// Проверка региона лицензии
        /// </summary>
        /// <param name="license">Лицензия</param>
        /// <param name="componentId">Код компонента</param>
        /// <param name="geom">Регион для проверки</param>
        /// <exception cref="UnauthorizedAccessException">Если лицензия не разрешает сервису работать в указанных координатах выбросит исключение</exception> 
        public static void CheckComponent(this License license, string componentId, Primitive geom)
        {
            // The component code is validated before any region check.
            License.ValidateComponent(componentId);
            if (!license.CheckRegion(componentId, geom))
            {
                throw new UnauthorizedAccessException($"Компонент '{componentId}' не лицензирован для работы по указанным координатам.");
            }
        }

        /// <summary>
        /// Проверка региона лицензии
        /// </summary>
        /// <param name="license">Лицензия</param>
        /// <param name="componentId">Код компонента</param>
        /// <param name="geom">Регион для проверки</param>
        public static bool CheckRegion(this License license, string componentId, Primitive geom)
        {
            // Only components that have not expired count. An expiry equal to the current time
            // still counts. Codes are compared case-insensitively.
            var filteredComponents = license.Components.Where(licenseComponent => licenseComponent.Code.Equals(componentId, StringComparison.InvariantCultureIgnoreCase) && licenseComponent.ExpiredDate >= DateTime.Now);

            foreach (var component in filteredComponents)
            {
                // An entry without an area grants the component everywhere.
                if (string.IsNullOrEmpty(component.AreaWKT)) return true;
                // License areas are read as code 4326. geom is assumed to be in the same system,
                // since no transform is made here.
                if (Primitive.FromWkt(component.AreaWKT, 4326).IntersectsWith(geom))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Проверка региона лицензии
        /// </summary>
        /// <param name="license">Лицензия</param>
        /// <param name="componentId">Код компонента</param>
        /// <param name="longitude">Долгота</param>
        /// <param name="latitude">Широта</param>
        public static void CheckComponent(this License license, string componentId, double longitude, double latitude)
        {
            // The coordinates are narrowed to float, which loses precision beyond about 7
            // significant digits.
            license.CheckComponent(componentId, PrimitiveFactory.Point((float)longitude, (float)latitude));
        }
    }
}
