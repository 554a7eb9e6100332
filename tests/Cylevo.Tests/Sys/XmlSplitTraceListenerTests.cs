using System;
using System.Diagnostics;
using System.IO;
using Cylevo.Sys.Diagnostics;
using Xunit;

namespace Cylevo.Tests.Sys
{
    public class XmlSplitTraceListenerTests
    {
        [Fact]
        public void WritesXmlAndRollsFileAtQuota()
        {
            string dir = Path.Combine(Path.GetTempPath(), "xmlsplit-" + Guid.NewGuid().ToString("N"));
            string file = Path.Combine(dir, "trace.svclog");
            try
            {
                var listener = new XmlSplitTraceListener(file);
                listener.Attributes["maxFileSizeKB"] = "1";
                // Первое событие больше 1 КБ: файл переполнен, и следующее событие пишется уже в новый файл.
                listener.TraceEvent(new TraceEventCache(), "test", TraceEventType.Information, 1, new string('a', 1100));
                listener.Flush();
                listener.TraceEvent(new TraceEventCache(), "test", TraceEventType.Information, 2, "второе событие");
                listener.Flush();
                listener.Close();

                string[] archives = Directory.GetFiles(dir, "trace (*).svclog");
                Assert.Single(archives);
                string archived = File.ReadAllText(archives[0]);
                Assert.Contains("<E2ETraceEvent", archived);
                Assert.Contains(new string('a', 1100), archived);

                string live = File.ReadAllText(file);
                Assert.Contains("второе событие", live);
                Assert.DoesNotContain("aaaa", live);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
