using System;

namespace Cylevo.CS3.Model.Common
{
	/// <summary>
	/// Интервал в течении которого Солнце ярко светит в дневное время.
	/// </summary>
	public class Sun
	{
		/// <summary>
		/// Момент восхода Солнца.
		/// </summary>
		public TimeSpan? Rise { get; set; }

		/// <summary>
		/// Момент заката Солнца.
		/// </summary>
		public TimeSpan? Set { get; set; } 
	}
}
