using System;

namespace Cylevo.CS3.Configurations.ValueConverters
{
    /// <summary>
    /// Преобразователь значения поля источника при сопоставлении полей слоя.
    /// </summary>
    public abstract class ValueConverter
    {
        public abstract object Convert(object from, Type resultType);
    }
}
