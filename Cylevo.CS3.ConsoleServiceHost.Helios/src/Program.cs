/*
 * Serves as the console entry point: command-line flags choose between running a request-serving
 * host, a shape import from configuration, or a self-check from a test file. On Unix-like
 * platforms, Main first installs a certificate callback, changes the working directory and reads
 * the package version through rpm; elsewhere it uses the assembly version. The static _version is
 * set at the very start of Main, before any usage text that shows it is printed.
 * GetConfiguredMapData and GetMapData are helpers that report the configured data source and the
 * installed map data as HTML list items. Both return an empty string on non-Unix platforms or on
 * error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using CommandLine;
using Cylevo.CS3.Engine.ShapeImport;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Service.Web.HeliosHost;
using Cylevo.Sys.Security;

namespace Cylevo.CS3.ConsoleServiceHost.Helios
{
    class Program
    {
        /// <summary>
        /// Holds the started host. It is static so it stays referenced while Main loops forever in
        /// service mode.
        /// </summary>
        static HostService _service;
        /// <summary>
        /// Created only when the host reports an address for the named endpoint, and it listens on
        /// that endpoint's port.
        /// </summary>
        static SimpleHttpServer _webServer;
        /// <summary>
        /// Read by GetUsage for the help heading. It stays empty when the rpm query fails or gives
        /// no output, and then the version trace line is skipped.
        /// </summary>
        static string _version;

        /// <summary>
        /// Accepts a server certificate only when SslPolicyErrors is None, so a name mismatch, a
        /// chain error or a missing certificate rejects the connection.
        /// </summary>
        public static bool Validator(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
            System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Filled by CommandLine.Parser. The flags are independent, but Main acts on only the first
        /// true one, checked in the order service, import, self-check.
        /// </summary>
        private class Options
        {
            [Option('s', "Service", Required = false, HelpText = "Запуск сервиса для обслуживания входящих запросов.")]
            public bool IsService { get; set; }

            [Option('i', "ImportShape", Required = false, HelpText = "Запуск импорта данных с wfs-сервиса с использованием секции Cylevo.ShapeDownloader в конфигурационном файле приложения.")]
            public bool IsShapeImport { get; set; }

            [Option('c', "check", Required = false, HelpText = "Запуск внутреннего тестирования сервиса в соответствии с тестовым файлом. Если при тестировании возникли ошибки, то результат запуска (ExitCode) будет -1")]
            public bool IsSelfCheck { get; set; }

            /// <summary>
            /// This is a relative path, resolved against the working directory, which on Linux is
            /// /etc/cylevo/prognoz.
            /// </summary>
            [Option("checkFile", Required = false, DefaultValue = "InnerTests.xml", HelpText = "Путь до тестового файла, используемого во внутреннем тестировании.")]
            public string TestsFile { get; set; }

            [Option('l', "logToConsole", Required = false, HelpText = "Дублирование логирования в консоль.")]
            public bool LogToConsole { get; set; }

            /// <summary>
            /// Called directly by Main when no arguments are given, and also exposed to the parser
            /// as the help option.
            /// </summary>
            [HelpOption(HelpText = "Показать данную справку.")]
            public string GetUsage()
            {
                var help = new CommandLine.Text.HelpText
                {
                    Heading = new CommandLine.Text.HeadingInfo("Сервис прогнозирования для АПК \"Безопасный город\"", Program._version),
                    Copyright = new CommandLine.Text.CopyrightInfo("АО \"Компания-разработчик\"", DateTime.Now.Year),
                    AdditionalNewLineAfterOption = true,
                    AddDashesToOption = true
                };

                help.AddPreOptionsLine("Использование: /usr/sbin/cylevo.prognoz <опции>");
                help.AddOptions(this);
                return help;
            }
        }

        /// <summary>
        /// True for the Unix and MacOSX platform IDs and for raw value 128. Every OS-specific path
        /// and every rpm or yum call is gated by this.
        /// </summary>
        private static bool IsLinux
        {
            get
            {
                int p = (int)Environment.OSVersion.Platform;
                return (p == (int)PlatformID.Unix) || (p == (int)PlatformID.MacOSX) || (p == 128);
            }
        }

        public static void Main(string[] args)
        {
            // Registered first, so that failures during the setup below are also traced.
            AppDomain.CurrentDomain.UnhandledException += (sender, eventArgs) =>
            {
                Trace.TraceError(eventArgs.ExceptionObject.ToString());
            };

            if (IsLinux)
            {
                ServicePointManager.ServerCertificateValidationCallback = Validator;

                // This must come before the license check and before TestsFile is resolved,
                // because both use relative paths.
                Directory.SetCurrentDirectory("/etc/cylevo/prognoz/");

                //Получаем версию
                _version = GetVersion();
            }
            else
            {
                var attributes = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                _version = attributes.ToString();
            }

            if (!string.IsNullOrEmpty(_version))
            {
                Trace.TraceInformation(String.Format("Версия сборки '{0}'", _version));
            }

            Trace.WriteLine(String.Format("Рабочая директория '{0}'", Environment.CurrentDirectory));

            try
            {
                //Проверяем наличие файла лицензии. Если его нет, то создаём его
                const string licensePath = "cylevo-gis_license.key";
                // The license file is written once with the hardware ID, and an existing file is
                // left untouched.
                if (!File.Exists(licensePath))
                {
                    var hardwareId = LicenseProvider.GetHardwareID();
                    File.WriteAllText(licensePath, hardwareId);
                }

                var options = new Options();
                // Parsing still runs after the usage text is printed. With all flags false, no
                // branch below executes and Main returns with the default exit code.
                if (args.Length == 0)
                {
                    Console.WriteLine(options.GetUsage());
                }

                // On a false result nothing more happens and the process simply ends.
                if (CommandLine.Parser.Default.ParseArguments(args, options))
                {
                    if (options.LogToConsole)
                    {
                        // The console listener is added only after parsing, so the version and
                        // directory lines traced earlier do not reach it.
                        Trace.Listeners.Add(new ConsoleTraceListener());
                        Trace.AutoFlush = true;
                    }

                    if (options.IsService)
                    {
                        //Запуск сервиса для обслуживания поступающих запросов
                        _service = new HostService();
                        // The host is started before the address lookup below.
                        _service.Start();

                        //Пробуем запустить вспомогательный веб-сервер, чтобы было видно, что сервис запущен и правильно отвечает
                        var serviceUri = _service.GetAddress("Cylevo.CS3.Service.Web.HeliosHost.Service");
                        if (serviceUri != null)
                        {
                            _webServer = new SimpleHttpServer(@"/var/log/cylevo/prognoz", serviceUri.Port, "");
                        }

                        //Ожидаем поступления запросов до бесконечности
                        while (true)
                        {
                            // Main never returns in service mode, so the process has to be stopped
                            // from outside.
                            Thread.Sleep(1000);
                        }
                    }
                    else if (options.IsShapeImport)
                    {
                        //Запуск импорта данных в соответствии с настройками в конфигурационном файле
                        ShapeDownloader.DownloadFromConfig();
                    }
                    else if (options.IsSelfCheck)
                    {
                        var checker = new SelfChecker();
                        // A load failure sets ExitCode to -1. Otherwise the exit code is whatever
                        // RunTests returns.
                        if (checker.LoadFromXML(options.TestsFile))
                        {
                            Environment.ExitCode = checker.RunTests();
                        }
                        else
                        {
                            Environment.ExitCode = -1;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only the message is logged and the exception is swallowed. The process then
                // exits with ExitCode -1.
                Trace.TraceError(e.Message);
                Environment.ExitCode = -1;
            }
        }

        /// <summary>
        /// Runs rpm with a VERSION-RELEASE query format, so a successful result looks like "3.1-7".
        /// It returns "" on non-Unix platforms, on empty output, or after logging an exception.
        /// </summary>
        public static string GetVersion()
        {
            if (!IsLinux) return "";

            try
            {
                var proc = Process.Start(new ProcessStartInfo("rpm", "-i -q --queryformat '%{VERSION}-%{RELEASE}' cylevo.prognoz")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                });
                // The body returns on the first pass, so only the first output line is used.
                while (!proc.StandardOutput.EndOfStream)
                {
                    return proc.StandardOutput.ReadLine();
                }
            }
            catch (Exception e)
            {
                Trace.TraceInformation(String.Format("Ошибка определения версии сборки '{0}'", e.Message));
            }
            return "";
        }

        /// <summary>
        /// Loads the host config file as XML and returns the configSource attribute of the
        /// Cylevo.Configuration element. A fixed placeholder phrase is returned when that attribute
        /// is absent, and "" when the file is missing or loading throws.
        /// </summary>
        public static string GetConfiguredMapData()
        {
            if (!IsLinux) return "";

            try
            {
                var configSourceFile = "/etc/cylevo/prognoz/Cylevo.CS3.ConsoleServiceHost.Helios.exe.config";
                if (File.Exists(configSourceFile))
                {
                    var xmlConfigsource = new XmlDocument();
                    xmlConfigsource.LoadXml(File.ReadAllText(configSourceFile));
                    return xmlConfigsource.DocumentElement?.SelectSingleNode("//Cylevo.Configuration/@configSource")?.Value
                        ?? "динамическое подключение конфигураций";
                }
            }
            catch (Exception e)
            {
                Trace.TraceInformation(String.Format("Ошибка определения сконфигурированного источника данных '{0}'", e.Message));
            }
            return "";
        }

        /// <summary>
        /// Builds one HTML list item per subdirectory of the map data directory. If none are found,
        /// it falls back to the installed packages reported by yum.
        /// </summary>
        public static string GetMapData()
        {
            if (!IsLinux) return "";

            //Пробуем получить версию данных
            try
            {
                var mapData = new StringBuilder();
                var mapDataPath = "/usr/share/cylevo/prognoz/MapData";

                //Находим версии установленных данных по записям в директории
                foreach (var d in Directory.GetDirectories(mapDataPath))
                {
                    var name = new DirectoryInfo(d).Name;
                    // Used when a subdirectory has no version file, and in that case writeTime
                    // stays empty.
                    var version = "очень старая";
                    var writeTime = "";
                    var verFile = Path.Combine(d, "version").Trim();
                    if (File.Exists(verFile))
                    {
                        version = File.ReadAllText(verFile);
                        // The zz specifier appends the local UTC offset in hours, such as +03,
                        // after the minutes.
                        writeTime = string.Format(", время установки {0:yyyy-MM-dd HH:mm (UTCzz)}", File.GetLastWriteTime(verFile));
                    }
                    mapData.AppendLine("<li>" + name + ", версия " + version + writeTime + "</li>");
                }

                var configSource = "";
                var configSourceFile = "/etc/cylevo/prognoz/Cylevo.CS3.ConsoleServiceHost.Helios.exe.config";
                if (File.Exists(configSourceFile))
                {
                    var xmlConfigsource = new XmlDocument();
                    xmlConfigsource.LoadXml(File.ReadAllText(configSourceFile));
                    configSource = xmlConfigsource.DocumentElement?.SelectSingleNode("//Cylevo.Configuration/@configSource")?.Value;
                }

                // Directory entries take precedence, so yum runs only when the directory exists
                // but has no subdirectories.
                if (mapData.Length > 0)
                {
                    return mapData.ToString();
                }

                //Если в директории записей нет, то возможно она не была создана, тогда пробуем через yum
                var proc = Process.Start(new ProcessStartInfo("yum", "list installed")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                });
                while (!proc.StandardOutput.EndOfStream)
                {
                    String response = proc.StandardOutput.ReadLine();
                    // Only lines starting with the map data package prefix are kept. Leading
                    // whitespace is ignored, and null lines are skipped.
                    if (response != null && response.TrimStart().StartsWith("cylevo.prognoz.mapdata"))
                    {
                        // Removes the word "installed" and the surrounding spaces, leaving the
                        // package name and version columns in the list item.
                        response = response.Replace("installed", "").Trim();
                        mapData.AppendLine("<li>" + response + "</li>");
                    }
                }

                // Returns an empty string when yum lists no matching package.
                return mapData.ToString();
            }
            catch (Exception e)
            {
                // Errors are logged at information level, and the method then returns "".
                Trace.TraceInformation(String.Format("Ошибка определения версий данных '{0}'", e.Message));
            }

            return "";
        }
    }
}
