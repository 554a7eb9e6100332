using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

using C = Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.Weather
{
	[Table("MeteoData")]
	public class MeteoData
	{
		public int Id { get; set; }

		/// <summary>Y - Широта</summary>
		/// <remarks>Координаты указаны в СК EPSG: 4326 (WGS84)</remarks>
		public double Latitude { get; set; }

		/// <summary>Х - Долгота</summary>
		/// <remarks>Координаты указаны в СК EPSG: 4326 (WGS84)</remarks>
		public double Longitude { get; set; }

		/// <summary>
		/// smalldatetime keeps minute precision only, so seconds are rounded on save.
		/// </summary>
		[Column(TypeName = "smalldatetime")]
		public DateTime DateTime { get; set; }

		/// <summary>
		/// Required navigation property, stored in the ProviderId column.
		/// </summary>
		[Required]
		[Column("ProviderId")]
		public virtual Provider Provider { get; set; }

		/// <summary>Температура воздуха (°C)</summary>
		public float? AirTemperature { get; set; }

		/// <summary>Атмосферное давление</summary>
		public short? AirPressure { get; set; }

		/// <summary>Относительная влажность</summary>
		public float? AirHumidity { get; set; }

		/// <summary>Балльная оценка количества «тёмной» части неба (от 0 до 10)</summary>
		public byte? Nebulosity { get; set; }

		/// <summary>Облачность</summary>
		public byte? Cloudiness { get; set; }

		/// <summary>Дальность видимости горизонта</summary>
		public int? Visibility { get; set; }

		/// <summary>Скорость ветра (м/с)</summary>
		public byte? WindSpeed { get; set; }

		/// <summary>Направление ветра (0 -360)</summary>
		public short? WindDirection { get; set; }

		/// <summary>Суммарное количество выпавших осадков</summary>
		public float? PrecipitationVolume { get; set; }

		/// <summary>Период наблюдения за выпадением осадков (в минутах)</summary>
		public byte? PrecipitationPeriod { get; set; }

		public C.PrecipitationType? PrecipitationType { get; set; }

		/// <summary>Высота снежного покрова (в метрах)</summary>
		public float? SnowCoverHeight { get; set; }

		public C.Weather ToWeather()
		{
			// Absent pressure becomes NaN rather than null, and absent visibility becomes an empty
			// string.
			var weather = new C.Weather()
			{
				AirHumidity = AirHumidity.HasValue ? (double?)AirHumidity.GetValueOrDefault() : null,
				AirTemperature = AirTemperature.HasValue ? (double?)AirTemperature.GetValueOrDefault() : null,
				Latitude = this.Latitude,
				Longitude = this.Longitude,
				DateTime = this.DateTime,
				AirPressure = this.AirPressure.HasValue ? this.AirPressure.Value : double.NaN,
				Visibility = this.Visibility == null ? "" : this.Visibility.Value.ToString(),
				Wind = new C.Wind()
				{
					Speed = WindSpeed.HasValue ? (double?)WindSpeed.GetValueOrDefault() : null,
					Direction = WindDirection.HasValue ? (int?)WindDirection.GetValueOrDefault() : null,
				},
				Precipitation = PrecipitationVolume.HasValue ? new C.Precipitation
				{
					Volume = PrecipitationVolume.Value,
				} : null,
				SnowCoverHeight = SnowCoverHeight.HasValue ? (double?)SnowCoverHeight.GetValueOrDefault() : null,
			};

			// Precipitation is null when PrecipitationVolume has no value, so a period or type
			// without a volume is not set.
			if (PrecipitationPeriod != null && weather.Precipitation != null)
			{
				weather.Precipitation.Period = (int)PrecipitationPeriod.Value;
			}

			if (PrecipitationType != null && weather.Precipitation != null)
			{
				weather.Precipitation.Type = PrecipitationType.Value;
			}
			
			// Облачность
			if (Nebulosity != null)
			{
				// Nebulosity, on its 0–10 scale, takes precedence over Cloudiness; values above 10
				// leave Cloudiness unset.
				if (0 == Nebulosity.Value)
				{
					weather.Cloudiness = C.Cloudiness.Clear;// - 0 облачности нет
				}
				else if (1 <= Nebulosity.Value && 9 >= Nebulosity.Value)
				{
					weather.Cloudiness = C.Cloudiness.Cloudy;//- 1 облачность есть
				}
				else if (10 == Nebulosity.Value)
				{
					weather.Cloudiness = C.Cloudiness.Storm; //- 2
				}
			}
			else if (Cloudiness != null)
			{
				// Used only when Nebulosity is null; read as a percentage, e.g. 10 gives Clear, 50
				// gives Cloudy, 95 gives Storm, and above 100 leaves it unset.
				if (Cloudiness.Value <= 10)
				{
					weather.Cloudiness = C.Cloudiness.Clear;// - 0 облачности нет
				}
				else if (10 < Cloudiness.Value && 90 >= Cloudiness.Value)
				{
					weather.Cloudiness = C.Cloudiness.Cloudy;//- 1 облачность есть
				}
				else if (Cloudiness.Value > 90 && Cloudiness.Value <= 100)
				{
					weather.Cloudiness = C.Cloudiness.Storm; //- 2
				}
			}

			return weather;
		}
	}
}
