/*
 * Creates the relief, map-data and population services from provider types read from the shared
 * CommonSettings singleton, using reflection. Each method takes the configured Type and throws
 * TypeLoadException if it is null. It then traces its choice and creates the instance with
 * Activator. Creation failures are rethrown as a plain Exception. Only the relief provider can be
 * built with an init string and a coordinate system code. No state is kept, so every call returns
 * a new instance.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Cylevo.CS3.Configurations;

namespace Cylevo.CS3.Engine.Common.Helpers
{
    /// <summary>
    /// Помошник по созданию различных провайдеров
    /// </summary>
    public static class ProviderHelpers
    {
        /// <summary>
        /// Рельефа на основании значений в конфигурационном файле
        /// </summary>
        /// <returns>Сервис по работе с рельефом</returns>
        public static Services.IReliefService ReliefServiceFromConfig()
        {
            Services.IReliefService result = null;

            // A null Type here means the configured provider could not be resolved or is not set,
            // so the method stops before any reflection is attempted.
            Type providerType = CommonSettings.Instance.Providers.ReliefProvider.Type;
            if (providerType == null)
            {
                throw new TypeLoadException("Тип провайдера рельефа не распознан или не определен!");
            }

            Trace.WriteLine(string.Format("Используем провайдер рельефа '{0}' из сборки '{1}'", providerType.Name, providerType.AssemblyQualifiedName));

            try
            {
                // provider may require initstring and coord system (НАПРИМЕР Ресурсы)
                if (providerType.GetConstructor(new[] { typeof(string), typeof(int) }) != null)
                {
                    // The (string, int) constructor is preferred when the type declares one, and
                    // it gets the configured init string and coordinate system code in that order.
                    result = (Services.IReliefService)Activator.CreateInstance(providerType,
                        CommonSettings.Instance.Providers.ReliefProvider.InitString,
                        CommonSettings.Instance.Providers.ReliefProvider.CoordSystemCode);
                }
                else
                {
                    // Otherwise the parameterless constructor is used; a type with neither
                    // constructor makes Activator throw, and that lands in the general catch
                    // below.
                    result = (Services.IReliefService)Activator.CreateInstance(providerType);
                }
                Trace.WriteLine(string.Format("Провайдер рельефа создан '{0}'", providerType.FullName));
            }
            catch (TargetInvocationException ex)
            {
                // Exceptions raised inside the provider's own constructor reach here wrapped by
                // Activator. Only the inner message is carried into the new exception, and because
                // this catch comes first, these errors are not traced as warnings.
                throw new Exception(ex.InnerException.Message);
            }
            catch (Exception ex)
            {
                result = null;
                // Other failures, such as a type that does not implement IReliefService and so
                // fails the cast, are traced with their stack trace and then rethrown with the
                // same text.
                Trace.TraceWarning(string.Format("Ошибка при создании провайдера '{0}': {1}, {2}",
                    providerType.FullName, ex.Message, ex.StackTrace));
                throw new Exception(string.Format("Ошибка при создании провайдера '{0}': {1}, {2}",
                    providerType.FullName, ex.Message, ex.StackTrace));
            }
            // Reached only when creation and the cast both succeeded.
            return result;
        }

        /// <summary>
        /// Создать провайдера картографических данных на основании значений в конфигурационном файле
        /// </summary>
        /// <returns>Сервис по работе с картографическими данными</returns>
        public static Services.IGeoService GeoServiceFromConfig()
        {
            Services.IGeoService result = null;


            Type providerType = CommonSettings.Instance.Providers.GeoProvider.Type;
            if (providerType == null)
            {
                throw new TypeLoadException("Тип провайдера доступа к картографическим данным не распознан или не определен!");
            }

            Trace.WriteLine(string.Format("Используем провайдер доступа к картографическим данным '{0}' из сборки '{1}'", providerType.Name, providerType.AssemblyQualifiedName));

            try
            {
                // Unlike the relief provider, only the parameterless constructor is tried, so a
                // type without one fails in the general catch.
                result = (Services.IGeoService)Activator.CreateInstance(providerType);
                Trace.WriteLine(string.Format("Провайдер доступа к картографическим данным создан '{0}'", providerType.FullName));
            }
            catch (TargetInvocationException ex)
            {
                result = null;
                // Keeps just the message of the exception thrown inside the provider's
                // constructor.
                throw new Exception(ex.InnerException.Message);
            }
            catch (Exception ex)
            {
                result = null;
                // Covers cast failures when the created type does not implement IGeoService, among
                // other errors; the warning and the rethrown exception carry the same text.
                Trace.TraceWarning(string.Format("Ошибка при создании провайдера '{0}': {1}, {2}",
                    providerType.FullName, ex.Message, ex.StackTrace));
                throw new Exception(string.Format("Ошибка при создании провайдера '{0}': {1}, {2}",
                    providerType.FullName, ex.Message, ex.StackTrace));
            }

            return result;
        }

        /// <summary>
        /// Создать провайдера данных численности населения на основании значений в конфигурационном файле
        /// </summary>
        /// <returns>Провайдер данных по численности населения</returns>
        public static Services.IPopulationProvider PopulationProviderFromConfig()
        {
            Services.IPopulationProvider result = null;

            Type providerType = CommonSettings.Instance.Providers.PopulationProvider.Type;
            if (providerType == null)
            {
                throw new TypeLoadException("Тип провайдера численности населения не распознан или не определен!");
            }

            Trace.WriteLine(string.Format("Используем провайдер численности населения '{0}' из сборки '{1}'", providerType.Name, providerType.AssemblyQualifiedName));

            try
            {
                // Only the parameterless constructor is tried, as for the map-data provider.
                result = (Services.IPopulationProvider)Activator.CreateInstance(providerType);
                Trace.WriteLine(string.Format("Провайдер численности населения создан '{0}'", providerType.FullName));
            }
            catch (TargetInvocationException ex)
            {
                result = null;
                // Keeps just the message of the exception thrown inside the provider's
                // constructor.
                throw new Exception(ex.InnerException.Message);
            }
            catch (Exception ex)
            {
                result = null;
                // Covers cast failures when the created type does not implement
                // IPopulationProvider, among other errors; the warning and the rethrown exception
                // carry the same text.
                Trace.TraceWarning(string.Format("Ошибка при создании провайдера '{0}': {1}, {2}",
                    providerType.FullName, ex.Message, ex.StackTrace));
                throw new Exception(string.Format("Ошибка при создании провайдера '{0}': {1}, {2}",
                    providerType.FullName, ex.Message, ex.StackTrace));
            }

            return result;
        }

    }
}
