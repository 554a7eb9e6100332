/*
 * Reads hotspot records from comma-separated text, one line per record with 13 fields, and yields
 * them lazily as Hotspot objects. The factories only store the stream, and parsing happens as the
 * enumerator advances. The instance can be enumerated only once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Cylevo.CS3.Model.ForestFire;

namespace Cylevo.CS3.Engine.ForestFire
{
	public class ModisHotspotDecoder : IEnumerable<Hotspot>
	{
		Stream _stream;
		bool _isEnumerated;

		public static ModisHotspotDecoder ReadAllHotspots(Stream stream)
		{
			return new ModisHotspotDecoder()
			{
				_stream = stream
			};
		}

		public static ModisHotspotDecoder ReadAllHotspots(string fileName)
		{
			// The file is opened here, before any enumeration starts.
			return ReadAllHotspots(File.OpenRead(fileName));
		}

		public IEnumerator<Hotspot> GetEnumerator()
		{
			// Because this is an iterator, the check runs on the first MoveNext. A second
			// enumeration that starts reading throws.
			if (_isEnumerated)
				throw new InvalidOperationException();
			
			_isEnumerated = true;
			
			var textReader = new StreamReader(_stream);
			var line = textReader.ReadLine();
			// A first line starting with latitude is treated as a header and skipped.
			if (line != null && line.StartsWith("latitude"))
			{
				line = textReader.ReadLine();
			}
			while (line != null)
			{
				var values = line.Trim().Split(',');
				if (values.Length > 0)
				{
					// A blank line splits into one field and so also throws.
					if (values.Length != 13)
						throw new Exception();

					// Numeric fields are parsed as float with invariant culture and then widened
					// to double.
					var hotspot = new Hotspot
					{
						Latitude = (double)this._ParseFloat(values[0]),
						Longitude = (double)this._ParseFloat(values[1]),
						Brightness = (double)this._ParseFloat(values[2]),
						Scan = (double)this._ParseFloat(values[3]),
						Track = (double)this._ParseFloat(values[4]),
						DateTime = this._ParseDateTimeUtc(values[5], values[6]),
						Satellite = this._ParseSetellite(values[7]),
						Confidence = (double)this._ParseFloat(values[8]),
						Version = values[9],
						BrightnessT31 = (double)this._ParseFloat(values[10]),
						FireRadiativePower = (double)this._ParseFloat(values[11]),
						TimeOfDay = this._ParseTimeOfDay(values[12]),
					};
					yield return hotspot;
					
					// The next line is read only when the consumer asks for the next hotspot. The
					// stream is closed after the last line.
					line = textReader.ReadLine();
				}
			}
			_stream.Close();
		}

		float _ParseFloat(string str)
		{
			return float.Parse(str, NumberStyles.Number, NumberFormatInfo.InvariantInfo);
		}

		HotspotTimesOfDay _ParseTimeOfDay(string str)
		{
			if (str == "D")
				return HotspotTimesOfDay.Day;
			if (str == "N")
				return HotspotTimesOfDay.Night;
			throw new Exception("Invalid time of day value: " + str);
		}

		HotspotSatellites _ParseSetellite(string str)
		{
			if (str == "A")
				return HotspotSatellites.Aqua;
			if (str == "T")
				return HotspotSatellites.Terra;
			throw new Exception("Invalid satellite value: " + str);
		}

		DateTime _ParseDateTimeUtc(string dateStr, string timeStr)
		{
			// The time is HHMM, so 0830 gives 08:30 UTC on the parsed date. Only the date part of
			// dateStr is kept.
			if (timeStr.Length != 4)
				throw new ArgumentException("timeStr");

			var date = DateTime.Parse(dateStr);
			var hours = int.Parse(timeStr.Substring(0, 2));
			var minutes = int.Parse(timeStr.Substring(2, 2));
			return new DateTime(date.Year, date.Month, date.Day, hours, minutes, 0, DateTimeKind.Utc);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}
}
