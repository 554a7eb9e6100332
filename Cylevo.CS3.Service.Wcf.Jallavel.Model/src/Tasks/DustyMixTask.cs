using Cylevo.CS3.Model.Common;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks
{
	/// <summary>
	/// The dust participation coefficient is optional and travels with the task like the other members.
	/// </summary>
	[DataContract]
	public class DustyMixTask:BlastTask
	{
		/// <summary>
		/// Коэффициент участия пыли в горении
		/// </summary>
		[DataMember]
		public double? ParticipationRateDustCombustion { get; set; }

		/// <summary>
		/// Dust explosion needs air temperature and pressure.
		/// </summary>
		public override List<string> RequiredWeatherParameters()
		{
			return new List<string> { "AirTemperature", "AirPressure" };
		}
	}
}
