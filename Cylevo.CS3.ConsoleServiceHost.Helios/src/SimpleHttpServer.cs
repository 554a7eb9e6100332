using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Cylevo.CS3.ConsoleServiceHost.Helios
{
    /// <summary>
    /// Вспомогательный веб-сервер на порту службы: страница состояния (версия, данные карт,
    /// журналы), по которой видно, что сервис запущен и отвечает.
    /// </summary>
    public class SimpleHttpServer
    {
        /// <summary>
        /// Only files found directly in this directory are served or listed.
        /// </summary>
        private readonly string _logDirectory;
        private readonly string _prefix;
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>
        /// Запуск сервера.
        /// </summary>
        /// <param name="logDirectory">Каталог журналов</param>
        /// <param name="port">Порт (общий со службой WCF)</param>
        /// <param name="prefix">Путь страницы ("" - корень)</param>
        public SimpleHttpServer(string logDirectory, int port, string prefix)
        {
            _logDirectory = logDirectory;
            // Normalizes the path so it always starts with a slash: "" gives "/", and "status/"
            // gives "/status".
            _prefix = "/" + prefix.Trim('/');
            // Служба WCF под Mono занимает порт на всех адресах, поэтому сервер слушает "*".
            _listener.Prefixes.Add($"http://*:{port}{_prefix.TrimEnd('/')}/");
            // Start throws if the prefix cannot be registered. In that case the constructor fails
            // and no accept thread is created.
            _listener.Start();
            Trace.TraceInformation($"Страница состояния доступна по адресу http://localhost:{port}{_prefix}");

            // A background thread, so it does not keep the process alive once the main threads
            // end.
            new Thread(Listen) { IsBackground = true, Name = "SimpleHttpServer" }.Start();
        }

        private void Listen()
        {
            // The loop ends only when the listener stops listening. Errors from GetContext are
            // logged, and the loop goes on.
            while (_listener.IsListening)
            {
                try
                {
                    var context = _listener.GetContext();
                    // Each request is handled on the thread pool, so reading a large log does not
                    // hold up new requests. The context is declared inside the loop, so each work
                    // item captures its own context.
                    ThreadPool.QueueUserWorkItem(state => Process(context));
                }
                catch (Exception e)
                {
                    Trace.TraceError($"Ошибка веб-сервера состояния: {e.Message}");
                }
            }
        }

        private void Process(HttpListenerContext context)
        {
            try
            {
                // Removes the prefix path and surrounding slashes. With prefix "/status",
                // "/status/log/a.txt" becomes "log/a.txt". With the root prefix, "/" is trimmed to
                // "", so nothing is cut.
                var path = context.Request.Url.AbsolutePath.Substring(_prefix.TrimEnd('/').Length).Trim('/');
                if (path.StartsWith("log/"))
                {
                    // Только файлы самого каталога журналов, без переходов в другие каталоги.
                    var logFile = Path.Combine(_logDirectory, Path.GetFileName(path.Substring(4)));
                    // A missing log file falls through to the 404 response below.
                    if (File.Exists(logFile))
                    {
                        // FileShare.ReadWrite lets the file be read while the tracing code still
                        // has it open for writing.
                        using (var stream = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            // Loads the whole file into memory and sends it in a single response.
                            Write(context, "text/plain; charset=utf-8", new StreamReader(stream).ReadToEnd(), HttpStatusCode.OK);
                        }
                        return;
                    }
                }
                else if (path.Length == 0)
                {
                    Write(context, "text/html; charset=utf-8", GetStatusPage(), HttpStatusCode.OK);
                    return;
                }
                // Reached for unknown paths and for log files that do not exist.
                Write(context, "text/plain; charset=utf-8", "Не найдено", HttpStatusCode.NotFound);
            }
            catch (Exception e)
            {
                // Failures are only logged here; no error response is written.
                Trace.TraceError($"Ошибка обработки запроса страницы состояния: {e.Message}");
            }
        }

        private string GetStatusPage()
        {
            // Program's version string is used first; the assembly version is the fallback when it
            // is null or empty.
            var version = Program.GetVersion();
            if (string.IsNullOrEmpty(version))
            {
                version = typeof(Program).Assembly.GetName().Version.ToString();
            }

            var page = new StringBuilder();
            page.AppendLine("<html><head><meta charset=\"utf-8\"><title>Сервис прогнозирования</title></head><body>");
            page.AppendLine("<h1>Сервис прогнозирования запущен</h1>");
            page.AppendLine($"<p>Версия: {WebUtility.HtmlEncode(version)}</p>");
            // Text taken from configuration is HTML-encoded. GetMapData's result on the next line
            // is inserted as is, inside the list.
            page.AppendLine($"<p>Подключенные данные карт: {WebUtility.HtmlEncode(Program.GetConfiguredMapData())}</p>");
            page.AppendLine("<h2>Данные карт</h2><ul>");
            page.AppendLine(Program.GetMapData());
            page.AppendLine("</ul><h2>Журналы</h2><ul>");
            if (Directory.Exists(_logDirectory))
            {
                // Sorted by name, so the list order stays the same between requests.
                foreach (var file in Directory.GetFiles(_logDirectory).Select(f => new FileInfo(f)).OrderBy(f => f.Name))
                {
                    // The link is the prefix plus "log/" plus the escaped file name, which matches
                    // the route checked in Process.
                    page.AppendLine($"<li><a href=\"{_prefix.TrimEnd('/')}/log/{Uri.EscapeDataString(file.Name)}\">{WebUtility.HtmlEncode(file.Name)}</a>, {file.Length} байт, изменен {file.LastWriteTime:yyyy-MM-dd HH:mm:ss}</li>");
                }
            }
            page.AppendLine("</ul></body></html>");
            return page.ToString();
        }

        /// <summary>
        /// ContentLength64 counts UTF-8 bytes, not characters. "Не найдено" has 10 characters but
        /// takes 19 bytes, because each of its 9 Cyrillic letters takes two bytes.
        /// </summary>
        private static void Write(HttpListenerContext context, string contentType, string text, HttpStatusCode statusCode)
        {
            var buffer = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = (int)statusCode;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = buffer.Length;
            context.Response.OutputStream.Write(buffer, 0, buffer.Length);
            // Closing the output stream completes the response for the client.
            context.Response.OutputStream.Close();
        }
    }
}
