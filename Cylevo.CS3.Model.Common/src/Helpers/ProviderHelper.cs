namespace Cylevo.CS3.Model.Common.Helpers
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Вспомогательные методы для работы с провайдерами.
    /// </summary>
    public static class ProviderHelper
    {
        #region Methods

        /// <summary>
        /// Создать провайдер.
        /// </summary>
        /// <param name="providerType">Полное имя типа провайдера.</param>
        /// <param name="initString">Строка инициализации.</param>
        /// <returns>Объект типа <paramref name="providerType"/>.</returns>
        public static object Create(string providerType, string initString = null)
        {
            // Traces both strings as given, including initString.
            Trace.WriteLine($"Создание провайдера '{providerType}'. Строка инициализации '{initString}'.");

            // Ищем тип
            var type = Type.GetType(providerType);
            if (type == null)
            {
                // Thrown instead of the null Type reaching Activator.
                throw new TypeLoadException(providerType);
            }

            // A null or empty initString uses the parameterless constructor; otherwise the type
            // must have a public constructor taking one string.
            return string.IsNullOrEmpty(initString) ? Activator.CreateInstance(type) : Activator.CreateInstance(type, initString);
        }

        #endregion
    }
}
