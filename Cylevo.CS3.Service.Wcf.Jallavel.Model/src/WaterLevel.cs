/*
 * One water level reading, with a required timestamp and value; Measurements holds these for each
 * GaugingStation.
 */
using System;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model
{
    [System.Runtime.Serialization.DataContractAttribute]
    public class WaterLevel
    {
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public DateTime DateTime { get; set; }


        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public double Value { get; set; }
    }
}
