/*
 * Starts the wfs-server.sh script on a free loopback port with a fresh temp work directory, blocks
 * until a WFS GetCapabilities request succeeds, and in Dispose kills the server process and
 * deletes that directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;

namespace Cylevo.Tests.Wfs
{
    /// <summary>
    /// Запускает тестовый WFS-сервер (wfs-server.sh: MapServer за lighttpd) на свободном порту 127.0.0.1,
    /// ждёт ответа на GetCapabilities и останавливает сервер в конце.
    /// </summary>
    public sealed class WfsServerFixture : IDisposable
    {
        private readonly Process _process;
        private readonly string _workDir = Path.Combine(Path.GetTempPath(), "cylevo-wfs-" + Guid.NewGuid().ToString("N"));

        public WfsServerFixture()
        {
            // Binding port 0 lets the OS choose a free port; the listener is stopped so the script
            // can bind it, though another process could claim it first.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = $"http://127.0.0.1:{port}/cgi-bin/mapserv";

            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Wfs", "wfs-server.sh");
            _process = Process.Start(new ProcessStartInfo("sh", $"\"{script}\" {port} \"{_workDir}\"") { UseShellExecute = false });

            using (var client = new HttpClient())
            {
                // Polls every 200 ms for at most 101 attempts, about 20 seconds; request errors
                // are swallowed only while attempts remain and the server process is alive,
                // otherwise the exception propagates.
                for (int i = 0; ; i++)
                {
                    try
                    {
                        if (client.GetAsync(Url + "?service=WFS&version=1.1.0&request=GetCapabilities").Result.IsSuccessStatusCode)
                            break;
                    }
                    catch (AggregateException) when (i < 100 && !_process.HasExited)
                    {
                    }
                    if (i >= 100)
                        throw new TimeoutException("WFS-сервер не отвечает: " + Url);
                    Thread.Sleep(200);
                }
            }
        }

        public string Url { get; }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.Kill();
                _process.WaitForExit();
            }
            _process.Dispose();
            // Recursively removes the work directory that was handed to the script.
            Directory.Delete(_workDir, true);
        }
    }
}
