/*
 * Runs configured task processors. Execute finds the configuration entry for the incoming task's
 * exact type, calls the configured processor method by reflection, stores the result in memory
 * under the task's id, and turns failures into FaultExceptions with numbered codes. Other
 * operations read stored tasks, return records from the shared in-memory trace listener, build
 * default task instances and return a licence-based configuration snapshot. The constructor sets
 * the Unity-backed service locator used to create processors. It also shares the listener and the
 * snapshot across service instances through the trace listener list and MemoryCache.Default.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Model.Common;
using System.Diagnostics;
using System.Linq;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Unity.Configuration;
using System.Reflection;
using System.ServiceModel;
using Cylevo.CS3.Service.Json;
using Newtonsoft.Json;
using System.Runtime.Caching;
using License = Cylevo.CS3.Model.Common.License;

namespace Cylevo.CS3.Service.Web.TaskHost
{
    /// <summary>
    /// Snapshot of licence data: the work area WKT and the components not yet expired, as Name and
    /// Code pairs. It is computed once, so a component that expires later is still listed until a
    /// new snapshot is built.
    /// </summary>
    public class ServiceConfig
    {
        public ServiceConfig()
        {
            WorkArea = License.Instance.AreaWKT;
            EnabledComponets = License.Instance.Components
                .Where(c => c.ExpiredDate >= DateTime.UtcNow)
                .Select(c => new { Name = c.Name, Code = c.Code })
                .ToArray();
        }

        /// <summary>
        /// Items are anonymous objects, and TypeNameHandling.None keeps type names out of each item
        /// in the JSON.
        /// </summary>
        [JsonProperty(ItemTypeNameHandling = TypeNameHandling.None)]
        public Object[] EnabledComponets { get;set; }

        /// <summary>
        /// Sent as GeoJSON through WktToGeoJsonConverter rather than as a WKT string.
        /// </summary>
        [JsonConverter(typeof(WktToGeoJsonConverter))]
        public string WorkArea { get; set; }
    }

    public partial class TaskService : ITaskService
    {
        private const string CONFIG_KEY = "ServiceConfig";
        private readonly ITaskStorage _taskSorage;
        private InMemoryTraceListner _traceListner;
        private ServiceConfig _config;

        public TaskService()
        {
            // Any failure while loading the Unity configuration or setting the provider is
            // swallowed, so the service still constructs and any provider set earlier stays in
            // place.
            try
            {
                var container = ConfigureUnityContainer();
                var locator = new UnityServiceLocator(container);
                ServiceLocator.SetLocatorProvider(() => locator);
            }
            catch { }

            // An existing listener of exactly this type is reused, so constructing more service
            // instances does not add more listeners; a subclass instance does not count.
            _traceListner = (InMemoryTraceListner)Trace.Listeners.Cast<TraceListener>().FirstOrDefault(tl => tl.GetType().Equals(typeof(InMemoryTraceListner)));
            if (_traceListner == null)
            {
                _traceListner = new InMemoryTraceListner();
                Trace.Listeners.Add(_traceListner);
            }

            //основной Trace-лог сервиса
            var commonLog = Trace.Listeners.Cast<TraceListener>().FirstOrDefault(tl => tl.Name.Equals("trace", StringComparison.OrdinalIgnoreCase));

            _taskSorage = new InMemoryTaskSorage(TimeSpan.FromDays(1));
            // The snapshot is shared through MemoryCache.Default and rebuilt only after it goes a
            // day without being read.
            if (MemoryCache.Default.Contains(CONFIG_KEY))
                _config = (ServiceConfig)MemoryCache.Default[CONFIG_KEY];
            else
            {
                _config = new ServiceConfig();
                MemoryCache.Default.Add(CONFIG_KEY, _config, new CacheItemPolicy() { SlidingExpiration = TimeSpan.FromDays(1) });
            }
        }

        private static IUnityContainer ConfigureUnityContainer()
        {
            // Fills the container from the Unity section of the application configuration; the
            // null check falls back to an empty container.
            var unityContainer = UnityContainerExtensions.LoadConfiguration(new UnityContainer());
            if (unityContainer == null)
            {
                unityContainer = new UnityContainer();
            }
            return unityContainer;
        }

        /// <summary>
        /// Получить идентификатор задачи
        /// </summary>
        /// <param name="task">экземпляр задачи</param>
        private string GetId(object task, DynamicTaskElement configElement)
        {
            // The id property name comes from the task's config entry, otherwise "Id", and
            // matching ignores case. If the task has no such property, or it is unset, the id is
            // empty and the result is not stored.
            var name = "Id";
            if (configElement != null)
            {
                // Example: with IdPropertyName "TaskId" and a property taskId holding 42, the id
                // is "42".
                name = configElement.IdPropertyName;
            }

            var propInfo = task.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            return propInfo != null ? propInfo.GetValue(task)?.ToString() ?? string.Empty : string.Empty;
        }

        /// <summary>
        /// Walks down to the innermost exception, logging each inner one on the way: for A wrapping
        /// B wrapping C, B and C are logged and C is returned.
        /// </summary>
        private static Exception GetInnerException(Exception exception)
        {
            if (exception.InnerException == null)
            {
                return exception;
            }
            Trace.TraceError(string.Format("{0} '{1}' {2}", exception.InnerException.GetType().Name,
                                             exception.InnerException.Message, exception.InnerException.StackTrace));
            return GetInnerException(exception.InnerException);
        }

        public object Execute(object task)
        {
            try
            {
                if (task == null)
                {
                    Trace.TraceWarning("Экземпляр задачи пустой или не известен тип задачи");
                    return null;
                }

                //поиск конфигурации для типа
                var configElement = CommonSettings.Instance.DynamicTasks.Cast<DynamicTaskElement>()
                    .FirstOrDefault(t => task.GetType() == t.TaskType);
                // Only an exact type match finds an entry; a subclass of a configured task type is
                // returned unchanged.
                if (configElement == null)
                {
                    Trace.TraceWarning(string.Format("В конфигурации нет описания для полученного типа задачи '{0}'", task.GetType().FullName));
                    return task;
                }

                // The id is read before the processor runs, so the input task's id is used for
                // storage even if the processor returns another object.
                var taskId = GetId(task, configElement);

                if (configElement.TaskProcessorType == null)
                {
                    Trace.TraceWarning(string.Format("Для задачи '{0}' не указан тип процессора.",
                        configElement.EngineName));
                    return task;
                }

                // Looks up the configured name among public static and instance methods with a
                // single parameter for the task's type.
                var method = configElement.TaskProcessorType.GetMethod(configElement.MethodName,
                                                                       BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance,
                                                                       null, CallingConventions.ExplicitThis,
                                                                       new[] { task.GetType() }, null);
                if (method == null)
                {
                    Trace.TraceWarning(string.Format("Для задачи '{0}' и процессора '{1}' не найден метод '{2}'.",
                        configElement.EngineName, configElement.TaskProcessorType.Name, configElement.MethodName));
                    return task;
                }

                object instance = null;
                if (!method.IsStatic)
                {
                    Trace.WriteLine(string.Format("Создаем экземпляр '{0}'", configElement.TaskProcessorType.FullName));
                    // Processors with instance methods are resolved from the service locator on
                    // every call.
                    instance = ServiceLocator.Current.GetInstance(configElement.TaskProcessorType);
                }
                Trace.WriteLine(string.Format("Вызов метода '{0}'", method));
                // A non-void result replaces the task and is what gets stored and returned; with a
                // void method, whatever the processor changed on the passed task remains.
                if (method.ReturnType != typeof(void))
                {
                    task = method.Invoke(instance, new[] { task });
                }
                else
                {
                    method.Invoke(instance, new[] { task });
                }

                Trace.WriteLine("Сохранение задачи.");
                // A storage failure is only logged, and the computed task is still returned.
                try
                {
                    if (!string.IsNullOrEmpty(taskId))
                    {
                        _taskSorage.Save(task, taskId);
                        Trace.TraceInformation(string.Format("Задача сохранена с идентификатором '{0}'", taskId));
                    }
                    else
                    {
                        Trace.TraceInformation("Задача не будет сохранена, т.к. отсутствует название свойства с идентификатором задачи!");
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError(string.Format("Произошла ошибка при сохранении рассчитанной задачи. '{0}' ({1})", ex.Message, ex.StackTrace));
                }
            }
            catch (FaultException<ExceptionDetail> faultException)
            {
                // Fault code "2": the message of the detail's inner exception is preferred over
                // the fault's own message.
                var message = faultException.Message;
                if (faultException.Detail.InnerException != null)
                {
                    Trace.TraceError(string.Format("{0} {1}", faultException.Detail.InnerException.Message, faultException.Detail.InnerException.StackTrace));
                    message = faultException.Detail.InnerException.Message;
                }
                Trace.TraceError(string.Format("{0} {1}", faultException.Detail.Message, faultException.Detail.StackTrace));
                throw new FaultException(new FaultReason(message), new FaultCode("2"));
            }
            catch (AggregateException aggregateException)
            {
                // Fault code "3": every inner exception is logged and the last one's message
                // becomes the reason, so inners "a" then "b" give "b", and none gives an empty
                // reason.
                string message = "";
                foreach (var ex in aggregateException.InnerExceptions)
                {
                    Trace.TraceError(string.Format("{0} {1}", ex.Message, ex.StackTrace));
                    message = ex.Message;
                }
                throw new FaultException(new FaultReason(message), new FaultCode("3"));
            }
            catch (Exception ex)
            {
                // Fault code "1". MethodInfo.Invoke wraps processor exceptions in
                // TargetInvocationException, so they land here, and the innermost exception's
                // message becomes the reason.
                var message = ex.Message;
                Trace.TraceError(string.Format("{0} {1}", ex.Message, ex.StackTrace));
                if (ex.InnerException != null)
                {
                    var excep = GetInnerException(ex.InnerException);
                    Trace.TraceError(string.Format("{0} {1}", excep.Message, excep.StackTrace));
                    message = excep.Message;
                }
                throw new FaultException(new FaultReason(message), new FaultCode("1"));
            }
            return task;
        }

        public List<TraceRecord> GetLog(DateTime startTime, DateTime endTime, string logLevel)
        {
            // A default bound means no limit on that side, so GetLog(default, default, null)
            // returns every record.
            if (startTime == default(DateTime))
            {
                startTime = DateTime.MinValue;
            }
            if (endTime == default(DateTime))
            {
                endTime = DateTime.MaxValue;
            }
            return _traceListner.GetRecords(startTime, endTime, logLevel);
        }

        public TaskStatus GetStatus(string taskId)
        {
            return new TaskStatus { IsCompleted = true, Progress = 0.5, StatusText = "Проверка" };
        }

        public object GetTask(string taskId)
        {
            // Load lower-cases the id as Save did; a missing or expired task gives null.
            return _taskSorage.Load(taskId);
        }

        public void GetOptions()
        {
        }

        public object GetDefaultTask(string taskType)
        {
            try
            {
                // The configured type is matched by full name ignoring case; an unknown name gives
                // null.
                Type type = CommonSettings.Instance.DynamicTasks.Cast<DynamicTaskElement>()
                    .Select(t => t.TaskType)
                    .FirstOrDefault(t => t != null && string.Equals(t.FullName, taskType, StringComparison.OrdinalIgnoreCase));
                if (type == null)
                    return null;

                // A public static CreateDefaultInstance, called with no arguments, takes
                // precedence. Otherwise the parameterless constructor is used and class-typed
                // properties are filled. Any failure, such as a missing constructor, is logged and
                // gives null.
                var methodInfo = type.GetMethod("CreateDefaultInstance", BindingFlags.Static | BindingFlags.Public);
                if (methodInfo != null)
                {
                    return methodInfo.Invoke(null, null);
                }
                else
                {
                    var task = Activator.CreateInstance(type);
                    task = this.CreateInstanceForProperties(task);
                    return task;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"Ошибка при создании пустой задачи типа '{taskType}' :  {ex.Message} ");
            }
            return null;
        }

        private object CreateInstanceForProperties(object obj)
        {
            return CreateInstanceForProperties(obj, new HashSet<Type> { obj.GetType() });
        }

        /// <summary>
        /// Sets each public class-typed property to a new instance from its parameterless
        /// constructor and recurses into it. path holds the types on the current chain, so a type
        /// is never nested inside itself: a Node property on Node is skipped, while two sibling
        /// properties of one type each get an instance. Properties that cannot be created or set,
        /// such as string, arrays, abstract types or read-only properties, fall to the empty catch.
        /// </summary>
        private object CreateInstanceForProperties(object obj, HashSet<Type> path)
        {
            var propInfos = obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var propInfo in propInfos)
            {
                if (propInfo.PropertyType.IsClass && !path.Contains(propInfo.PropertyType))
                {
                    try
                    {
                        var propObj = Activator.CreateInstance(propInfo.PropertyType);
                        propInfo.SetValue(obj, propObj);
                        if (propObj != null && path.Add(propInfo.PropertyType))
                        {
                            CreateInstanceForProperties(propObj, path);
                            path.Remove(propInfo.PropertyType);
                        }
                    }
                    catch { }
                }
            }
            return obj;
        }

        /// <summary>
        /// Returns the shared cached snapshot itself, so every caller sees the same object.
        /// </summary>
        public ServiceConfig GetConfig()
        {
            return _config;
        }
    }
}
