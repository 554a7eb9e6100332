/*
 * Checks that task types travel through both DataContractSerializer (XML) and
 * DataContractJsonSerializer while declared as the base Task, so the data must carry the concrete
 * type. _Write and _Read convert through UTF-8 text. Writing the read copy again and comparing it
 * with the first output checks that no data member is lost.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks;
using Xunit;

namespace Cylevo.Tests.Models
{
    public class TaskSerializationTests
    {
        [Fact]
        public void KnownTasksRoundTripInSoapAndRestForms()
        {
            // Only KnownType attributes declared directly on Task are read, because inherit is
            // false. The Where filter keeps just the Task-derived types, so the expected count
            // covers those alone.
            var taskTypes = typeof(Task).GetCustomAttributes(typeof(KnownTypeAttribute), false)
                                        .Cast<KnownTypeAttribute>()
                                        .Select(a => a.Type)
                                        .Where(t => typeof(Task).IsAssignableFrom(t))
                                        .ToList();
            // 13 известных типов, один из них — погода.
            Assert.Equal(12, taskTypes.Count);

            var soap = new DataContractSerializer(typeof(Task));
            var rest = new DataContractJsonSerializer(typeof(Task));
            foreach (Type type in taskTypes)
            {
                var task = (Task)Activator.CreateInstance(type);
                task.Title = type.Name;
                // Перечисления без нулевого члена (тип пожара, тип леса) получают допустимое значение.
                foreach (var property in type.GetProperties().Where(p => p.PropertyType.IsEnum && p.CanWrite))
                {
                    // When 0 is not a defined member, the property is set to the first value from
                    // Enum.GetValues, which sorts values by unsigned magnitude. Otherwise
                    // serialization of the enum would fail.
                    if (!Enum.IsDefined(property.PropertyType, property.GetValue(task)))
                        property.SetValue(task, Enum.GetValues(property.PropertyType).GetValue(0));
                }

                string xml = _Write(soap, task);
                Task fromXml = _Read(soap, xml);
                Assert.IsType(type, fromXml);
                // Identical XML on the second write means every serialized member survived.
                Assert.Equal(xml, _Write(soap, fromXml));

                // REST (webHttp) передаёт тип задачи в "__type".
                string json = _Write(rest, task);
                // DataContractJsonSerializer writes the type hint as Name:#Namespace, and reading
                // depends on it to pick the subtype.
                Assert.Contains("\"__type\":\"" + type.Name + ":#" + type.Namespace + "\"", json);
                Task fromJson = _Read(rest, json);
                Assert.IsType(type, fromJson);
                Assert.Equal(task.Id, fromJson.Id);
                Assert.Equal(json, _Write(rest, fromJson));
            }
        }

        [Fact]
        public void AhovRdTaskWithTankerRoundTrips()
        {
            // Характеристики автоцистерны (единица измерения - всегда тонны) передаются вместе с задачей.
            var task = new AhovRdTask
            {
                VehicleCharacteristics = new Cylevo.CS3.Model.AhovRd90.VehicleCharacteristics { Volume = 2.5, TravelTime = 60, FillingTime = 30, WorkTime = 10 }
            };
            var soap = new DataContractSerializer(typeof(Task));
            // The serializer is declared for Task, so AhovRdTask and VehicleCharacteristics must
            // both be resolvable as known types.
            var fromXml = (AhovRdTask)_Read(soap, _Write(soap, task));
            Assert.Equal(2.5, fromXml.VehicleCharacteristics.Volume);
            Assert.Equal(60, fromXml.VehicleCharacteristics.TravelTime);
            // The test never sets Unit, yet it reads back as "т".
            Assert.Equal("т", fromXml.VehicleCharacteristics.Unit);
        }

        [Fact]
        public void DustyMixTaskKeepsDustParticipationRate()
        {
            // Коэффициент участия пыли в горении передаётся вместе с задачей.
            var task = new DustyMixTask { ParticipationRateDustCombustion = 0.25 };
            // This serializer targets the concrete type, so no known-type lookup is involved.
            var soap = new DataContractSerializer(typeof(DustyMixTask));
            var fromXml = (DustyMixTask)_Read(soap, _Write(soap, task));
            Assert.Equal(0.25, fromXml.ParticipationRateDustCombustion);
        }

        private static string _Write(XmlObjectSerializer serializer, Task task)
        {
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, task);
                // The UTF-8 decoding here pairs with the UTF-8 encoding in _Read.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private static Task _Read(XmlObjectSerializer serializer, string text)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(text)))
            {
                return (Task)serializer.ReadObject(stream);
            }
        }
    }
}
