/*
 * Collects the task types declared in the dynamic task configuration, using the signature that the
 * method form of ServiceKnownTypeAttribute takes.
 */
using System.Collections.Generic;
using Cylevo.CS3.Configurations;
using System.Diagnostics;
using System.Reflection;

namespace Cylevo.CS3.Service.Web.TaskHost
{
    static class Helper
    {
        public static IEnumerable<System.Type> GetKnownTypes(ICustomAttributeProvider provider)
        {
            Trace.Write("Run GetKnownTypes");
            var knownTypes = new List<System.Type>();
            // Any error while reading the configuration is only logged, and the types collected up
            // to that point are still returned, possibly none. Entries without a resolved type are
            // skipped, and duplicates are not removed.
            try
            {
                foreach (DynamicTaskElement dynamicTaskElement in CommonSettings.Instance.DynamicTasks)
                {
                    Trace.TraceInformation($"Задача '{ dynamicTaskElement.EngineName}'");
                    if (dynamicTaskElement.TaskType != null)
                    {
                        Trace.TraceInformation($"Подключен класс '{ dynamicTaskElement.TaskType.FullName}' из сборки {dynamicTaskElement.TaskType.Assembly.CodeBase}");
                        knownTypes.Add(dynamicTaskElement.TaskType);
                    }
                    else
                    {
                        Trace.TraceInformation("Не распознан класс!");
                    }
                }
            }
            catch (System.Exception ex)
            {
                Trace.TraceError($"Ошибка при чтении конфигурации '{ex.Message}': '{ex.StackTrace}'");
            }
            Trace.Write("Exit GetKnownTypes");
            return knownTypes;
        }
    }
}
