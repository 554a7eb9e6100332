/*
 * Loads a two-dimensional attenuation table for one atmosphere state from an embedded text
 * resource and answers lookups through the nonuniform table base. GetTable keeps one cached
 * instance and parses again only when a different state is requested, so alternating between
 * states reloads the resource on each switch. Parsing drops blank and '#' lines. The first
 * remaining line gives the column keys, which are distances along the axis. Each later line gives
 * a row key, the distance from the axis, followed by one value per column.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Source.ReactorDestruction.Utils;

namespace Cylevo.CS3.Source.ReactorDestruction
{
	internal class AttenuationWithDistanceFromAxisTable : NonuniformTable
	{
		#region Private nested constants
		
		private static readonly char[] SEPARATORS = new char[] { ' ', '\t' };
		
		#endregion
		
		#region Private static fields
		
		/// <summary>
		/// Holds only one table at a time; its Name records which resource it was parsed from and
		/// decides whether the cache can be reused.
		/// </summary>
		private static AttenuationWithDistanceFromAxisTable _LoadedTable;
		
		#endregion

		#region Public static methods
		
		public static AttenuationWithDistanceFromAxisTable GetTable(AtmosphereState atmosphereState)
		{
			string atmosphereType;
			if (atmosphereState == AtmosphereState.Convection)
			{
				atmosphereType = "Ky-Convection";
			}
			else if (atmosphereState == AtmosphereState.Isothermal)
			{
				atmosphereType = "Ky-Isothermal";
			}
			else if (atmosphereState == AtmosphereState.Inversion)
			{
				atmosphereType = "Ky-Inversion";
			}
			else
			{
				throw new ArgumentException("atmosphereState");
			}
			if (_LoadedTable == null || _LoadedTable.Name != atmosphereType)
			{
				_LoadedTable = new AttenuationWithDistanceFromAxisTable();
				using (Stream stream = EmbeddedResourceHelper.GetStream("Tables/" + atmosphereType + ".txt"))
				{
					_LoadedTable._Parse(stream);
				}
				_LoadedTable.Name = atmosphereType;
			}
			return _LoadedTable;
		}
		
		#endregion
		
		#region Public methods
		
		/// <summary>
		/// The arguments are swapped on purpose: callers pass the distance along the axis first,
		/// but the base lookup takes the row coordinate first, and rows here are keyed by distance
		/// from the axis.
		/// </summary>
		public new double Interpolate(double distanceOnAxis, double distanceFromAxis)
		{
			// Строки таблицы - удаление от оси, столбцы - расстояние по оси
			return base.Interpolate(distanceFromAxis, distanceOnAxis);
		}
		
		#endregion
		
		#region Private methods
		
		private void _Parse(Stream stream)
		{
			using (StreamReader reader = new StreamReader(stream))
			{
				List<string> lines = new List<string>();
				while (true)
				{
					string line = reader.ReadLine();
					if (line == null)
					{
						break;
					}
					line = line.Trim(SEPARATORS);
					if (line.StartsWith("#"))
					{
						continue;
					}
					if (line == "")
					{
						continue;
					}
					lines.Add(line);
				}
				// At least the header line and one data row must remain after comments and blanks
				// are dropped.
				if (lines.Count < 2)
				{
					throw new TableFormatException();
				}
				double[] distancesOnAxis = _ParseHeaderRow(lines[0]);
				int numRows = lines.Count - 1;
				int numCols = distancesOnAxis.Length;
				// SetSize must come before Cols and Rows are filled, because it allocates them to
				// the sizes read from the header.
				SetSize(numRows, numCols);
				for (int j = 0; j < numCols; j++)
				{
					Cols[j] = distancesOnAxis[j];
				}
				for (int i = 0; i < numRows; i++)
				{
					_ParseDistanceAndDataRow(i, lines[1 + i]);
				}
			}
		}
		
		private double[] _ParseHeaderRow(string line)
		{
			string[] parts = line.Split(SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
			double[] cols = new double[parts.Length];
			for (int i = 0; i < cols.Length; i++)
			{
				cols[i] = _ParseDouble(parts[i]);
			}
			return cols;
		}
		
		private void _ParseDistanceAndDataRow(int rowIndex, string line)
		{
			string[] parts = line.Split(SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
			// Each data row needs exactly one more field than the header has keys, the row key
			// plus one value per column. With five header distances, six fields are required.
			if (parts.Length != 1 + NumCols)
			{
				throw new TableFormatException();
			}
			double distanceFromAxis = _ParseDouble(parts[0]);
			for (int colIndex = 0; colIndex < NumCols; colIndex++)
			{
				this[rowIndex, colIndex] = _ParseDouble(parts[1 + colIndex]);
			}
			Rows[rowIndex] = distanceFromAxis;
		}
		
		private double _ParseDouble(string text)
		{
			// A dash in the resource is read as zero rather than rejected.
			if (text == "-")
			{
				return 0;
			}
			return double.Parse(text, CultureInfo.InvariantCulture);
		}
		
		#endregion
	}
}
