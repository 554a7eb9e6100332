/*
 * Extends Results with a list of FireSpeed records, each linking a time and forest conditions to
 * front, flank and rear spread speeds.
 */
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Service.Wcf.Jallavel.Model;
using Cylevo.InterMap.Grids;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results
{
	[DataContract]
	public class ForestFireResults : Results
    {
		[DataMember]
		public List<FireSpeed> FireSpeeds { get; set; }
	}
}
