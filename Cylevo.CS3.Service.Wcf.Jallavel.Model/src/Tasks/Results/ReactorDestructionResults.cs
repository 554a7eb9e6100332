using System.Runtime.Serialization;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results
{
    /// <summary>
    /// The zones, plus the epicenter and trace axis as WKT strings.
    /// </summary>
    [DataContract]
    public class ReactorDestructionResults: Results
    {
	    /// <summary>
	    /// Зона достоверности прогноза
	    /// </summary>
	    [DataMember]
		public Zone ReliabilityZone { get; set; }

	    /// <summary>
	    /// Санитарно-защитная зона
	    /// </summary>
	    [DataMember]
		public Zone SanitaryZone { get; set; }

	    /// <summary>
	    /// Эпицентр
	    /// </summary>
	    [DataMember]
		public string EpicenterWkt { get; set; }

	    /// <summary>
	    /// Ось следа
	    /// </summary>
	    [DataMember]
		public string TraceAxisWkt { get; set; }
	}
}
