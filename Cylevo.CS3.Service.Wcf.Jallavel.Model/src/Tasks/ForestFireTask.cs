/*
 * Input for a forest fire calculation: the fire polygon as WKT text, the fire type, the forest
 * type, the weather fire hazard class, an evacuation radius, a prediction time and a results slot.
 * The KnownType attributes register the types of the three classification members with the
 * serializer.
 */
using System;
using Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks
{
    [System.Runtime.Serialization.DataContractAttribute]
    [System.Runtime.Serialization.KnownType(typeof(ForestFireType))]
    [System.Runtime.Serialization.KnownType(typeof(ForestType))]
    [System.Runtime.Serialization.KnownType(typeof(WeatherFireHazardClass))]
    public class ForestFireTask : Task
    {
        public ForestFireTask()
        {
            // The base constructor has already set DateTime to now, so a task created at 10:00
            // predicts for 10:00 two days later. Deserialization skips this and uses the required
            // member.
            PredictionDateTime = DateTime.AddDays(2);
        }


        /// <summary>
        /// Optional; 0 when absent.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public double EvacuationZoneRadius { get; set; }

       /// <summary>
       /// Полигон пожара
       /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public string FireGeometryWKT { get; set; }


       /// <summary>
       /// Вид пожара
       /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public ForestFireType FireType { get; set; }

       /// <summary>
       /// тип лесного массива
       /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public ForestType ForestType { get; set; }



        /// <summary>
        /// Дата и время прогноза
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public DateTime PredictionDateTime { get; set; }

        /// <summary>
        /// Declared as the base Results type; derived results must be known to the serializer.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public Results.Results Results { get; set; }


       /// <summary>
       /// Класс пожарной опасности погодных условий 
       /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public WeatherFireHazardClass WeatherFireHazardClass { get; set; }
    }
}
