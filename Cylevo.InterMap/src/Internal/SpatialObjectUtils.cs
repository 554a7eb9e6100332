namespace Cylevo.InterMap.Internal
{
    /// <summary>
    /// Изменение идентификации объектов справочников систем координат из диалогов.
    /// </summary>
    internal static class SpatialObjectUtils
    {
        /// <summary>
        /// Задаёт имя и код объекта справочника, сохраняя орган регистрации кода.
        /// </summary>
        public static void SetNameCodeAndAuthority(SpatialObject spatialObject, string name, int code)
        {
            spatialObject.SetNameCodeAndAuthority(name, code, spatialObject.Authority);
        }

        /// <summary>
        /// Задаёт имя, код и орган регистрации кода объекта справочника.
        /// </summary>
        public static void SetNameCodeAndAuthority(SpatialObject spatialObject, string name, int code, CoordinateSystemAuthority authority)
        {
            spatialObject.SetNameCodeAndAuthority(name, code, authority);
        }
    }
}
