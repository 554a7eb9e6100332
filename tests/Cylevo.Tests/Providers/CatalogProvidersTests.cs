/*
 * Exercises three built-in lookup catalogs: people damage from thermal radiation, fire materials,
 * and channel roughness factors. Each test checks the catalog's size or contents and its lookup
 * rule. People damage and roughness need the exact name and throw KeyNotFoundException on a miss.
 * Materials ignore case and give null on a miss. The people damage test also checks that Save
 * followed by Load reproduces the table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cylevo.CS3.Provider.Fire.Damages.Xml;
using Cylevo.CS3.Provider.Fire.Materials.Xml;
using Cylevo.CS3.Provider.Flood.Freshet.Xml;
using Xunit;

namespace Cylevo.Tests.Providers
{
    public class CatalogProvidersTests
    {
        [Fact]
        public void PeopleDamageTableIsLookedUpByNameAndReloaded()
        {
            var provider = new PeopleDamageProvider();
            Assert.Equal(8, provider.GetNames().Length);
            Assert.Equal(10.5, provider.GetPeopleDamage("Ожог 2 степени через 12 - 16 с").IntensityThermalRadiationFire);
            // The lowercase variant of an existing name is not found, so names are matched
            // case-sensitively.
            Assert.Throws<KeyNotFoundException>(() => provider.GetPeopleDamage("ожог 2 степени через 12 - 16 с"));

            // Таблица из файла (настройка PeopleDamagesFilePath) заменяет встроенную.
            string file = Path.GetTempFileName();
            try
            {
                // Saving and then loading into a fresh instance must reproduce the same names and
                // values.
                provider.Save(file);
                var loaded = new PeopleDamageProvider();
                loaded.Load(file);
                Assert.Equal(provider.GetNames(), loaded.GetNames());
                Assert.Equal(1.4, loaded.GetPeopleDamage("Без негативных последствий в течение длительного времени").IntensityThermalRadiationFire);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void MaterialIsLookedUpByNameIgnoringCase()
        {
            var provider = new MaterialProvider();
            Assert.Contains("Торф брикетный", provider.GetNames());
            // Uppercase input still finds the material, and an unknown name gives null instead of
            // throwing, unlike the people damage table.
            Assert.Equal(13.2, provider.GetObject("ТОРФ БРИКЕТНЫЙ").IntensityThermalRadiationFire);
            Assert.Null(provider.GetObject("Нет такого материала"));
        }

        [Fact]
        public void RoughnessFactorIsLookedUpByExactName()
        {
            var provider = new XmlRoughnessFactorProvider();
            // The built-in catalog holds 27 names, and a lookup needs the exact description text.
            Assert.Equal(27, provider.GetRoughnessFactorNames().Length);
            Assert.Equal(0.14, provider.GetRoughnessFactorValue("Поймы, покрытые лесом при затоплении ветвей и густым ивняком"));
            Assert.Throws<KeyNotFoundException>(() => provider.GetRoughnessFactorValue("Нет такого русла"));
        }
    }
}
