namespace Cylevo.CS3.Model.Operations
{
	/// <summary>
	/// Тип боевого формирования или отдельных подразделений
	/// </summary>
	public class ForceType : ProductiveResourceType
	{
		/// <summary>
		/// Конструктор по умолчанию
		/// </summary>
		public ForceType()
		{
			// Headcount units are set here by default and can be replaced later.
			Units = "чел";
		}
	}
}
