/*
 * Writes three events through XmlSplitTraceListener with a 1 KB quota and checks the rollover: the
 * two oversized events end up in two archive files named "trace (…).svclog" beside the live file,
 * which keeps only the third event.
 */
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
                // The quota is set through Attributes before the first event, so it applies from
                // the start.
                listener.Attributes["maxFileSizeKB"] = "1";
                // Каждое событие больше 1 КБ переполняет файл, и следующее событие пишется уже в новый;
                // два переключения подряд (в одну секунду) дают два разных архива.
                listener.TraceEvent(new TraceEventCache(), "test", TraceEventType.Information, 1, new string('a', 1100));
                listener.Flush();
                listener.TraceEvent(new TraceEventCache(), "test", TraceEventType.Information, 2, new string('b', 1100));
                listener.Flush();
                listener.TraceEvent(new TraceEventCache(), "test", TraceEventType.Information, 3, "третье событие");
                listener.Flush();
                listener.Close();

                // GetFiles gives no order guarantee, so both archives are read together before the
                // Contains checks.
                string[] archives = Directory.GetFiles(dir, "trace (*).svclog");
                Assert.Equal(2, archives.Length);
                string archived = File.ReadAllText(archives[0]) + File.ReadAllText(archives[1]);
                Assert.Contains("<E2ETraceEvent", archived);
                Assert.Contains(new string('a', 1100), archived);
                Assert.Contains(new string('b', 1100), archived);

                string live = File.ReadAllText(file);
                Assert.Contains("третье событие", live);
                // Short runs of a and b show that nothing from the first two events stayed in the
                // live file.
                Assert.DoesNotContain("aaaa", live);
                Assert.DoesNotContain("bbbb", live);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
