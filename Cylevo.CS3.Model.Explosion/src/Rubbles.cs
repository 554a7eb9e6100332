using System;

namespace Cylevo.CS3.Model.Explosion
{
	/// <summary>
	/// Totals over all rubble; the constructor sets every value to zero explicitly.
	/// </summary>
	[Serializable]
	public class Rubbles
	{
		public Rubbles()
		{
			TotalRubbleVolume = 0;
			AverageStructureCoefficient = 0;
			LitteredProtectiveStructures = 0;
			AverageRubbleHeight = 0;
			ForcesRatioCoeff = 0;
			TotalRubbleArea = 0;
		}
		public double TotalRubbleVolume { get; set; } //Общий объем завалов
		public double TotalRubbleArea { get; set; }
		public double AverageStructureCoefficient { get; set; } //Средний коэфф конструктивной прочности
		public double AverageRubbleHeight { get; set; } //средняя высота завалов
		public double ForcesRatioCoeff { get; set; } //Коэффициент соотношения сил
		public int LitteredProtectiveStructures { get; set; } //Количество заваленных защитных сооружений
	}
}
