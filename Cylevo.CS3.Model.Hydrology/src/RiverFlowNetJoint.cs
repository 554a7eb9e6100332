using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Model.Hydrology
{
	/// <summary>
	/// Соединение сегментов в расчетной речной сети.
	/// </summary>
	public class RiverFlowNetJoint: RiverNetJoint
	{
		#region Properties

		/// <summary>
		/// Смещение от начала участка моделирования.
		/// Обычно используется для измерения смещения от уровня в начале реки.
		/// </summary>
		public new double? Offset
		{
			// This hides the base Offset; code holding a RiverNetJoint reference reads the other,
			// separate value.
			get;
			set;
		}

		#endregion

		public override string ToString()
		{
			// The base text adds its own offset when the base property is set, so two offsets can
			// show up.
			return string.Format("{0:0} m; ", this.Offset) + base.ToString();
		}
	}
}
