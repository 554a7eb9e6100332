/*
 * Checks that DataProviderManager finds a provider assembly placed in an added search folder and
 * lists it by name and type, and that creating provider instances without a licence key fails with
 * UnauthorizedAccessException. The collection name groups this class with other classes in the
 * same licence collection, so xUnit runs them one at a time.
 */
using System;
using System.IO;
using System.Linq;
using Cylevo.InterMap;
using Cylevo.InterMap.Managers;
using Xunit;

namespace Cylevo.Tests.InterMap
{
    [Collection("Cylevo.Sys.Protect.License")]
    public class DataProviderManagerTests
    {
        [Fact]
        public void ProviderFoundInFolderIsListedAndRefusesWithoutLicence()
        {
            // Папка поставщиков, как у установленной программы: в ней только сборка 073.
            string folder = Path.Combine(Path.GetTempPath(), "intermap-providers-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cylevo.InterMap.Provider.Wfs.dll"), Path.Combine(folder, "Cylevo.InterMap.Provider.Wfs.dll"));
                // AdditionalSearchFolders is static and shared by every test, so the folder is
                // removed from it again in finally.
                DataProviderManager.AdditionalSearchFolders.Add(folder);

                DataProviderDescription wfs = DataProviderManager.GetProviderDescriptions(true).Single(description => description.Name == "WFS Provider");

                Assert.Equal("Cylevo.InterMap.Provider.Wfs.WfsProvider", wfs.TypeFullName);
                // Ключа лицензии нет: конструктор поставщика отказывает, менеджер передаёт отказ.
                Assert.Throws<UnauthorizedAccessException>(() => DataProviderManager.GetProviders());
            }
            finally
            {
                DataProviderManager.AdditionalSearchFolders.Remove(folder);
                Directory.Delete(folder, true);
            }
        }
    }
}
