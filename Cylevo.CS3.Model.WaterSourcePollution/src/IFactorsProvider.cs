namespace Cylevo.CS3.Model.WaterSourcePollution
{
	/// <summary>
	/// Поставщик значений коэффициентов для шероховатости и продольной дисперсии потока.
	/// </summary>
	public interface IFactorsProvider
	{
		/// <summary>
		/// Возвращает список названий для характеристик состояния русла водного объекта.
		/// </summary>
		/// <returns>Список названий.</returns>
		string[] GetChannelRoughnessFactorNames();

		/// <summary>
		/// Возвращает список названий для характеристик состояния русла водного объекта подо льдом.
		/// </summary>
		/// <returns>Список названий.</returns>
		string[] GetIceRoughnessFactorNames();

		/// <summary>
		/// Возвращает значам коэффициента шероховатости по указанному названию.
		/// </summary>
		/// <param name="name">Название характеристики состояния русла водного объекта.</param>
		/// <returns>Значение коэффициента шероховатости.</returns>
		double GetRoughnessFactorValue(string name);

		/// <summary>
		/// Возвращает значам коэффициента продольной дисперсии.
		/// </summary>
		/// <param name="depth">Средняя глубина водного объекта.</param>
		/// <param name="roughnessFactorValue">Значение коэффициента шероховатости.</param>
		/// <returns>Значение коэффициента продольной дисперсии.</returns>
		double GetChannelLongitudinalDispersionFactorValue(double depth, double roughnessFactorValue);

		/// <summary>
		/// Возвращает значам коэффициента продольной дисперсии подо льдом.
		/// </summary>
		/// <param name="depth">Средняя глубина водного объекта.</param>
		/// <param name="roughnessFactorValue">Значение коэффициента шероховатости подо льдом.</param>
		/// <returns>Значение коэффициента продольной дисперсии подо льдом.</returns>
		double GetIceLongitudinalDispersionFactorValue(double depth, double roughnessFactorValue);

		/// <summary>
		/// Возвращает значам поправочного коэффициента (1 - exp(-u*(d^0,6))) для учета неполного перемешивания загрязняющих веществ по всей глубине потока.
		/// </summary>
		/// <param name="distance">Расстояние от створа выпуска. Метры.</param>
		/// <param name="rate">Скорость потока. Метров в секунду.</param>
		/// <returns>Значение поправочного коэффициента.</returns>
		double GetMixingFactor(double distance, double rate);
	}
}
