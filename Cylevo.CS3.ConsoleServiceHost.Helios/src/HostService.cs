using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Configuration;

namespace Cylevo.CS3.ConsoleServiceHost.Helios
{
    /// <summary>
    /// Размещение служб WCF, перечисленных в секции system.serviceModel/services конфигурационного
    /// файла приложения: по одному ServiceHost на каждую службу.
    /// </summary>
    public class HostService
    {
        private readonly Dictionary<string, ServiceHost> _hosts = new Dictionary<string, ServiceHost>();

        /// <summary>
        /// Запуск всех служб из конфигурационного файла. Служба, которую не удалось запустить,
        /// записывается в журнал; остальные продолжают работу.
        /// </summary>
        public void Start()
        {
            var services = (ServicesSection)ConfigurationManager.GetSection("system.serviceModel/services");
            if (services == null || services.Services.Count == 0)
            {
                Trace.TraceWarning("В конфигурационном файле приложения не описано ни одной службы (system.serviceModel/services).");
                return;
            }

            foreach (ServiceElement service in services.Services)
            {
                try
                {
                    var host = new ServiceHost(GetServiceType(service.Name));
                    host.Open();
                    _hosts[service.Name] = host;
                    Trace.TraceInformation($"Служба '{service.Name}' запущена: {string.Join(", ", host.Description.Endpoints.Select(endpoint => endpoint.Address.Uri))}");
                }
                catch (Exception e)
                {
                    Trace.TraceError($"Не удалось запустить службу '{service.Name}': {e.Message}");
                }
            }
        }

        /// <summary>
        /// Адрес запущенной службы (базовый адрес или адрес первой точки подключения).
        /// </summary>
        /// <param name="serviceName">Имя службы в конфигурационном файле</param>
        /// <returns>Адрес или null, если служба не запущена</returns>
        public Uri GetAddress(string serviceName)
        {
            if (!_hosts.TryGetValue(serviceName, out var host))
            {
                return null;
            }
            return host.BaseAddresses.FirstOrDefault() ?? host.Description.Endpoints.FirstOrDefault()?.Address.Uri;
        }

        /// <summary>
        /// Тип службы по имени из конфигурации: полное имя типа (сборка - самое длинное начало
        /// пространства имен, имеющее одноименную сборку) или имя с указанием сборки.
        /// </summary>
        private static Type GetServiceType(string serviceName)
        {
            var type = Type.GetType(serviceName, false);
            for (var assemblyName = serviceName; type == null && assemblyName.Contains('.');)
            {
                assemblyName = assemblyName.Substring(0, assemblyName.LastIndexOf('.'));
                try
                {
                    type = Assembly.Load(assemblyName).GetType(serviceName, false);
                }
                catch (System.IO.FileNotFoundException)
                {
                }
            }
            return type ?? throw new TypeLoadException($"Тип службы '{serviceName}' не найден.");
        }
    }
}
