using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Common.GeoTimeZone;
using Cylevo.CS3.Model.Common.Helpers;
using Cylevo.CS3.Model.Explosion;
using Xunit;

namespace Cylevo.Tests.Models
{
    public class ModelCommonTests
    {
        [Fact]
        public void XmlProviderSavesAndLoadsCatalogue()
        {
            string fileName = "Models." + Guid.NewGuid().ToString("N") + ".xml";
            // Встроенная шкала разрушений записывается рядом со сборкой и читается обратно.
            new BuildingDamageScale().Save(fileName);
            try
            {
                var catalogue = new XmlProvider<BuildingDamageScaleItem>(fileName);
                Assert.Equal(new[] { "Полное разрушение зданий", "Сильные разрушения зданий", "Средние разрушения зданий", "Слабые разрушения зданий" },
                             catalogue.GetNames());
                var item = catalogue.GetObject("СРЕДНИЕ разрушения зданий");
                Assert.Equal(20000, item.Overpressure);
                Assert.Equal(BuildingDestructionDegree.Moderate, item.DestructionDegree);
                Assert.Null(catalogue.GetObject("Нет такого"));
            }
            finally
            {
                File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName));
            }

            var e = Assert.Throws<FileNotFoundException>(() => new XmlProvider<BuildingDamageScaleItem>("Models.absent.xml"));
            Assert.Equal("Файл со справочником не найден (Models.absent.xml)", e.Message);
        }

        [Fact]
        public void DaylightGivesSunriseAndSunsetInLocalTime()
        {
            // Москва, 21.06.2024 (UTC+3). Склонение 23,44°, уравнение времени -1,7 мин:
            // полдень 720 - 4*37,617 + 1,7 = 571 мин UTC = 12:31 MSK;
            // cos H = (cos 90,833° - sin 55,756° sin 23,44°) / (cos 55,756° cos 23,44°) = -0,665, H = 131,7° = 8 ч 47 мин;
            // восход 03:44, заход 21:18 (так и в астрономических таблицах).
            var moscow = new Daylight(new DateTime(2024, 6, 21), 55.7558, 37.6173);
            Assert.InRange(moscow.Sun.Rise.Value.TotalMinutes, 3 * 60 + 43, 3 * 60 + 45);
            Assert.InRange(moscow.Sun.Set.Value.TotalMinutes, 21 * 60 + 17, 21 * 60 + 19);
            Assert.InRange(moscow.Duration, 1053, 1055);
            // Утро — два часа после восхода, вечер — два часа после захода (РД 52.04.253-90).
            Assert.Equal(DayPart.Morning, moscow.GetDayPart(new TimeSpan(5, 0, 0)));
            Assert.Equal(DayPart.Day, moscow.GetDayPart(new TimeSpan(12, 0, 0)));
            Assert.Equal(DayPart.Evening, moscow.GetDayPart(new TimeSpan(22, 0, 0)));
            Assert.Equal(DayPart.Night, moscow.GetDayPart(new TimeSpan(0, 30, 0)));

            // Мурманск: полярный день летом и полярная ночь зимой.
            var polarDay = new Daylight(new DateTime(2024, 6, 21), 68.97, 33.09);
            Assert.Null(polarDay.Sun.Rise);
            Assert.Equal(1440, polarDay.Duration);
            Assert.Equal(DayPart.Day, polarDay.GetDayPart(new TimeSpan(1, 0, 0)));
            Assert.Equal(0, new Daylight(new DateTime(2024, 12, 21), 68.97, 33.09).Duration);
        }

        [Fact]
        public void TimeZoneComesFromIndexWithinRussiaAndFromLongitudeElsewhere()
        {
            Assert.Equal("Asia/Novosibirsk", TimeZoneLookup.GetTimeZone(55.03, 82.92).Result);
            Assert.Equal(TimeSpan.FromHours(7), TimeZoneLookup.GetTimeZone(55.03, 82.92).Offset);
            Assert.Equal(TimeSpan.FromHours(2), TimeZoneLookup.GetTimeZone(54.71, 20.51).Offset);
            // Вне индекса — пояс по долготе: -100° даёт UTC-7.
            Assert.Equal(TimeSpan.FromHours(-7), TimeZoneLookup.GetTimeZone(40, -100).Offset);
        }

        [Fact]
        public void EnumFieldsListEveryMemberInBothOverloads()
        {
            var all = new object[] { DayOfWeek.Sunday, DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday,
                                     DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday };
            Assert.Equal(all, ReflectionHelper.GetEnumFields(typeof(DayOfWeek)));
            Assert.Equal(all, ReflectionHelper.GetEnumFields<DayOfWeek>().Cast<object>());
        }

        [Fact]
        public void WarningZoneExRoundTripsWithDataContractSerializer()
        {
            var zone = new WarningZoneEx { Wkt = "POINT (39.85 57.63)", CoordSystemCode = 4326, MuniсipalityNames = new[] { "город Ярославль" } };
            zone.Sirens.Add(new Siren { Id = "1", Address = "ул. Свободы, 1" });
            var serializer = new DataContractSerializer(typeof(WarningZoneEx));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, zone);
                stream.Position = 0;
                var copy = (WarningZoneEx)serializer.ReadObject(stream);
                Assert.Equal("POINT (39.85 57.63)", copy.Wkt);
                Assert.Equal(4326, copy.CoordSystemCode);
                Assert.Equal(new[] { "город Ярославль" }, copy.MuniсipalityNames);
                Assert.Equal("ул. Свободы, 1", Assert.Single(copy.Sirens).Address);
            }
        }

        [Fact]
        public void AddedChildrenCountIntoStoredSummaryWithEmptyFields()
        {
            // Сводка пункта (и зоны) задана, но без чисел; дом с 5 пострадавшими, 1 погибшим, 2 тяжело и 3 легко раненными.
            var house = new AffectedPeopleBrief
            {
                AffectedPeople = 5, Casualties = new DetailedCasualties { Killed = 1, SeriouslyInjured = 2, SlightlyInjured = 3 }
            };
            var settlement = new AffectedAddressObject { AffectedPeopleInfo = new AffectedPeopleBrief() };
            settlement.AddChilds(new[] { new AffectedAddressObject { AffectedPeopleInfo = house } });
            var zone = new AccidentZonePopulation { AffectedPeopleInfo = new AffectedPeopleBrief() };
            zone.AddChilds(new[] { new AccidentZonePopulation { AffectedPeopleInfo = house } });

            foreach (var info in new[] { settlement.AffectedPeopleInfo, zone.AffectedPeopleInfo })
            {
                Assert.Equal(new int?[] { 5, 1, 2, 3 },
                             new[] { info.AffectedPeople, info.Casualties.Killed, info.Casualties.SeriouslyInjured, info.Casualties.SlightlyInjured });
            }
        }

        [Fact]
        public void LicenseWithoutKeyRefusesComponents()
        {
            // Свой каталог: файлы лицензий ищутся и в родительских каталогах, а временный каталог может быть
            // родительским для каталога тестов.
            string directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            string file = Path.Combine(directory, "Cylevo.CS3.License.xml");
            File.WriteAllText(file,
                "<License><Contract>1</Contract><AreaName>Тест</AreaName><AreaWKT>POLYGON EMPTY</AreaWKT>" +
                "<Components><Component Code=\"ШСКД.00011.02-01\" ExpiredDate=\"2099-01-01\" Name=\"АХОВ\" /></Components>" +
                "<Sign>AAAA</Sign></License>");
            string oldName = License.LicenseFileName;
            try
            {
                License.LicenseFileName = file;
                // Открытого ключа в сборке нет, подпись не сходится: компонент не лицензирован.
                var e = Assert.Throws<UnauthorizedAccessException>(() => License.ValidateComponent("ШСКД.00011.02-01"));
                Assert.Equal("Компонент с кодом 'ШСКД.00011.02-01' не лицензирован для работы!", e.Message);
            }
            finally
            {
                License.LicenseFileName = oldName;
                Directory.Delete(directory, true);
            }
        }
    }
}
