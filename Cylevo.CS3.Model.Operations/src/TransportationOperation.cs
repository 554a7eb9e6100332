/*
 * Cyclic operation that moves a load from a loading zone to an unloading zone along a route whose
 * length is in metres. ToString leads with the name, the endpoints and the route length.
 * CopyPropertiesFrom adds the route fields to the cyclic copy chain.
 */
using System;
using System.Text;

namespace Cylevo.CS3.Model.Operations
{
	/// <summary>
	/// Операция транспортировки (перемещения)
	/// </summary>
	public class TransportationOperation : CyclicOperation
	{
		/// <summary>
		/// WKT представление зоны погрузки
		/// </summary>
		public String Source { get; set; }

		/// <summary>
		/// WKT представление зоны выгрузки
		/// </summary>
		public String Destination { get; set; }

		/// <summary>
		/// Количество перевозок
		/// </summary>
		[Obsolete("Заменить на NumCycles", true)]
		public Int32? NumRounds
		{
			// Marked obsolete as an error, so any compiled use fails. The property only reads and
			// writes NumCycles.
			get { return NumCycles; }
			set { NumCycles = value; }
		}

		/// <summary>
		/// WKT представление маршрута
		/// </summary>
		public String RouteWkt { get; set; }

		/// <summary>
		/// Длина маршрута (м)
		/// </summary>
		public Double RouteLength { get; set; }

		/// <summary>
		/// Выдает информацию в строковом представлении
		/// </summary>
		/// <returns>Строковое представление объекта</returns>
		public override String ToString()
		{
			StringBuilder sb = new StringBuilder();
			if (!String.IsNullOrEmpty(this.Name))
			{
				sb.Append(Name);
			}
			if (sb.Length > 0)
			{
				sb.Append("; ");
			}
			// When both endpoints are set, the text reads "A -> B". When only one is set, it gets
			// the prefix "из" or "в".
			if (!String.IsNullOrEmpty(Source) && !String.IsNullOrEmpty(Destination))
			{
				sb.AppendFormat("{0} -> {1}", Source, Destination);
			}
			else if (!String.IsNullOrEmpty(Source))
			{
				sb.AppendFormat("из {0}", Source);
			}
			else if (!String.IsNullOrEmpty(Destination))
			{
				sb.AppendFormat("в {0}", Destination);
			}
			// Route lengths above 5000 m switch to kilometres with one decimal, so 12345 gives
			// "12.3 км", while exactly 5000 gives "5000 м".
			if (RouteLength > 5000)
			{
				sb.AppendFormat("{0:0.#} км", RouteLength / 1000);
			}
			else
			{
				sb.AppendFormat("{0:0} м", RouteLength);
			}
			// A count of one, or no count at all, adds no multiplier.
			if (NumCycles != null && NumCycles != 1)
			{
				sb.AppendFormat(" x {0}", NumCycles);
			}
			if (Amount != null)
			{
				if (sb.Length > 0)
				{
					sb.Append("; ");
				}
				sb.AppendFormat("{0}", Amount);
				if (!String.IsNullOrEmpty(Units))
				{
					sb.Append(Units);
				}
			}
			if (Duration.HasValue)
			{
				if (sb.Length > 0)
				{
					sb.Append("; ");
				}
				sb.AppendFormat("{0:0.#} ч", Duration.Value.TotalHours);
			}
			if (!String.IsNullOrEmpty(Description))
			{
				if (sb.Length > 0)
				{
					sb.Append("; ");
				}
				sb.Append(Description);
			}
			return sb.ToString();
		}


		/// <summary>
		/// Копирует параметры операции
		/// </summary>
		protected override void CopyPropertiesFrom(Operation source)
		{
			// The base copy runs first, so the name, the lists and the cycle fields are copied
			// even when the source is not a TransportationOperation. In that case the route fields
			// keep their current values.
			base.CopyPropertiesFrom(source);
			TransportationOperation sourceO = source as TransportationOperation;
			if (sourceO == null)
			{
				return;
			}
			RouteWkt = sourceO.RouteWkt;
			RouteLength = sourceO.RouteLength;
			Source = sourceO.Source;
			Destination = sourceO.Destination;
		}
	}
}
