/*
 * Runs the built console host under mono as a child process and checks what it prints and writes.
 * It also drives the self-check runner in-process against copies of the shipped task and area
 * files, and queries the status page of the built-in HTTP server. RunProgram is used by the
 * key-file test and fails the test on any non-zero exit code. The SelfCheck and status-page tests
 * work in a fresh temporary folder, while the key-file test touches the real key path under /etc
 * and restores what it found there. The collection attribute puts these tests into the collection
 * named by CommonSettingsCollection.Name, so xUnit runs them one at a time with the other classes
 * in it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Cylevo.CS3.ConsoleServiceHost.Helios;
using Cylevo.CS3.Service.Web.HeliosHost;
using Cylevo.Sys.Security;
using Xunit;

namespace Cylevo.Tests.Host
{
    [Collection(Cylevo.Tests.Providers.CommonSettingsCollection.Name)]
    public class ProgramTests
    {
        /// <summary>
        /// Folder the test assembly runs from; the executable, shipped data files and test data are
        /// looked up relative to it.
        /// </summary>
        private static readonly string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Программа запускается отдельным процессом: она переходит в рабочий каталог /etc/cylevo/prognoz.
        /// </summary>
        private static string RunProgram()
        {
            // The executable path is quoted so a base directory containing spaces still reaches
            // mono as one argument; nothing else is passed, so the program runs with no arguments.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(BaseDirectory, "Cylevo.CS3.ConsoleServiceHost.Helios.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(start))
            {
                // Both redirected streams are read to the end before WaitForExit, so the output is
                // fully collected by the time the exit code is checked.
                var output = process.StandardOutput.ReadToEnd();
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                // On failure the captured standard error becomes the assertion message; on success
                // only standard output goes back to the caller.
                Assert.True(process.ExitCode == 0, error);
                return output;
            }
        }

        [Fact]
        public void WithoutArgumentsPrintsUsageAndWritesHardwareKeyOnce()
        {
            const string keyFile = "/etc/cylevo/prognoz/cylevo-gis_license.key";
            // File.Delete below throws if the folder itself is missing, so the folder is created
            // first; creating an existing folder does nothing.
            Directory.CreateDirectory(Path.GetDirectoryName(keyFile));
            // Any key already on this machine is kept in memory and written back in finally; null
            // means there was none, and the file the test created is deleted instead.
            var saved = File.Exists(keyFile) ? File.ReadAllText(keyFile) : null;
            try
            {
                File.Delete(keyFile);
                // With the key file gone, a run without arguments is expected both to print usage
                // and to create the file holding exactly the value of
                // LicenseProvider.GetHardwareID.
                var usage = RunProgram();
                Assert.Contains("Использование: /usr/sbin/cylevo.prognoz <опции>", usage);
                Assert.Contains("-s, --Service", usage);
                Assert.Contains("--checkFile", usage);
                Assert.Equal(LicenseProvider.GetHardwareID(), File.ReadAllText(keyFile));

                // Имеющийся файл не перезаписывается.
                File.WriteAllText(keyFile, "ключ");
                // Second run with the file present; its output is not checked, only that the file
                // keeps the text written above.
                RunProgram();
                Assert.Equal("ключ", File.ReadAllText(keyFile));
            }
            finally
            {
                if (saved != null) File.WriteAllText(keyFile, saved);
                else File.Delete(keyFile);
            }
        }

        [Fact]
        public void SelfCheckRunsShippedTasksAndFailsOnLicence()
        {
            // Настройки района - копия поставляемых, рельеф - поставляемый пример; файл задач - поставляемый.
            var directory = Path.Combine(Path.GetTempPath(), "cylevo-selfcheck-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            // The area config is copied with the shipped relief path rewritten to the test data
            // copy of relief.grd.
            var areaConfig = Path.Combine(directory, "Cylevo.CS3.Area.config");
            File.WriteAllText(areaConfig, File.ReadAllText(Path.Combine(BaseDirectory, "Models", "Data", "Cylevo.CS3.Area.config"))
                .Replace("/usr/share/cylevo/prognoz/MapData/relief.grd", Path.Combine(BaseDirectory, "Host", "Data", "relief.grd")));
            var testsFile = Path.Combine(directory, "InnerTests.xml");
            // The tasks file's relative configFile attribute is replaced with the absolute path of
            // the rewritten copy, so each task loads that copy.
            File.WriteAllText(testsFile, File.ReadAllText(Path.Combine(BaseDirectory, "InnerTests.xml"))
                .Replace("configFile=\"Cylevo.CS3.Area.config\"", $"configFile=\"{areaConfig}\""));

            var errors = new StringWriter();
            // Console.Error is swapped for a StringWriter to capture what the tasks report;
            // finally puts the original writer back even if an assertion fails, then removes the
            // temporary folder.
            var error = Console.Error;
            Console.SetError(errors);
            try
            {
                var checker = new SelfChecker();
                Assert.True(checker.LoadFromXML(testsFile));
                // The nine shipped tasks are expected in file order, compared by runtime type
                // name.
                Assert.Equal(new[] { "AhovRdTask", "OilSpillageTask", "BlastTask", "BleveTask", "PoolFireTask", "DamBreakTask", "WaterPollutionTask", "FreshetTask", "ForestFireTask" },
                    checker.TestingTasks.Select(task => task.GetType().Name));
                // The run is expected to return -1, as every task below fails on its licence
                // check.
                Assert.Equal(-1, checker.RunTests());
            }
            finally
            {
                Console.SetError(error);
                Directory.Delete(directory, true);
            }

            // Каждая задача дошла до проверки лицензии своего компонента.
            var lines = errors.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // Codes line up by position with the task order asserted above: the first belongs to
            // AhovRdTask, the last to ForestFireTask.
            var codes = new[] { "00011", "00013", "00008", "00005", "00014", "00015", "00017", "00016", "00004" };
            // Exactly one non-empty stderr line per task is expected; any other output written to
            // stderr would change the count.
            Assert.Equal(codes.Length, lines.Length);
            for (var i = 0; i < codes.Length; i++)
            {
                Assert.Contains($"Компонент с кодом 'ШСКД.{codes[i]}.02-01' не лицензирован для работы!", lines[i]);
            }
        }

        [Fact]
        public void StatusPageShowsVersionMapDataAndLogs()
        {
            var logDirectory = Path.Combine(Path.GetTempPath(), "cylevo-logs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(logDirectory);
            File.WriteAllText(Path.Combine(logDirectory, "prognoz.log"), "Запуск сервиса");
            // Binding to port 0 lets the OS pick a free port; the listener is stopped at once so
            // the server can bind the same number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // The instance is not kept: the test relies on the constructor alone to start serving
            // on the port, with logDirectory as the folder whose files are listed.
            new SimpleHttpServer(logDirectory, port, "");
            var client = new HttpClient();
            // .Result blocks until the page arrives, keeping the test synchronous.
            var page = client.GetStringAsync($"http://127.0.0.1:{port}/").Result;
            Assert.Contains("<p>Версия: " + typeof(HostService).Assembly.GetName().Version + "</p>", page);
            Assert.Contains("<p>Подключенные данные карт: ", page);
            // 27 bytes is the UTF-8 size of the log text: 13 Cyrillic letters at 2 bytes each plus
            // one space, with no byte-order mark from File.WriteAllText.
            Assert.Contains("<a href=\"/log/prognoz.log\">prognoz.log</a>, 27 байт", page);
            // The log link is expected to return the file content unchanged.
            Assert.Equal("Запуск сервиса", client.GetStringAsync($"http://127.0.0.1:{port}/log/prognoz.log").Result);
            Directory.Delete(logDirectory, true);
        }
    }
}
