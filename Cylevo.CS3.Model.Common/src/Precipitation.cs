using System;

namespace Cylevo.CS3.Model.Common
{
	/// <summary>
	/// Volume is meaningful only together with Type. A null Period means the measurement period is
	/// not known.
	/// </summary>
	public class Precipitation
	{
		///<summary>
		/// Объем (количество) осадков, измеренное в миллиметрах.
		/// В Cylevo, осадки представляются как [ [глубина слоя снега, в мм], [глубина слоя жидкости,
		/// осадков или нарастающего льда, в мм], [период данных в часах][, [тип осадков в WMO], [расширенные типы осадков в METAR]] ].
		/// Таким образом, когда мы говорим о количестве, мы говорим о количестве соответствующего типа осадков в миллиметрах глубины, 
		/// измеренных с указанным типом датчика в течение указанного периода времени в часах.
		/// Для снега [глубина, период] мы принимаем отношение "10 мм снега соответствует 1 мм жидких осадков в течение того же периода времени".
		///</summary>
		public double Volume { get; set; }

		///<summary>
		/// Период измерения, в часах.
		///</summary>
		public int? Period { get; set; }

		///<summary>
		/// Тип осадки [snow, liquid].
		///</summary>
		public PrecipitationType Type { get; set; }
	}
}
