namespace Cylevo.InterMap.Routing
{
	/// <summary>
	/// Поток в транспортной сети
	/// </summary>
	public class FlowResult
	{
		/// <summary>
		/// Проходящий поток
		/// </summary>
		public int Flow { get; set; }
		/// <summary>
		/// Затраты
		/// </summary>
		public int FlowCost { get; set; }
	}

}
