using System.Collections.Generic;

namespace Cylevo.CS3.Model.Operations
{
	/// <summary>
	/// Тип отдельного боевого формирования
	/// </summary>
	public class SquadType : ForceType
	{
		/// <summary>
		/// Состав боевого формирования
		/// </summary>
		public IList<ResourceAmount> Forces { get; set; }

		/// <summary>
		/// Средства ведения боевого формирования
		/// </summary>
		public IList<ResourceAmount> Equipment { get; set; }
	}
}
