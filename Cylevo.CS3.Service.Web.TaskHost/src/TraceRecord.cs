/*
 * Serializable trace entry; Time is the local DateTime.Now at creation, and GetRecords compares it
 * with the caller's bounds as given.
 */
using System;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Service.Web.TaskHost
{
    [DataContract]
    public class TraceRecord
    {
        public TraceRecord(string message, string level)
        {
            Time = DateTime.Now;
            Message = message;
            Level = level;
        }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string Level { get; set; }

        [DataMember]
        public DateTime Time { get; set; }
    }
}
