/*
 * Checks three licensing paths: the Linux hardware id, a signed XML license that fails signature
 * checking for a component, and a binary license file that LicenseProvider rejects. The XML test
 * resets the cached License instance and swaps LicenseFileName, both static, and restores them in
 * finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using Cylevo.Sys.Security;
using Xunit;

namespace Cylevo.Tests.Sys
{
    /// <summary>
    /// Classes that share this xUnit collection name never run in parallel with each other, which
    /// protects the static License state that this class changes.
    /// </summary>
    [Collection("Cylevo.Sys.Protect.License")]
    public class LicenseTests
    {
        /// <summary>
        /// The file text is compared as is, without trimming.
        /// </summary>
        [Fact]
        public void HardwareIdIsMachineId()
        {
            // На Linux код установки — содержимое /etc/machine-id.
            Assert.Equal(File.ReadAllText("/etc/machine-id"), LicenseProvider.GetHardwareID());
        }

        [Fact]
        public void ProtectLicenseFileIsRefusedWithoutKey()
        {
            // Свой каталог: файлы лицензий ищутся и в родительских каталогах, а временный каталог может быть
            // родительским для каталога тестов.
            string directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            string file = Path.Combine(directory, "cylevo.test.lic");
            File.WriteAllText(file,
                "<License><Contract>1</Contract><AreaName>Тест</AreaName><AreaWKT>POLYGON EMPTY</AreaWKT>" +
                "<Components><Component Code=\"ШСКД.00052.02-01\" ExpiredDate=\"2099-01-01\" Name=\"WFS\" /></Components>" +
                "<Sign>AAAA</Sign></License>");
            // The exception only reports that no file was found, while the actual reason, the
            // failed signature, goes to Trace, so a listener captures it.
            var writer = new StringWriter();
            var listener = new TextWriterTraceListener(writer);
            Trace.Listeners.Add(listener);
            string oldName = Cylevo.Sys.Protect.License.LicenseFileName;
            // Лицензия ищется один раз на процесс: сбрасываем то, что нашли проверки других тестов.
            var instance = typeof(Cylevo.Sys.Protect.License).GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            try
            {
                // Clearing _instance makes ValidateComponent search again using the new
                // LicenseFileName; finally clears it once more so later tests don't reuse the
                // instance built from this file.
                instance.SetValue(null, null);
                Cylevo.Sys.Protect.License.LicenseFileName = file;
                var e = Assert.Throws<UnauthorizedAccessException>(() => Cylevo.Sys.Protect.License.ValidateComponent("ШСКД.00052.02-01"));
                Assert.Equal("Файл лицензии cylevo.*.lic не обнаружен.", e.Message);
                listener.Flush();
                // Файл прочитан, но подпись не сошлась: открытого ключа в сборке нет.
                Assert.Contains("Нарушена цифровая подпись у файла лицензии " + file, writer.ToString());
            }
            finally
            {
                Cylevo.Sys.Protect.License.LicenseFileName = oldName;
                instance.SetValue(null, null);
                Trace.Listeners.Remove(listener);
                Directory.Delete(directory, true);
            }
        }

        [Fact]
        public void SecurityLicenseFileIsRefusedWithoutKey()
        {
            // GetTempFileName creates an empty file, which File.Create then truncates and
            // rewrites.
            string file = Path.GetTempFileName();
            using (var writer = new BinaryWriter(File.Create(file)))
            {
                // BinaryWriter.Write(string) stores a length-prefixed UTF-8 string; the file holds
                // two of them, a base64 payload and a base64 signature of 128 bytes.
                writer.Write(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("user-name=Тест")));
                writer.Write(Convert.ToBase64String(new byte[128]));
            }
            try
            {
                var provider = new LicenseProvider();
                var e = Assert.Throws<System.ComponentModel.LicenseException>(() => provider.GetLicenseFromFile(file, typeof(LicenseTests), null, true));
                Assert.Equal(string.Format("Файл лицензии {1} для {0} недействителен.", typeof(LicenseTests).FullName, file), e.Message);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
