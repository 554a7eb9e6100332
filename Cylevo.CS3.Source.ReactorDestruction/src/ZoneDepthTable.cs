/*
 * Supplies the zone-depth tables used for gamma zone depth. GetTable maps reactor type, wind speed
 * and atmosphere state to an embedded text file, parses it and keeps it in one static cache.
 * Interpolate scales the looked-up depth by the table's coefficient. Only the last requested table
 * is cached, so alternating requests reparse the file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.ReactorDestruction;
using Cylevo.CS3.Source.ReactorDestruction.Utils;

namespace Cylevo.CS3.Source.ReactorDestruction
{
	internal class ZoneDepthTable : NonuniformTable
	{
		/// <summary>
		/// Used both to trim lines and to split fields, so any mix of spaces and tabs separates
		/// columns.
		/// </summary>
		private static readonly char[] SEPARATORS = new char[] { ' ', '\t' };

		/// <summary>
		/// Returned by Interpolate in place of an infinite result, such as one read from a "*"
		/// cell.
		/// </summary>
		public const double MaxDepthValue = 300;
		private static ZoneDepthTable _LoadedTable;

		public static ZoneDepthTable GetTable(ReactorType reactorType, double windSpeed, AtmosphereState atmosphereState)
		{
			String tableName;
			double coefficient;

			// Vver440 reuses the Vver file with depths scaled by 0.663, so a tabulated 10 becomes
			// 6.63.
			if (reactorType == ReactorType.Vver440)
			{
				tableName = _GetTableName(ReactorType.Vver, windSpeed, atmosphereState);
				coefficient = 0.663;
			}
			else //ReactorType.Vver или любой другой
			{
				tableName = _GetTableName(reactorType, windSpeed, atmosphereState);
				coefficient = 1;
			}

			// Coefficient is compared as well because Vver and Vver440 share a file name but
			// differ in scale.
			if (_LoadedTable == null || _LoadedTable.Name != tableName || _LoadedTable.Coefficient != coefficient)
			{
				_LoadedTable = new ZoneDepthTable();
				using (Stream stream = EmbeddedResourceHelper.GetStream("Tables/" + tableName + ".txt"))
				{
					_LoadedTable._Parse(stream);
				}
				_LoadedTable.Name = tableName;
				_LoadedTable.Coefficient = coefficient;
			}

			return _LoadedTable;
		}

		private static String _GetTableName(ReactorType reactorType, double windSpeed, AtmosphereState atmosphereState)
		{
			int curWindSpeed;

			if (atmosphereState == AtmosphereState.Inversion)
			{
				if (reactorType == ReactorType.Rbmk)
				{
					// Wind speed snaps to a tabulated value: at most 2 gives 2, at least 5 gives
					// 5, anything between gives 3, so 4.2 reads the 3 file.
					if (windSpeed <= 2.0)
						curWindSpeed = 2;
					else if (windSpeed >= 5.0)
						curWindSpeed = 5;
					else
						curWindSpeed = 3;
				}
				else if (reactorType == ReactorType.Vver)
				{
					if (windSpeed <= 2.0)
						curWindSpeed = 2;
					else if (windSpeed >= 4.0)
						curWindSpeed = 4;
					else
						curWindSpeed = 3;
				}
				else
					throw new InvalidCaseException();
			}
			else if (atmosphereState == AtmosphereState.Convection)
			{
				if (windSpeed <= 2.0)
					curWindSpeed = 2;
				else if (windSpeed >= 7.0)
					curWindSpeed = 7;
				else
					curWindSpeed = 5;
			}
			else if (atmosphereState == AtmosphereState.Isothermy)
			{
				if (windSpeed <= 2.0)
					curWindSpeed = 2;
				else if (windSpeed >= 4.0)
					curWindSpeed = 4;
				else
					curWindSpeed = 3;
			}
			else
				throw new InvalidCaseException();

			// The table name must match the embedded file name exactly. The enum members have
			// synonyms, so the names are spelled out rather than taken from ToString().
			string reactorName = reactorType == ReactorType.Rbmk ? "Rbmk" : "Vver";
			// Any reactor type other than Rbmk is named Vver; for example Rbmk, Inversion, 2.5
			// gives Rbmk-Inversion-3mps-Depth, read from Tables/Rbmk-Inversion-3mps-Depth.txt.
			string atmosphereName = atmosphereState == AtmosphereState.Isothermy ? "Isothermy" : atmosphereState == AtmosphereState.Inversion ? "Inversion" : "Convection";
			return string.Format("{0}-{1}-{2}mps-Depth", reactorName, atmosphereName, curWindSpeed);
		}

		public double Coefficient
		{
			get;
			set;
		}

		/// <summary>
		/// Hides rather than overrides, so the coefficient and cap apply only through a
		/// ZoneDepthTable reference.
		/// </summary>
		public new double Interpolate(double dose, double time)
		{
			var zoneDepth = base.Interpolate(dose, time) * Coefficient;
			if (double.IsPositiveInfinity(zoneDepth))
				return MaxDepthValue;
			return zoneDepth;
		}

		private void _Parse(Stream stream)
		{
			using (StreamReader reader = new StreamReader(stream))
			{
				List<String> lines = new List<string>();
				while (true)
				{
					String line = reader.ReadLine();
					if (line == null)
						break;

					// Trimming first lets indented "#" comment lines and whitespace-only lines be
					// skipped.
					line = line.Trim(SEPARATORS);
					if (line.StartsWith("#"))
						continue;
					if (line == "")
						continue;

					lines.Add(line);
				}

				if (lines.Count < 2)
					throw new TableFormatException();

				double[] hours = _ParseHeaderRow(lines[0]);
				int numRows = lines.Count - 1;
				int numCols = hours.Length;
				SetSize(numRows, numCols);

				for (int col = 0; col < numCols; col++)
					Cols[col] = hours[col];

				for (int row = 0; row < numRows; row++)
					_ParseDoseAndDataRow(row, lines[1 + row]);
			}
		}

		private double[] _ParseHeaderRow(String line)
		{
			String[] fields = line.Split(SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
			double[] hours = new double[fields.Length];
			for (int i = 0; i < hours.Length; i++)
			{
				string curText = fields[i];
				double coefficient;
				// The suffix sets the unit in hours: "6h" gives 6, "3d" gives 72 and "2m" gives
				// 1440.
				if (curText.EndsWith("h"))
					coefficient = 1; // 1.0;
				else if (curText.EndsWith("d"))
					coefficient = 24; //24.0;
				else if (curText.EndsWith("m"))
					coefficient = 60 * 12; //720.0;
				else
					throw new TableFormatException();
				int value = int.Parse(curText.Substring(0, curText.Length - 1));
				hours[i] = value * coefficient;
			}
			return hours;
		}

		private void _ParseDoseAndDataRow(int rowIndex, String line)
		{
			String[] fields = line.Split(SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
			// Each data row needs one dose plus exactly one value per time column.
			if (fields.Length != 1 + NumCols)
				throw new TableFormatException();

			double dose = _ParseDouble(fields[0]);
			for (int i = 0; i < NumCols; i++)
				this[rowIndex, i] = _ParseDouble(fields[1 + i]);

			Rows[rowIndex] = dose;
		}

		private double _ParseDouble(String text)
		{
			if (text == "-")
				return 0;
			else if (text == "*")
				return double.PositiveInfinity;
			// "-" reads as 0 and "*" as infinity; other text uses a dot decimal separator whatever
			// the culture.
			return double.Parse(text, CultureInfo.InvariantCulture);
		}
	}
}
