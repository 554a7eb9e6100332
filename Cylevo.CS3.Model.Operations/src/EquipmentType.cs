namespace Cylevo.CS3.Model.Operations
{
	/// <summary>
	/// Тип средств ведения или техники, зданий и сооружений
	/// </summary>
	public class EquipmentType : ProductiveResourceType
	{
		/// <summary>
		/// Конструктор по умолчанию
		/// </summary>
		public EquipmentType()
		{
			// Piece units are set here by default and can be replaced later.
			Units = "шт";
		}
	}
}
