/*
 * Starts the program's host inside its own application domain, using a rewritten copy of its
 * config with a free port and the test files. Each test then calls the host's REST, SOAP, matrix
 * and task endpoints over HTTP. The tests check that unlicensed tasks end in the expected licence
 * errors, that the substance catalogue and CORS headers are served, that a saved matrix answers
 * cell queries, and that an asynchronous task's failure shows in its log. The fixture is created
 * once for the test class through IClassFixture and unloads the domain when it is disposed. A last
 * test drives the in-memory trace listener directly to check filtering by level.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using Cylevo.CS3.ConsoleServiceHost.Helios;
using Cylevo.CS3.Service.Web.HeliosHost;
using Cylevo.CS3.Service.Web.TaskHost;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;
using Xunit;

namespace Cylevo.Tests.Host
{
    /// <summary>
    /// Службы программы, размещенные HostService по ее конфигурационному файлу (042 App.config) в отдельном
    /// домене приложения: порт 8080 заменен свободным, файлы настроек - файлами тестов.
    /// </summary>
    public class HeliosHostFixture : IDisposable
    {
        /// <summary>
        /// Kept so that Dispose can unload the domain together with everything the host started in
        /// it.
        /// </summary>
        private readonly AppDomain _domain;

        public HeliosHostFixture()
        {
            // Службы работают в процессе тестов и делят с ними пул потоков: ожидающие тесты не должны
            // задерживать чтение запросов (Mono закрывает соединение, если следующий запрос не прочитан за 15 с).
            System.Threading.ThreadPool.SetMinThreads(64, 64);
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // Binding to port 0 lets the OS pick a free port; the listener is stopped again so
            // that the host can bind the same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // Each Replace targets one fixed text in the config: the port, the two references to
            // the area settings file (redirected into the test output), and the log path (moved to
            // the temp folder).
            var config = File.ReadAllText(Path.Combine(baseDirectory, "Host", "Data", "Helios.exe.config"))
                .Replace(":8080/", $":{Port}/")
                .Replace("configSource=\"Cylevo.CS3.Area.config\"", "configSource=\"Models/Data/Cylevo.CS3.Area.config\"")
                .Replace("fileName=\"Cylevo.CS3.Area.config\"", $"fileName=\"{Path.Combine(baseDirectory, "Models", "Data", "Cylevo.CS3.Area.config")}\"")
                .Replace("/var/log/cylevo/prognoz/prognoz.log", Path.Combine(Path.GetTempPath(), "cylevo-host-tests.log"));
            // The rewritten config is written next to the test binaries, and the new domain's
            // setup points its ConfigurationFile at it.
            var configFile = Path.Combine(baseDirectory, "Host.Helios.config");
            File.WriteAllText(configFile, config);

            _domain = AppDomain.CreateDomain("Helios", null, new AppDomainSetup { ApplicationBase = baseDirectory, ConfigurationFile = configFile });
            // HostStarter is a MarshalByRefObject, so this returns a proxy and Start runs inside
            // the new domain, where the rewritten config applies.
            var starter = (HostStarter)_domain.CreateInstanceAndUnwrap(typeof(HostStarter).Assembly.FullName, typeof(HostStarter).FullName);
            // Only the address string crosses back; it is null if the host gives no address for
            // that service.
            ServiceAddress = starter.Start();
        }

        public int Port { get; }

        /// <summary>
        /// Адрес службы задач, как его дает HostService.GetAddress
        /// </summary>
        public string ServiceAddress { get; }

        /// <summary>
        /// An unload failure is swallowed so that teardown cannot turn a passed test run into a
        /// failure.
        /// </summary>
        public void Dispose()
        {
            try
            {
                AppDomain.Unload(_domain);
            }
            catch (CannotUnloadAppDomainException)
            {
            }
        }
    }

    public class HostStarter : MarshalByRefObject
    {
        /// <summary>
        /// The static field keeps the HostService referenced inside the child domain after Start
        /// returns, for as long as that domain lives.
        /// </summary>
        private static HostService _host;

        public string Start()
        {
            _host = new HostService();
            _host.Start();
            return _host.GetAddress("Cylevo.CS3.Service.Web.HeliosHost.Service")?.ToString();
        }
    }

    /// <summary>
    /// Sharing the collection with the other common-settings tests keeps xUnit from running them in
    /// parallel with this class.
    /// </summary>
    [Collection(Cylevo.Tests.Providers.CommonSettingsCollection.Name)]
    public class HostServiceTests : IClassFixture<HeliosHostFixture>
    {
        private readonly HeliosHostFixture _host;
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own client with
        /// the headers set below.
        /// </summary>
        private readonly HttpClient _client = new HttpClient();

        public HostServiceTests(HeliosHostFixture host)
        {
            _host = host;
            // The header value "area" picks the configuration the service uses for each request.
            _client.DefaultRequestHeaders.Add(Service.CONFIGURATION_HEADER, "area");
            // Каждый запрос - в новом соединении: следующий запрос в открытом соединении Mono ждет лишь 15 с.
            _client.DefaultRequestHeaders.ConnectionClose = true;
        }

        private string Url(string path) => $"http://127.0.0.1:{_host.Port}/{path}";

        [Fact]
        public void ExecuteOverRestAndSoapEndsInLicenceFault()
        {
            // Equality with the local URL confirms that the host really listens on the replaced
            // port.
            Assert.Equal(Url("Service/"), _host.ServiceAddress);

            // The "__type" member selects the task class for the JSON deserializer; the request is
            // expected to fail on licensing, not on parsing.
            var ahov = "{\"__type\":\"AhovRdTask:#Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks\",\"DateTime\":\"\\/Date(1714546800000+0300)\\/\"," +
                "\"Id\":\"11111111-2222-3333-4444-555555555555\",\"Title\":\"Разлив АХОВ\",\"Weather\":{\"AirPressure\":760,\"AirTemperature\":15,\"AtmosphereState\":0," +
                "\"DateTime\":\"\\/Date(1714546800000+0300)\\/\",\"Precipitation\":0,\"SnowCover\":false,\"WindDirection\":30,\"WindSpeed\":2}," +
                "\"ChemicalStorage\":{\"ChemicalAgentName\":\"Хлор\",\"Latitude\":57.636,\"Longitude\":39.849,\"Quantity\":10,\"QuantityUnit\":\"т\"}," +
                "\"IsPopulationInformed\":false,\"PredictionDateTime\":\"\\/Date(1714561200000+0300)\\/\",\"StartNeutralizationTime\":\"PT30M\"}";
            // Blocking on Result is why the fixture raises the thread pool minimum: the host
            // shares this pool.
            var rest = _client.PostAsync(Url("Service/rest/Execute"), new StringContent(ahov, Encoding.UTF8, "application/json")).Result;
            var restText = rest.Content.ReadAsStringAsync().Result;
            Assert.Equal(HttpStatusCode.InternalServerError, rest.StatusCode);
            Assert.Contains("Компонент с кодом 'ШСКД.00011.02-01' не лицензирован", restText);

            // The i:type attribute selects the concrete task class, as "__type" does in the REST
            // call.
            var soap = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><Execute xmlns=\"http://cylevo.ru/\">" +
                "<task i:type=\"a:BlastTask\" xmlns:a=\"http://schemas.datacontract.org/2004/07/Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks\" xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\">" +
                "<a:DateTime>2024-05-01T10:00:00</a:DateTime><a:Id>11111111-2222-3333-4444-777777777777</a:Id><a:Title>Взрыв ТВВ</a:Title>" +
                "<a:DurationRescueOperation>12</a:DurationRescueOperation><a:ExplosiveAgent>Тротил</a:ExplosiveAgent><a:Latitude>57.63</a:Latitude>" +
                "<a:Longitude>39.86</a:Longitude><a:MassOfAgent>100</a:MassOfAgent></task></Execute></s:Body></s:Envelope>";
            var request = new HttpRequestMessage(HttpMethod.Post, Url("Service/soap")) { Content = new StringContent(soap, Encoding.UTF8, "text/xml") };
            // The SOAPAction header routes the request to the Execute operation.
            request.Headers.Add("SOAPAction", "\"http://cylevo.ru/ITaskOperationsContract/Execute\"");
            var soapResponse = _client.SendAsync(request).Result;
            // In a SOAP 1.1 fault, faultstring is an unqualified element, so it is found by its
            // local name alone.
            var fault = XDocument.Parse(soapResponse.Content.ReadAsStringAsync().Result).Descendants("faultstring").Single().Value;
            Assert.Equal(HttpStatusCode.InternalServerError, soapResponse.StatusCode);
            Assert.Equal("Компонент с кодом 'ШСКД.00008.02-01' не лицензирован для работы!", fault);
        }

        [Fact]
        public void GetSubstancesListsCatalogueAndRefusesUnknownTaskType()
        {
            // Ожидаемые имена - прямо из справочника ChemicalAgents.xml, который читает служба АХОВ.
            var expected = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ChemicalAgents.xml"))
                .Root.Elements("ChemicalAgent").Select(agent => "\"" + agent.Element("Name").Value + "\"");
            var names = _client.GetStringAsync(Url("Service/rest/GetSubstances?taskType=AhovRdTask")).Result;
            // The JSON array is compared as exact text, so the names must appear in the same order
            // as in the catalogue file.
            Assert.Equal("[" + string.Join(",", expected) + "]", names);

            // Неизвестный тип задачи - ошибка операции (HTTP 500 с причиной), служба продолжает работу.
            var unknown = _client.GetAsync(Url("Service/rest/GetSubstances?taskType=ReactorDestructionTask")).Result;
            Assert.Equal(HttpStatusCode.InternalServerError, unknown.StatusCode);
            Assert.Contains("Для задачи 'ReactorDestructionTask' нет справочника веществ.", unknown.Content.ReadAsStringAsync().Result);
            // This call follows the failed one, which shows the service still answers, here for
            // another task type.
            Assert.Contains("Дизельное топливо", _client.GetStringAsync(Url("Service/rest/GetSubstances?taskType=PoolFireTask")).Result);
        }

        [Fact]
        public void OptionsAnswersCorsPreflight()
        {
            // A preflight request with no body must still get the CORS headers.
            var response = _client.SendAsync(new HttpRequestMessage(HttpMethod.Options, Url("Service/rest/Execute"))).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("*", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
            Assert.Equal("POST, GET, OPTIONS", response.Headers.GetValues("Access-Control-Allow-Methods").Single());
        }

        [Fact]
        public void MatrixServiceAnswersForSavedMatrix()
        {
            // A fresh id keeps this test's matrices apart from any others.
            var taskId = Guid.NewGuid().ToString();
            var manager = new MatrixManager();
            // Узлы сетки: долготы 39 и 40, широты 57 и 58; строка 0 - широта 57.
            var grid = new Grid(new double[,] { { 1, 2 }, { 3, 4 } }, new PointD(39, 57), new PointD(40, 58), 4326) { Name = "Глубина", ValueUnits = "м" };
            // The expiry time is one hour ahead, so the matrix stays valid during the test.
            manager.SaveMatrix(taskId, DateTime.Now.AddHours(1), grid);
            try
            {
                Assert.Equal("{\"MatrixNames\":[\"Глубина\"]}", _client.GetStringAsync(Url($"Matrix/tasks/{taskId}")).Result);
                // Ближайший узел к (39.9; 57.1) - долгота 40, широта 57: значение 2.
                Assert.Equal("{\"Values\":[{\"Name\":\"Глубина\",\"Units\":\"м\",\"Value\":2}]}",
                    _client.GetStringAsync(Url($"Matrix/tasks/{taskId}/matrix/cell?longitude=39.9&latitude=57.1")).Result);
            }
            finally
            {
                // Removing the matrices in finally keeps saved data from piling up, even when an
                // assert fails.
                manager.RemoveMatrices(taskId);
            }
        }

        [Fact]
        public void TaskServiceRunsDynamicTaskAsynchronouslyAndKeepsItsLog()
        {
            // Рабочая область лицензии без лицензии пуста: пустой многоугольник GeoJSON.
            Assert.Equal("{\"EnabledComponets\":[],\"WorkArea\":{\"type\":\"Polygon\",\"coordinates\":[]}}",
                _client.GetStringAsync(Url("TaskService/GetConfig")).Result);

            var task = "{\"$type\":\"Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.OilSpillageTask, Cylevo.CS3.Service.Wcf.Jallavel.Model\"," +
                "\"DateTime\":\"2024-05-01T10:00:00\",\"Id\":\"22222222-2222-3333-4444-666666666666\",\"Title\":\"Разлив нефти\",\"Latitude\":57.62,\"Longitude\":39.88,\"Volume\":100}";
            // В потоке задачи нет запроса (заголовка настроек), поэтому используются настройки программы.
            Environment.SetEnvironmentVariable(Service.DISABLE_AUTOCONFIG, "true");
            string log = "";
            try
            {
                var id = _client.PostAsync(Url("TaskService/ExecuteAsynchronous"), new StringContent(task, Encoding.UTF8, "application/json")).Result
                    .Content.ReadAsStringAsync().Result;
                Assert.Equal("\"22222222-2222-3333-4444-666666666666\"", id);

                // Polls up to 100 times at 100 ms, about 10 s in all, and stops as soon as the
                // error line shows up in the log.
                for (var i = 0; i < 100 && !log.Contains("Ошибка асинхронного выполнения"); i++)
                {
                    System.Threading.Thread.Sleep(100);
                    log = _client.GetStringAsync(Url("TaskService/GetTaskLog?taskId=22222222-2222-3333-4444-666666666666&logLevel=Error")).Result;
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable(Service.DISABLE_AUTOCONFIG, null);
            }
            Assert.Contains("Ошибка асинхронного выполнения задачи '22222222-2222-3333-4444-666666666666': Компонент с кодом 'ШСКД.00013.02-01' не лицензирован", log);
            // The log is requested at Error level, so no warning line may appear in it.
            Assert.DoesNotContain("Warning:", log);
            // The task has already ended with an error, and the service is expected to answer
            // false when asked to cancel it.
            Assert.Equal("false", _client.GetStringAsync(Url("TaskService/CancelTask?taskId=22222222-2222-3333-4444-666666666666")).Result);
        }

        [Fact]
        public void TraceListenerReturnsRecordsUpToTheGivenLevel()
        {
            var listener = new InMemoryTraceListner();
            // Subtracting one tick makes sure records written in the same instant still fall
            // within the range.
            var from = DateTime.Now.AddTicks(-1);
            var source = Guid.NewGuid().ToString();
            listener.TraceEvent(null, source, TraceEventType.Error, 0, source + " ошибка");
            listener.TraceEvent(null, source, TraceEventType.Warning, 0, source + " предупреждение");
            listener.TraceEvent(null, source, TraceEventType.Information, 0, source + " сведения");
            // Ошибка с аргументами формата (как в Trace.TraceError("{0}", ...)) сохраняет свой уровень.
            listener.TraceEvent(null, source, TraceEventType.Error, 0, "{0} ошибка {1}", source, 2);
            // Записи не подробнее заданного уровня; без уровня - все записи.
            Assert.Equal(new[] { "Error", "Warning", "Error" },
                listener.GetRecords(from, DateTime.MaxValue, "Warning").Where(r => r.Message.StartsWith(source)).Select(r => r.Level));
            Assert.Equal(4, listener.GetRecords(from, DateTime.MaxValue, null).Count(r => r.Message.StartsWith(source)));
        }
    }
}
