using Cylevo.CS3.Model.Hydrology;


namespace Cylevo.CS3.Engine.Hydrology
{
	/// <summary>
	/// Фабрика вершин речных узлов (соединений)
	/// </summary>
	/// <typeparam name="TJoint">Тип вершины</typeparam>
	public class RiverNetJointFactory<TJoint> : IRiverNetJointFactory
		where TJoint : RiverNetJoint, new()
	{
		/// <summary>
		/// Возвращает инстанс вершины речного узла
		/// </summary>
		public RiverNetJoint ConstructRiverNetJoint()
		{
			// Each call creates a new joint of the concrete type.
			return new TJoint();
		}
	}
}
