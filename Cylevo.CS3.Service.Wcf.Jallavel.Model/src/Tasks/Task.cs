/*
 * Base of every calculation task. It gives each new task an identifier and the current local time,
 * and it carries the title, extra info and weather. CheckWeather and RequiredWeatherParameters are
 * virtual hooks: the base accepts any weather and requires none, and AhovRdTask overrides
 * CheckWeather. The KnownType list registers Weather and twelve task types, so a member typed as
 * Task can carry any of them.
 */
using System;
using System.Collections.Generic;
using System.Security;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks
{

    [System.Runtime.Serialization.DataContractAttribute]
    [System.Runtime.Serialization.KnownType(typeof(Weather))]
    [System.Runtime.Serialization.KnownType(typeof(FreshetTask))]
    [System.Runtime.Serialization.KnownType(typeof(ForestFireTask))]
    [System.Runtime.Serialization.KnownType(typeof(AhovRdTask))]
    [System.Runtime.Serialization.KnownType(typeof(OilSpillageTask))]
    [System.Runtime.Serialization.KnownType(typeof(BlastTask))]
    [System.Runtime.Serialization.KnownType(typeof(PoolFireTask))]
    [System.Runtime.Serialization.KnownType(typeof(BleveTask))]
    [System.Runtime.Serialization.KnownType(typeof(SolidExplosiveTask))]
    [System.Runtime.Serialization.KnownType(typeof(BleveExplosiveTask))]
    [System.Runtime.Serialization.KnownType(typeof(PoolFireTaskDecree404))]
    [System.Runtime.Serialization.KnownType(typeof(DamBreakTask))]
    [System.Runtime.Serialization.KnownType(typeof(WaterPollutionTask))]
    public class Task
    {
        public Task()
        {
            // Each task built in code gets a fresh Guid; a deserialized task keeps the id from its
            // data, because the constructor is skipped.
            Id = Guid.NewGuid();
            // Local time, not UTC. AhovRdTask and ForestFireTask add hours or days to this value,
            // which works because base constructors run before derived constructor bodies.
            DateTime = System.DateTime.Now;
        }
        [System.Runtime.Serialization.DataMemberAttribute]
        public string AdvancedInfo { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public DateTime DateTime { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public Guid Id { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public string Title { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public Weather Weather { get; set; }

        /// <summary>
        /// Проверка погодных данных. Метод переопределяется в дочерних классах.
        /// </summary>
        /// <returns>В случае если погодные данные корректны для данного типа расчета возвращается true
        /// в противом случае false</returns>
        public virtual bool CheckWeather()
        {
            // true means the weather is usable for this calculation.
            return true;
        }

        /// <summary>
        /// Погодные параметры, необходимые для расчёта. Метод переопределяется в дочерних классах.
        /// </summary>
        public virtual List<string> RequiredWeatherParameters()
        {
            // A new list on each call, so callers may change it without affecting later calls.
            return new List<string>();
        }
    }
}
